/*
 * A text property whose editor offers the strings in Items.
 */
using System.Collections.Generic;

namespace telrara.Objects
{
    /// <summary> A text chosen from Items. </summary>
    public class CListSelectProperty : CProperty<string>
    {
        public CListSelectProperty()
        {
        }

        public CListSelectProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        /// <summary>
        /// Items only lists the choices. This class does not check the stored text against them.
        /// </summary>
        public List<string> Items { get; set; } = new List<string>();
    }
}
