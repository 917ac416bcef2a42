namespace telrara.Data
{
    /// <summary> The framework's query codes (CQuery.OperationCode). The program's own codes start at 0x1000. </summary>
    public enum CQueryType
    {
        /// <summary> "ClassName" in, the new object out as "Object". </summary>
        CREATE_OBJECT = 1,
        NEW_PROJECT = 4,
        OPEN_PROJECT = 5,
        SAVE_PROJECT = 6,
        SAVE_PROJECT_AS = 7,
        /// <summary> Asks to save a changed project; sets "IsOperationCancelled" when the user cancels. </summary>
        CHECK_AND_SAVE_CHANGES = 8,
        /// <summary> Makes "Object" the current object. </summary>
        SELECT_OBJECT = 10,
        UNDO = 11,
        REDO = 12,
        /// <summary> Deletes "Object", "Objects" or "ObjectsIDs". </summary>
        DELETE_OBJECT = 13,
        GET_UNDO_COMMAND_NAMES = 14,
        GET_REDO_COMMAND_NAMES = 15,
        /// <summary> Places "Window" over the main window's menu. </summary>
        SET_WINDOW_TO_MENU_ON_TOP = 21,
        UPDATE_LAYERS = 40,
        SHOW_MAP = 41,
        /// <summary> A one-object pick: makes "Object" the current object. </summary>
        SWITCH_MAP_TO_SINGLE_MAP = 42,
        /// <summary> Sent as a message: the current object's preview is to be shown again (the GeneratePreview setting changed). </summary>
        UPDATE_PREVIEW = 43,
    }
}
