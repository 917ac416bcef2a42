namespace zennoren.BaseClasses.Incidents
{
    /// <summary>
    /// A fire at a gap (leak) of an apparatus.
    /// </summary>
    public interface IGapFireIncident : IFlowingIncident
    {
    }
}
