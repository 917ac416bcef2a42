namespace zennoren.BaseClasses
{
    /// <summary>
    /// A container of child objects (apparatus, zones, people, map territories); callers reach the
    /// children through the object tree.
    /// </summary>
    public interface IManager : telrara.Objects.IObject
    {
    }
}
