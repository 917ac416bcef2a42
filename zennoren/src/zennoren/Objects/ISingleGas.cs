namespace zennoren.Objects
{
    /// <summary>
    /// A single-component gas substance.
    /// </summary>
    public interface ISingleGas : IGas
    {
    }
}
