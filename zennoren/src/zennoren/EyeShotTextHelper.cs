/*
 * Labels each segment of a vertex chain with its length to two decimals, drawn as outlined text at
 * the segment's midpoint projected to screen pixels.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using System.Collections.Generic;
using System.Drawing;

namespace zennoren
{
    public static class EyeShotTextHelper
    {
        public static void MarkLines(devDept.Eyeshot.Model model, List<Point3D> vertices)
        {
            Font font = new Font(SystemFonts.CaptionFont.Name, 16, FontStyle.Regular);
            // Starting at 1 pairs each vertex with the one before it, so lists with fewer than two
            // points draw nothing.
            for (int i = 1; i < vertices.Count; i++)
            {
                Vector3D vector = new Vector3D(vertices[i - 1], vertices[i]);
                double length = vector.Length;
                string text = $"{length:F2}";

                Point3D midPoint = vertices[i - 1] + vector * 0.5;
                Point3D screenPoint = model.WorldToScreen(midPoint);
                int x = (int)screenPoint.X;
                int y = (int)screenPoint.Y;

                model.DrawTextOutlined(x, y, text, font, Color.Black, Color.White, 1, ContentAlignment.MiddleCenter);
            }
        }
    }

}
