namespace zennoren.BaseClasses.Incidents
{
    /// <summary>
    /// A fire at the fittings of a tank.
    /// </summary>
    public interface IArmatureFireIncident : IFlowingIncident
    {
    }
}
