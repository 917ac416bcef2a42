namespace zennoren.BaseClasses.Results
{
    /// <summary>
    /// The container of the calculation results.
    /// </summary>
    public interface IResultsManager : IManager, zennoren.BaseClasses.Calculation.ICalculatingObject
    {
    }
}
