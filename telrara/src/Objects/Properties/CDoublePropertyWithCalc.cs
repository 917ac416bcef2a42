namespace telrara.Objects.Properties
{
    /// <summary>
    /// A number that is either entered or calculated: while the bool property IsCalculatedProperty
    /// is set, the value is the calculated one and cannot be edited.
    /// </summary>
    public class CDoublePropertyWithCalc : CDoubleProperty
    {
        public CDoublePropertyWithCalc()
        {
        }

        public CDoublePropertyWithCalc(string name, IObject linkedObject, string fieldName, CBoolProperty isCalculatedProperty)
            : base(name, linkedObject, fieldName)
        {
            IsCalculatedProperty = isCalculatedProperty;
        }

        public CBoolProperty IsCalculatedProperty { get; set; }

        public bool IsCalculated => IsCalculatedProperty != null && IsCalculatedProperty.getValue();

        public override bool IsReadOnly
        {
            get => base.IsReadOnly || IsCalculated;
            set => base.IsReadOnly = value;
        }
    }
}
