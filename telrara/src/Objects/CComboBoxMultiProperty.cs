/*
 * Holds a set of model objects keyed by their ids. ToString writes the ids joined by ';', tryParse
 * looks each id up in the owner's model, and ToFormattedString shows the objects' names joined by
 * ', '.
 */
using System.Collections.Generic;
using System.Linq;

namespace telrara.Objects
{
    /// <summary> Several objects of the model, by id; the text form is the ids separated by ';'. </summary>
    public class CComboBoxMultiProperty : CProperty<Dictionary<string, object>>
    {
        public CComboBoxMultiProperty()
        {
        }

        public CComboBoxMultiProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public override string ToString()
        {
            var value = getValue();
            // A null dictionary gives an empty string. Ids come out in the dictionary's key order.
            return value == null ? string.Empty : string.Join(";", value.Keys);
        }

        protected override bool tryParse(string str, out Dictionary<string, object> value)
        {
            value = new Dictionary<string, object>();
            // Empty pieces, as in "a;;b", are skipped. An id with no matching object, or with no
            // owner or model to look in, is silently dropped, so parsing never fails: "a;x" where
            // only a exists yields one entry.
            foreach (var id in (str ?? string.Empty).Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                var obj = LinkedObject?.Model?.getObjectById(id);
                if (obj != null)
                    value[id] = obj;
            }
            return true;
        }

        public override string ToFormattedString()
        {
            var value = getValue();
            // Values that are not IObject are left out of the shown names.
            return value == null ? string.Empty : string.Join(", ", value.Values.OfType<IObject>().Select(o => o.getName()));
        }
    }
}
