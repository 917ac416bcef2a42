/*
 * Generates a fire texture procedurally: each pixel's heat falls off from the top row downward and
 * from the center column sideways, is shifted by four sine ripples and clamped to 0..1. Heat below
 * 0.05 gives a transparent pixel; otherwise heat sets alpha up to 210 and picks a red, orange,
 * yellow, white color.
 */
using System;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace zennoren.Objects.Visualization
{
    /// <summary>
    /// Processed JetFire editable texture generator (no external file needed).
    /// </summary>
    public static class JetFireBuilder2
    {

        public static Bitmap GenerateFireTexture(int w = 256, int h = 512)
        {
            Bitmap bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // нормализованные координаты
                    double nx = (double)x / w;
                    // Example for the default 256×512 at x 128, y 0: base heat is 1, the ripples
                    // sum to about -0.079, giving heat 0.921, alpha 193 and color (255, 255, 184).
                    double ny = (double)y / h;

                    // Цент по x
                    double centerX = Math.Abs(nx - 0.5) * 2.0;

                    // Основная форма пламени
                    double heat = (1.0 - ny) * (1.0 - centerX * centerX);

                    // распределённые всплески (синусы)
                    double waves =
                        Math.Sin(nx * 9 + ny * 17) * 0.1 +
                        Math.Sin(nx * 14 - ny * 23) * 0.08 +
                        Math.Sin(nx * 6 + ny * 8) * 0.07 +
                        Math.Sin(nx * 21 + ny * 11) * 0.05;

                    // At the left and right edges the base heat is 0, so only the ripples can make
                    // those pixels visible.
                    heat = Math.Max(0, Math.Min(1, heat + waves));

                    // Enforce transparency in edges (avoid white halo)
                    if (heat < 0.05)
                    {
                        bmp.SetPixel(x, y, Color.Transparent);
                        continue;
                    }

                    // Heat is at most 1 after clamping, so alpha stays in 10..210 for drawn
                    // pixels; Color.FromArgb replaces the ramp color's alpha with it.
                    int alpha = Math.Min(255, (int)(heat * 210));
                    var col = HeatToColor((float)heat);

                    bmp.SetPixel(x, y, Color.FromArgb(alpha, col));
                }
            }
            return bmp;
        }

        private static Color HeatToColor(float heat)
        {
            heat = Math.Max(0, Math.Min(1, heat));

            // Bands: below 0.33, red 200 with green rising to 80; up to 0.66, red 255 with green
            // rising from 80 to 255; above that, blue rises toward 240. For example, heat 0.5
            // gives (255, 170, 0).
            if (heat < 0.33f)
                return Color.FromArgb(200, (int)((heat / 0.33f) * 80), 0);      // darker red/orange

            if (heat < 0.66f)
                return Color.FromArgb(255, 80 + (int)(((heat - 0.33f) / 0.33f) * 175), 0); // orange → yellow

            return Color.FromArgb(255, 255, (int)(((heat - 0.66f) / 0.34f) * 240)); // bright yellow → white
        }
    }
}
