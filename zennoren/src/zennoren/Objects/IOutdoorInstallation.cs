namespace zennoren.Objects
{
    /// <summary>
    /// An outdoor installation (pump, open installation) holding a substance; its Inlet is the
    /// object it is fed from.
    /// </summary>
    public interface IOutdoorInstallation : IObjectWithSetSubstance, IObjectWithSubstance
    {
    }
}
