namespace zennoren.BaseClasses
{
    /// <summary>
    /// A map image (substrate) placed on the site plan.
    /// </summary>
    public interface IMapTerritory : telrara.Objects.IObject, telrara.Objects.IOrderedObject, telrara.Objects.IDeactivatableObject
    {
    }
}
