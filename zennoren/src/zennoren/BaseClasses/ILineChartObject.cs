namespace zennoren.BaseClasses
{
    /// <summary>
    /// A chart object whose series are lines over X values.
    /// </summary>
    public interface ILineChartObject : IChartObject
    {
    }
}
