namespace telrara.Objects
{
    /// <summary>
    /// A reference to another object of the model; its text form is the object's id.
    /// isRemoveOwnerWithLinkedObject: deleting the linked object deletes the owner too;
    /// IsRemoveLinkedObject: deleting the owner deletes the linked object too.
    /// </summary>
    public class CLinkProperty : CProperty<IObject>
    {
        public CLinkProperty()
        {
        }

        public CLinkProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public bool isRemoveOwnerWithLinkedObject { get; set; }

        /// <summary> Deleting the owner deletes the linked object too. </summary>
        public bool IsRemoveLinkedObject { get; set; }
    }
}
