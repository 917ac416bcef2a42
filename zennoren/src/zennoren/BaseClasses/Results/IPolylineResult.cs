namespace zennoren.BaseClasses.Results
{
    /// <summary>
    /// A result along a polyline (risk profile chart).
    /// </summary>
    public interface IPolylineResult : IResult, IChartObject, IPolylineObject
    {
    }
}
