/*
 * Provides helpers for graphic objects: one picks a display alpha for a colour from the
 * configuration, and one multiplies an object's coordinates by a scale factor.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Drawing;
using telrara.Buses;

namespace zennoren.BaseClasses
{
    public static class IGraphicObjectExtentions
    {
        public static Color TransparencyColor(this IGraphicObject me, Color color)
        {
            // The alpha is 80 when the IsRiskVisible setting is on, which is the default, and 255
            // (opaque) otherwise. The colour's RGB is kept.
            int alpha = ConfigBus.getParameter("IsRiskVisible", true) ? 80 : 255;
            return Color.FromArgb(alpha, color);
        }

        /// <summary>
        /// Scaling is about the origin. Point objects are handled first and return early. Other
        /// object types are left unchanged.
        /// </summary>
        public static void ChangeScale(this IGraphicObject me, double scale)
        {
            IPointObject pointObject = me as IPointObject;
            if (pointObject != null)
            {
                pointObject.Location *= scale;
                return;
            }
            IPolylineObject polylineObject = me as IPolylineObject;
            if (polylineObject != null)
            {
                for (int i = 0; i < polylineObject.Vertices.Count; i++)
                    polylineObject.Vertices[i] = polylineObject.Vertices[i] * scale;
                // The geometry-change notification is sent once, after all the vertices have been
                // scaled.
                polylineObject.OnGeometryChange();
                
            }
        }
    }
}
