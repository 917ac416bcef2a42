namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// A sub-zone of a civilian zone.
    /// </summary>
    public interface ICivilianSubZone : IPolygonZone
    {
    }
}
