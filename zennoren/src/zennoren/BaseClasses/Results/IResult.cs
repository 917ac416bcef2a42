namespace zennoren.BaseClasses.Results
{
    /// <summary>
    /// A calculation result: a named object that adds its LaTeX text to the report.
    /// </summary>
    public interface IResult : IReportingObject, Calculation.ICalculatingObject
    {
    }
}
