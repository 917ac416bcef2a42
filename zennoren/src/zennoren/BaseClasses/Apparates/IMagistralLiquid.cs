namespace zennoren.BaseClasses.Apparates
{
    /// <summary>
    /// A trunk line carrying liquid; its process temperature t picks the liquid's event tree.
    /// </summary>
    public interface IMagistralLiquid : IMagistral
    {
    }
}
