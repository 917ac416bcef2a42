/*
 * A check-box property bound to a bool field or getter, shown to the user as a Russian yes or no
 * word.
 */
using System;
using System.Linq.Expressions;

namespace telrara.Objects
{
    /// <summary> A yes/no value (a check box). </summary>
    public class CBoolProperty : CProperty<bool>
    {
        public CBoolProperty()
        {
        }

        public CBoolProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public CBoolProperty(string name, IObject linkedObject, Expression<Func<bool>> getter, Action<bool> setter = null)
            : base(name, linkedObject, getter, setter)
        {
        }

        public override string ToFormattedString()
        {
            // Only the display text is localised. The stored value stays a bool, and parsing is
            // left to the base class.
            return getValue() ? "Да" : "Нет";
        }
    }
}
