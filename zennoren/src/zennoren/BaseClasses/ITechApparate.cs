namespace zennoren.BaseClasses
{
    /// <summary>
    /// A technological apparatus (tank, pump, installation) that carries a substance.
    /// </summary>
    public interface ITechApparate : telrara.Objects.IObject
    {
    }
}
