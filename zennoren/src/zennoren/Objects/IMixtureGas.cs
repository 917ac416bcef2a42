namespace zennoren.Objects
{
    /// <summary>
    /// A gas mixture substance.
    /// </summary>
    public interface IMixtureGas : IGas
    {
    }
}
