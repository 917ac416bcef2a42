namespace telrara.Objects
{
    /// <summary> A file path, edited with a file dialog that uses Filter. </summary>
    public class CFilePathProperty : CProperty<string>
    {
        public CFilePathProperty()
        {
        }

        public CFilePathProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public string Filter { get; set; } = "*.*|*.*";
    }
}
