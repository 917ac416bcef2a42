namespace telrara.Objects
{
    /// <summary> A numeric property whose edits are kept between MinValue and MaxValue. </summary>
    public interface ILimitedProperty : IProperty
    {
        double MinValue { get; set; }
        double MaxValue { get; set; }
        /// <summary> The value as a number. </summary>
        double Value { get; }
    }
}
