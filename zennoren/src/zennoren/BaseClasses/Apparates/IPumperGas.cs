namespace zennoren.BaseClasses.Apparates
{
    /// <summary>
    /// A gas compressor.
    /// </summary>
    public interface IPumperGas : IPumper
    {
        double P { get; }
    }
}
