/*
 * Paints a flame texture into a w×h ARGB bitmap, one pixel at a time. Intensity starts at 1 on the
 * top row and falls as 1 − ny² toward the bottom. Four sine waves ripple it, it is clamped to
 * [0,1], and the result sets both the alpha and the colour through HeatToColor.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

public static class FireEffectGenerator
{
    public static Bitmap GenerateFireTexture(int w = 256, int h = 512)
    {
        Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);

        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                double nx = x / (double)(w);
                double ny = y / (double)(h);

                // At the middle row, ny = 0.5 gives a base intensity of 0.75 before noise is
                // added.
                double d = 1.0 - ny * ny;
                double noise = Math.Sin(nx * 9 + ny * 17) * 0.1
                             + Math.Sin(nx * 14 - ny * 23) * 0.08
                             + Math.Sin(nx * 6 + ny * 8) * 0.07
                             + Math.Sin(nx * 21 + ny * 11) * 0.05;
                d = Math.Max(0, Math.Min(1, d + noise));

                if (d < 0) { bmp.SetPixel(x, y, Color.Transparent); continue; }
                int alpha = (int)Math.Max(0, Math.Min(255, d * 255.0));
                Color c = HeatToColor((float)d);
                bmp.SetPixel(x, y, Color.FromArgb(alpha, c));
            }

        return bmp;
    }

    private static Color HeatToColor(float intensity)
    {
        // Red saturates at an intensity of 1/3. Green starts at 0.30 and saturates near 0.63. Blue
        // starts at 0.70 and reaches 255 near 0.95. For example, 0.5 gives (255, 153, 0).
        int r = (int)Math.Min(255, intensity * 255f * 3.0);
        int g = (int)Math.Min(255, Math.Max(0, (intensity - 0.30) * 255f * 3f));
        int b = (int)Math.Min(255, Math.Max(0, (intensity - 0.70) * 255f * 4f));
        return Color.FromArgb(r, g, b);
    }
}
