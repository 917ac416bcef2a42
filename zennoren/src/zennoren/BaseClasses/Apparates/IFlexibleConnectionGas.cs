namespace zennoren.BaseClasses.Apparates
{
    /// <summary>
    /// A flexible hose for gas.
    /// </summary>
    public interface IFlexibleConnectionGas : IFlexibleConnection, ITechApparateGas
    {
        double P { get; }
        zennoren.Objects.IGas Gas { get; }
        zennoren.Objects.EGasState GasState { get; }
        double t { get; }
        double V { get; }
    }
}
