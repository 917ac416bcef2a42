namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// A road: a polyline civilian zone with people moving along it.
    /// </summary>
    public interface IRoad : IPolylineZone
    {
    }
}
