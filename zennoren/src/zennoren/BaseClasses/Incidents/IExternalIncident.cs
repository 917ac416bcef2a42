namespace zennoren.BaseClasses.Incidents
{
    /// <summary>
    /// A destruction caused from outside (fire or explosion of a neighbouring object).
    /// </summary>
    public interface IExternalIncident : IDestructionIncident
    {
    }
}
