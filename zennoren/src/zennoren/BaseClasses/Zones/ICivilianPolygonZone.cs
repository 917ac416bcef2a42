namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// A civilian zone drawn as a polygon; a new one must not overlap the other top-level zones.
    /// </summary>
    public interface ICivilianPolygonZone : ICivilianZone, IPolygonZone
    {
    }
}
