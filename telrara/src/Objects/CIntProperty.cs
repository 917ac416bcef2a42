/*
 * A whole-number property with bounds kept as doubles, the same as for number properties under
 * ILimitedProperty. checkValue refuses an out-of-range value and records a localised message.
 * limitsError builds that message and is shared with CDoubleProperty.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;

namespace telrara.Objects
{
    /// <summary> A whole number; an edit outside MinValue..MaxValue is refused. </summary>
    public class CIntProperty : CProperty<int>, ILimitedProperty
    {
        public CIntProperty()
        {
        }

        public CIntProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public CIntProperty(string name, IObject linkedObject, Expression<Func<int>> getter, Action<int> setter = null)
            : base(name, linkedObject, getter, setter)
        {
        }

        /// <summary>
        /// The default bounds are the int limits, held as doubles, so the comparison in checkValue
        /// is made in double.
        /// </summary>
        public double MinValue { get; set; } = int.MinValue;
        public double MaxValue { get; set; } = int.MaxValue;
        public double Value => getValue();

        public override bool checkValue(int value)
        {
            if (value >= MinValue && value <= MaxValue)
                return true;
            setParseError(limitsError(this, MinValue, MaxValue));
            return false;
        }

        internal static string limitsError(IProperty property, double minValue, double maxValue)
        {
            // A bound counts as set only when it lies inside half the double range. An int
            // property therefore always shows the "from–to" form, while CDoubleProperty with min 0
            // and the default max gives the "not less than 0" form.
            var range = minValue > double.MinValue / 2 && maxValue < double.MaxValue / 2
                ? string.Format(CultureInfo.CurrentCulture, "от {0} до {1}", minValue, maxValue)
                : minValue > double.MinValue / 2 ? string.Format(CultureInfo.CurrentCulture, "не меньше {0}", minValue)
                : string.Format(CultureInfo.CurrentCulture, "не больше {0}", maxValue);
            return string.Format("{0}: значение должно быть {1}.", property.DisplayName, range);
        }
    }
}
