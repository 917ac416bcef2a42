namespace zennoren.BaseClasses.Zones
{
    /// <summary>
    /// A building: a polygon that shields the calculation points behind it.
    /// </summary>
    public interface IBuilding : IPolygonObject, IShield
    {
    }
}
