namespace telrara.Buses
{
    /// <summary> The framework's message codes (MessageBus.sendMessage / subscribeToMessage). </summary>
    public static class MessageDefinitions
    {
        /// <summary> The model changed as a whole: views rebuild what they show. </summary>
        public const int ModelChanged = 2;
        /// <summary> Objects were added, removed or moved in the tree. </summary>
        public const int ObjectListChanged = 3;
        /// <summary> The scene is to be redrawn. </summary>
        public const int RedrawScene = 9;
        /// <summary> Makes the argument the model's current object. </summary>
        public const int SetCursorObject = 10;
        /// <summary> The model's current object changed; the argument is the new one. </summary>
        public const int CursorChanged = 11;
        /// <summary> A property of an object changed; the argument is the property (IProperty) or the object. </summary>
        public const int ObjectPropertyChanged = 12;
        /// <summary> The argument object's properties were replaced (undo, load). </summary>
        public const int ObjectPropertyReloaded = 14;
        /// <summary> An undo record (ICaretaker) for the open transaction. </summary>
        public const int RegisterMemento = 15;
        /// <summary> The project was saved; the argument is the file name. </summary>
        public const int ProjectSaved = 16;
        /// <summary> A project was opened or a new one started. </summary>
        public const int ProjectLoaded = 17;
        /// <summary> Runs the instrument whose type name is the argument. </summary>
        public const int RunInstrument = 18;
        /// <summary> A long operation's progress ended. </summary>
        public const int EndProgress = 19;
        /// <summary> A property's value changed; the argument is the property (IProperty). </summary>
        public const int PropertyValueChanged = 20;
        /// <summary> The project is about to be saved: views put what they keep into the model. </summary>
        public const int ProjectSaving = 21;
    }
}
