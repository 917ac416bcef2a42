namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// A polygon zone of the industrial site (boundary, building) with its Polygon and Square.
    /// </summary>
    public interface IIndustrialPolygonZone : IPolygonZone
    {
    }
}
