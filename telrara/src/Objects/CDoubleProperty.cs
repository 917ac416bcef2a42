using System;
using System.Linq.Expressions;

namespace telrara.Objects
{
    /// <summary> A number; an edit outside MinValue..MaxValue is refused. Format and MeasureUnit are for display. </summary>
    public class CDoubleProperty : CProperty<double>, ILimitedProperty
    {
        public CDoubleProperty()
        {
        }

        public CDoubleProperty(string name, IObject linkedObject) : base(name, linkedObject)
        {
        }

        public CDoubleProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        /// <summary> `x => x.Field`: binds the owner's member named like the property, else reads through the getter. </summary>
        public CDoubleProperty(string name, IObject linkedObject, Func<dynamic, double> getter) : base(name, linkedObject)
        {
            bind(name, () => getter(linkedObject));
        }

        public CDoubleProperty(string name, IObject linkedObject, Expression<Func<double>> getter, Action<double> setter = null)
            : base(name, linkedObject, getter, setter)
        {
        }

        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public double Value => getValue();

        /// <summary> Sets both limits; returns the property. </summary>
        public CDoubleProperty setBounds(double minValue, double maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            return this;
        }

        public override bool checkValue(double value)
        {
            if (value >= MinValue && value <= MaxValue || double.IsNaN(value))
                return true;
            setParseError(CIntProperty.limitsError(this, MinValue, MaxValue));
            return false;
        }
    }
}
