namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// The industrial site's territory zone.
    /// </summary>
    public interface IFactoryZone : IIndustrialPolygonZone
    {
    }
}
