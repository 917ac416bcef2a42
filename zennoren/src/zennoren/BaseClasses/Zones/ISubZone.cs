namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// A sub-zone of the industrial site.
    /// </summary>
    public interface ISubZone : IIndustrialPolygonZone
    {
    }
}
