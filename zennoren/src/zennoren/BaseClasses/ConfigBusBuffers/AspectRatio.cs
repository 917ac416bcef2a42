/*
 * Aspect ratio choices numbered from 1, so zero matches none of them.
 */
namespace zennoren.BaseClasses.ConfigBusBuffers
{
    public enum AspectRatio
    {
        Ratio4_3 = 1,
        Ratio3_2 = 2,
        Ratio16_9 = 3
    }
}
