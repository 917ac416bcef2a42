using System.Collections.Generic;

namespace telrara.Objects
{
    /// <summary> A text chosen from, or added to, a list of earlier values (Items). </summary>
    public class CStringListProperty : CProperty<string>
    {
        public CStringListProperty()
        {
        }

        public CStringListProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public List<string> Items { get; set; } = new List<string>();
    }
}
