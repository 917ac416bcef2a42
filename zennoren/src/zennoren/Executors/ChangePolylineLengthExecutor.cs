/*
 * Stretches or shrinks a polyline so its measured length matches its "L" or "Length" property, and
 * then drags along whatever touched its old end. The length is measured in 3D, or in XY when the
 * query sets "IsZ=0". The scaling is uniform in X and Y about the first vertex. Afterwards the
 * nearest apparates manager above the polyline is searched, and every point object or polyline
 * vertex within 0.5 of the old end is moved to the new end. The viewport is then rebuilt.
 */
using System.Collections.Generic;
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.Objects;
using Point3D = devDept.Geometry.Point3D;
using Scaling = devDept.Geometry.Scaling;
using System.Linq;
using zennoren.BaseClasses.Calculation;
using zennoren.Calculation;

namespace zennoren.Executors
{
    public class ChangePolylineLengthExecutor : CExecutor
    {
        /// <summary>
        /// Capture radius for the vertices of other polylines; point objects use the same 0.5 as a
        /// literal.
        /// </summary>
        private readonly double R = 0.5;
        /// <summary>
        /// Set at the start of each execute and read by GetLength, so GetLength relies on execute
        /// having set it first.
        /// </summary>
        private bool IsZ0 = false;

        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CHANGE_POLYLINE_LENGTH);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void execute(IQuery query)
        {
            if (query == null)
                return;
            IsZ0 = query.getParameter("IsZ=0", false);
            // With no "Object" parameter, the object under the cursor is used.
            var obj = query.getParameter("Object", _model.Cursor.Object);
            if (obj == null)
                return;
            var gObj = obj as IGraphicObject;
            if (gObj == null)
                return;
            // "L" takes precedence over "Length". The property value is cast directly to double
            // further down.
            var lengthProp = obj.getProperty("L");
            if (lengthProp == null)
                lengthProp = obj.getProperty("Length");
            if (lengthProp == null)
                return;
            if (!(obj is IPolylineObject polyline))
                return;
            if (polyline.Vertices == null || polyline.Vertices.Count < 2)
                return;

            // Copied before scaling, so the search for connected objects below compares against
            // the pre-scale end.
            var oldEnd = polyline.Vertices.Last().Clone() as Point3D;
            var oldLength = GetLength(polyline.Vertices);
            // A polyline of zero length gives no direction to stretch along; it is left as it is.
            if (oldLength == 0)
                return;
            // Uniform XY scale about the first vertex. Example: a polyline of length 20 with
            // target 30 gives alpha 1.5. Z is unchanged.
            var alpha = (double)lengthProp.getValueAsObject() / oldLength;
            var trans = new Scaling(polyline.Vertices[0], alpha, alpha, 1);
            for (var i = 0; i < polyline.Vertices.Count; i++)
                polyline.Vertices[i] = trans * polyline.Vertices[i];

            IObject parent = obj.getParent();
            IApparatesManager manager = null;
            // Walks up the parents until the first apparates manager is found. With none, no other
            // object is moved.
            while (parent != null && manager == null)
            {
                manager = parent as IApparatesManager;
                parent = parent.getParent();
            }

            if(manager!=null)
            {
                var children = new List<IGraphicObject>();
                manager.getAllChildsCast(children);
                var newPoint = polyline.Vertices[polyline.Vertices.Count - 1];
                // The polyline itself is excluded, so its own end is not matched against itself.
                children.Remove(gObj);
                foreach (var child in children)
                {
                    var isSet = false;
                    if (child is IPointObject point)
                    {
                        if (Point3D.Distance(oldEnd, point.Location) < 0.5)
                        {
                            point.Location = newPoint.Clone() as Point3D;
                            point.OnGeometryChange();
                            isSet = true;
                        }
                    }
                    else if (child is IPolylineObject childPolyline)
                    {
                        // Every vertex within R is moved, not only the endpoints, so a polyline
                        // passing through the old end is also bent onto the new one.
                        for (var i = 0; i < childPolyline.Vertices.Count; i++)
                        {
                            if (Point3D.Distance(oldEnd, childPolyline.Vertices[i]) < R)
                            {
                                childPolyline.Vertices[i] = newPoint.Clone() as Point3D;
                                isSet = true;
                            }
                        }
                    }
                    if (isSet)
                        child.OnGeometryChange();
                }
            }

            gObj.OnGeometryChange();
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
        }

        /// <summary>
        /// Sums the segment lengths. For example, vertices (0,0,0), (3,4,0) and (3,4,12) give 5 +
        /// 12 = 17 in 3D, or 5 + 0 = 5 with IsZ0 set.
        /// </summary>
        private double GetLength(List<Point3D> vertices)
        {
            double length = 0;
            Point3D lastVertex = null;
            foreach (var vertex in vertices)
            {
                if (lastVertex != null)
                {
                    if (IsZ0)
                        length += devDept.Geometry.Point2D.Distance(lastVertex, vertex);
                    else
                        length += Point3D.Distance(lastVertex, vertex);
                }
                lastVertex = vertex;
            }
            return length;
        }
    }
}
