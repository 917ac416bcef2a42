namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// A civilian (residential) zone: people there count as civilians.
    /// </summary>
    public interface ICivilianZone : IZone
    {
    }
}
