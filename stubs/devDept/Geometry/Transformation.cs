// Stand-in for the devDept Eyeshot library (devDept.Geometry): affine transformations, plane,
// utility functions and area properties. Written from the callers in this repository; all of it
// computes for real (4x4 matrices applied to points, shoelace area and centroid).
using System;
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    /// <summary>
    /// A 4x4 affine matrix (row, column), translation in column 3. The setters Rotation/Translation/
    /// Scaling/Identity replace the matrix; t1 * t2 applies t2 first, then t1.
    /// </summary>
    public class Transformation : ICloneable
    {
        public double[,] Matrix { get; private set; } = new double[4, 4];

        public Transformation() { Identity(); }
        public Transformation(double[,] matrix) { Matrix = (double[,])matrix.Clone(); }

        public double this[int row, int col] { get => Matrix[row, col]; set => Matrix[row, col] = value; }

        public void Identity()
        {
            Matrix = new double[4, 4];
            for (int i = 0; i < 4; i++) Matrix[i, i] = 1;
        }

        public void Translation(double dx, double dy, double dz = 0)
        {
            Identity();
            Matrix[0, 3] = dx; Matrix[1, 3] = dy; Matrix[2, 3] = dz;
        }

        public void Translation(Vector3D v) => Translation(v.X, v.Y, v.Z);

        /// <summary>Rotation by angle (radians, right-handed) about an axis through the origin.</summary>
        public void Rotation(double angle, Vector3D axis) => Rotation(angle, axis, Point3D.Origin);

        /// <summary>Rotation by angle (radians, right-handed) about an axis through center.</summary>
        public void Rotation(double angle, Vector3D axis, Point3D center)
        {
            var u = (Vector3D)axis.Clone();
            u.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c, x = u.X, y = u.Y, z = u.Z;
            Identity();
            var m = Matrix;
            m[0, 0] = t * x * x + c; m[0, 1] = t * x * y - s * z; m[0, 2] = t * x * z + s * y;
            m[1, 0] = t * x * y + s * z; m[1, 1] = t * y * y + c; m[1, 2] = t * y * z - s * x;
            m[2, 0] = t * x * z - s * y; m[2, 1] = t * y * z + s * x; m[2, 2] = t * z * z + c;
            SetFixedPoint(center);
        }

        public void Scaling(Point3D center, double sx, double sy, double sz)
        {
            Identity();
            Matrix[0, 0] = sx; Matrix[1, 1] = sy; Matrix[2, 2] = sz;
            SetFixedPoint(center);
        }

        // Makes the linear part act about center: p' = A(p - c) + c.
        private void SetFixedPoint(Point3D c)
        {
            for (int i = 0; i < 3; i++)
                Matrix[i, 3] = (i == 0 ? c.X : i == 1 ? c.Y : c.Z) - (Matrix[i, 0] * c.X + Matrix[i, 1] * c.Y + Matrix[i, 2] * c.Z);
        }

        /// <summary>True when the linear part is the identity (only a translation).</summary>
        public bool IsTranslation
        {
            get
            {
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        if (Math.Abs(Matrix[i, j] - (i == j ? 1 : 0)) > 1e-12) return false;
                return true;
            }
        }

        public object Clone() => new Transformation(Matrix);

        public void Invert()
        {
            // Affine inverse: [A^-1, -A^-1 t].
            var m = Matrix;
            double a = m[0, 0], b = m[0, 1], c = m[0, 2], d = m[1, 0], e = m[1, 1], f = m[1, 2], g = m[2, 0], h = m[2, 1], k = m[2, 2];
            double det = a * (e * k - f * h) - b * (d * k - f * g) + c * (d * h - e * g);
            if (det == 0) throw new InvalidOperationException("Transformation is not invertible.");
            var r = new double[4, 4];
            r[0, 0] = (e * k - f * h) / det; r[0, 1] = (c * h - b * k) / det; r[0, 2] = (b * f - c * e) / det;
            r[1, 0] = (f * g - d * k) / det; r[1, 1] = (a * k - c * g) / det; r[1, 2] = (c * d - a * f) / det;
            r[2, 0] = (d * h - e * g) / det; r[2, 1] = (b * g - a * h) / det; r[2, 2] = (a * e - b * d) / det;
            for (int i = 0; i < 3; i++)
                r[i, 3] = -(r[i, 0] * m[0, 3] + r[i, 1] * m[1, 3] + r[i, 2] * m[2, 3]);
            r[3, 3] = 1;
            Matrix = r;
        }

        public static Transformation operator *(Transformation a, Transformation b)
        {
            var r = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i, j] += a.Matrix[i, k] * b.Matrix[k, j];
            return new Transformation { Matrix = r };
        }

        public static Point3D operator *(Transformation t, Point3D p)
        {
            var m = t.Matrix;
            return new Point3D(m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3],
                               m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3],
                               m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);
        }

        public static Vector2D operator *(Transformation t, Vector2D v)
        {
            var m = t.Matrix;
            return new Vector2D(m[0, 0] * v.X + m[0, 1] * v.Y, m[1, 0] * v.X + m[1, 1] * v.Y);
        }

        public static Vector3D operator *(Transformation t, Vector3D v)
        {
            var m = t.Matrix;
            return new Vector3D(m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                                m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                                m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }
    }

    public class Identity : Transformation { }

    public class Translation : Transformation
    {
        public Translation(double dx, double dy, double dz = 0) => Translation(dx, dy, dz);
        public Translation(Vector3D v) => Translation(v.X, v.Y, v.Z);
    }

    public class Rotation : Transformation
    {
        public Rotation(double angle, Vector3D axis) => Rotation(angle, axis);
        public Rotation(double angle, Vector3D axis, Point3D center) => Rotation(angle, axis, center);
    }

    public class Scaling : Transformation
    {
        public Scaling(double s) => Scaling(Point3D.Origin, s, s, s);
        public Scaling(double sx, double sy, double sz) => Scaling(Point3D.Origin, sx, sy, sz);
        public Scaling(Point3D center, double s) => Scaling(center, s, s, s);
        public Scaling(Point3D center, double sx, double sy, double sz) => Scaling(center, sx, sy, sz);
    }

    /// <summary>
    /// A plane with an origin and two orthonormal in-plane axes. Project gives plane coordinates,
    /// PointAt maps them back to 3-D.
    /// </summary>
    public class Plane
    {
        public Point3D Origin { get; }
        public Vector3D AxisX { get; }
        public Vector3D AxisY { get; }
        public Vector3D AxisZ { get; }

        public static Plane XY => new Plane(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY);

        public Plane(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            Origin = (Point3D)origin.Clone();
            AxisX = (Vector3D)xAxis.Clone();
            AxisX.Normalize();
            AxisZ = Vector3D.Cross(AxisX, yAxis);
            AxisZ.Normalize();
            AxisY = Vector3D.Cross(AxisZ, AxisX);
        }

        /// <summary>Plane through three points: origin p1, X axis towards p2, p3 on the positive Y side.</summary>
        public Plane(Point3D p1, Point3D p2, Point3D p3) : this(p1, new Vector3D(p1, p2), new Vector3D(p1, p3)) { }

        public Point2D Project(Point3D p)
        {
            var v = new Vector3D(Origin, p);
            return new Point2D(Vector3D.Dot(v, AxisX), Vector3D.Dot(v, AxisY));
        }

        public Point3D PointAt(Point2D p) => Origin + AxisX * p.X + AxisY * p.Y;
        public Point3D PointAt(double u, double v) => PointAt(new Point2D(u, v));
    }

    public static class Utility
    {
        public static double DegToRad(double deg) => deg * Math.PI / 180.0;
        public static double RadToDeg(double rad) => rad * 180.0 / Math.PI;

        /// <summary>Planar (XY) polygon area, always non-negative; a repeated closing vertex is harmless.</summary>
        public static double PolygonArea(IEnumerable<Point2D> points) => Math.Abs(SignedArea(points.ToList()));

        internal static double SignedArea(IList<Point2D> p)
        {
            double a = 0;
            for (int i = 0, n = p.Count; i < n; i++)
            {
                var q = p[i]; var r = p[(i + 1) % n];
                a += q.X * r.Y - r.X * q.Y;
            }
            return a / 2;
        }
    }

    /// <summary>Area and centroid of a planar (XY) polygon given by its vertices.</summary>
    public class AreaProperties
    {
        public double Area { get; }
        public Point3D Centroid { get; }

        public AreaProperties(IEnumerable<Point3D> points)
        {
            var p = points.ToList<Point2D>();
            double a = Utility.SignedArea(p), cx = 0, cy = 0;
            for (int i = 0, n = p.Count; i < n; i++)
            {
                var q = p[i]; var r = p[(i + 1) % n];
                var c = q.X * r.Y - r.X * q.Y;
                cx += (q.X + r.X) * c; cy += (q.Y + r.Y) * c;
            }
            Area = Math.Abs(a);
            double z = p.Count > 0 ? p.Average(q => ((Point3D)q).Z) : 0;
            Centroid = a != 0 ? new Point3D(cx / (6 * a), cy / (6 * a), z)
                : new Point3D(p.Count > 0 ? p.Average(q => q.X) : 0, p.Count > 0 ? p.Average(q => q.Y) : 0, z);
        }
    }
}
