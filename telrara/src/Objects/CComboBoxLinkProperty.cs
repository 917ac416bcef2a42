using System.Collections.Generic;

namespace telrara.Objects
{
    /// <summary> A reference to another object, chosen from Items. </summary>
    public class CComboBoxLinkProperty : CLinkProperty
    {
        public CComboBoxLinkProperty()
        {
        }

        public CComboBoxLinkProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public List<IObject> Items { get; set; } = new List<IObject>();
    }
}
