namespace zennoren.BaseClasses.Apparates
{
    /// <summary>
    /// A liquid fuel filling station.
    /// </summary>
    public interface ILiquidStation : IFuelStation
    {
    }
}
