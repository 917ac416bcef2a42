namespace zennoren.BaseClasses.Incidents
{
    /// <summary>
    /// A fire over the whole surface (spill or open storage).
    /// </summary>
    public interface IAllSquareFireIncident : IFlowingIncident
    {
    }
}
