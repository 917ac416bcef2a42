namespace telrara.Objects
{
    /// <summary>
    /// The key of a resource kept in the project package; a copy remembers its prototype's key in
    /// ClonePrototypeResourceKey, from which the resource is read while the copy has none of its own.
    /// </summary>
    public class CResourceProperty : CProperty<string>
    {
        public CResourceProperty()
        {
        }

        public CResourceProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public string ClonePrototypeResourceKey { get; set; }

        public string getResourceKey()
        {
            return getValue();
        }

        public override object Clone()
        {
            var copy = (CResourceProperty)base.Clone();
            copy.ClonePrototypeResourceKey = string.IsNullOrEmpty(ClonePrototypeResourceKey) ? getResourceKey() : ClonePrototypeResourceKey;
            return copy;
        }
    }
}
