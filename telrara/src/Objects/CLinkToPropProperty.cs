/*
 * Links to a numeric property of another model object. The link is saved as "owner id/property
 * name" and shown as the owner's name and the property's display name.
 */
namespace telrara.Objects
{
    /// <summary> A reference to a numeric property of another object; its text form is "object id/property name". </summary>
    public class CLinkToPropProperty : CProperty<ILimitedProperty>
    {
        public CLinkToPropProperty()
        {
        }

        public CLinkToPropProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public override string ToString()
        {
            var property = getValue();
            return property?.LinkedObject == null ? string.Empty : property.LinkedObject.getId() + "/" + property.Name;
        }

        protected override bool tryParse(string str, out ILimitedProperty value)
        {
            value = null;
            // Empty text clears the link and still counts as success.
            if (string.IsNullOrEmpty(str))
                return true;
            // A slash at position 0, or no slash at all, leaves no owner, so parsing fails.
            // "abc/Length" looks up object abc and then its property Length. A property that is
            // not ILimitedProperty also fails.
            var slash = str.IndexOf('/');
            var owner = slash > 0 ? LinkedObject?.Model?.getObjectById(str.Substring(0, slash)) : null;
            value = owner?.getProperty(str.Substring(slash + 1)) as ILimitedProperty;
            return value != null;
        }

        public override string ToFormattedString()
        {
            var property = getValue();
            return property?.LinkedObject == null ? string.Empty : property.LinkedObject.getName() + ". " + property.DisplayName;
        }
    }
}
