/*
 * Converts colours between packed ARGB integers, System.Drawing colours and WPF colours, with
 * alpha in the top byte and blue in the bottom one.
 */
namespace telrara.Helpers
{
    /// <summary>
    /// Colour conversions between ARGB integers, System.Drawing colours (SDC) and WPF colours (WMC).
    /// </summary>
    public static class ColorHelper
    {
        public static System.Drawing.Color ToColorSDC(int argb)
        {
            return System.Drawing.Color.FromArgb(argb);
        }

        public static System.Drawing.Color ToColorSDC(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Windows.Media.Color ToColorWMC(int argb)
        {
            // Each channel is the integer shifted down and cut to its low byte, e.g. 0x80FF0000
            // gives alpha 0x80, red 0xFF, green and blue 0.
            return System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public static System.Windows.Media.Color ToColorWMC(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static int ToArgb(this System.Windows.Media.Color color)
        {
            // The reverse packing; an alpha of 128 or more makes the int negative, as
            // System.Drawing.Color.ToArgb does.
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }

        public static int ToArgb(System.Drawing.Color color)
        {
            return color.ToArgb();
        }
    }
}
