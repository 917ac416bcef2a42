namespace zennoren.BaseClasses.Incidents
{
    /// <summary>
    /// An incident in which the apparatus is destroyed and its whole content is released.
    /// </summary>
    public interface IDestructionIncident : IIncident
    {
    }
}
