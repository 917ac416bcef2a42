// Stand-in for the devDept Eyeshot library (devDept.Geometry): points and vectors.
// Written from the callers in this repository. Points are mutable reference types with value
// equality (Equals, ==, hash); Point3D derives from Point2D so it can be passed where a 2-D point
// is expected (XY only). All arithmetic is computed for real. No WPF types here, so it runs under Mono.
using System;

namespace devDept.Geometry
{
    public class Point2D : ICloneable
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D() { }
        public Point2D(double x, double y) { X = x; Y = y; }

        public double DistanceTo(Point2D p) => Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        public double DistanceTo(Segment2D s) => s.DistanceTo(this);
        public static double Distance(Point2D a, Point2D b) => a.DistanceTo(b);
        public static bool AreEqual(Point2D a, Point2D b, double tol) => a.DistanceTo(b) <= tol;

        public virtual object Clone() => new Point2D(X, Y);

        public virtual void TransformBy(Transformation t)
        {
            var m = t.Matrix;
            double x = X, y = Y;
            X = m[0, 0] * x + m[0, 1] * y + m[0, 3];
            Y = m[1, 0] * x + m[1, 1] * y + m[1, 3];
        }

        public override bool Equals(object obj) => obj is Point2D p && p.GetType() == GetType() && EqualsCore(p);
        public bool Equals(Point2D p) => Equals((object)p);
        protected virtual bool EqualsCore(Point2D p) => p.X == X && p.Y == Y;
        public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();
        public override string ToString() => $"{X}, {Y}";

        public static bool operator ==(Point2D a, Point2D b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));
        public static bool operator !=(Point2D a, Point2D b) => !(a == b);
    }

    public class Point3D : Point2D
    {
        public double Z { get; set; }

        public Point3D() { }
        public Point3D(double x, double y) : base(x, y) { }
        public Point3D(double x, double y, double z) : base(x, y) { Z = z; }

        public static Point3D Origin => new Point3D(0, 0, 0);
        public static Point3D MaxValue => new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);

        public double DistanceTo(Point3D p) => Distance(this, p);
        public static double Distance(Point3D a, Point3D b)
            => Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y) + (b.Z - a.Z) * (b.Z - a.Z));

        public override object Clone() => new Point3D(X, Y, Z);

        public override void TransformBy(Transformation t)
        {
            var r = t * this;
            X = r.X; Y = r.Y; Z = r.Z;
        }

        public bool Equals(Point3D p) => Equals((object)p);
        protected override bool EqualsCore(Point2D p) => base.EqualsCore(p) && ((Point3D)p).Z == Z;
        public override int GetHashCode() => base.GetHashCode() * 397 ^ Z.GetHashCode();
        public override string ToString() => $"{X}, {Y}, {Z}";

        public static Point3D operator +(Point3D a, Point3D b) => new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3D operator +(Point3D a, Vector3D v) => new Point3D(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3D operator -(Point3D a, Point3D b) => new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3D operator -(Point3D a, Vector3D v) => new Point3D(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
        public static Point3D operator *(Point3D a, double s) => new Point3D(a.X * s, a.Y * s, a.Z * s);
        public static Point3D operator /(Point3D a, double s) => new Point3D(a.X / s, a.Y / s, a.Z / s);
    }

    public class Vector2D : Point2D
    {
        public Vector2D() { }
        public Vector2D(double x, double y) : base(x, y) { }
        /// <summary>The difference p2 - p1.</summary>
        public Vector2D(Point2D p1, Point2D p2) : base(p2.X - p1.X, p2.Y - p1.Y) { }

        public static Vector2D AxisX => new Vector2D(1, 0);
        public static Vector2D AxisY => new Vector2D(0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y);
        /// <summary>Direction angle in radians, in [0, 2*pi).</summary>
        public double Angle { get { var a = Math.Atan2(Y, X); return a < 0 ? a + 2 * Math.PI : a; } }

        public bool Normalize()
        {
            var l = Length;
            if (l == 0) return false;
            X /= l; Y /= l;
            return true;
        }

        public static double Dot(Vector2D a, Vector2D b) => a.X * b.X + a.Y * b.Y;
        /// <summary>Unsigned angle between two vectors in radians, in [0, pi].</summary>
        public static double AngleBetween(Vector2D a, Vector2D b) => Math.Abs(SignedAngleBetween(a, b));
        /// <summary>Angle from a to b in radians, counter-clockwise positive, in (-pi, pi].</summary>
        public static double SignedAngleBetween(Vector2D a, Vector2D b) => Math.Atan2(a.X * b.Y - a.Y * b.X, Dot(a, b));

        public override object Clone() => new Vector2D(X, Y);
        /// <summary>A vector is only rotated/scaled, never translated.</summary>
        public override void TransformBy(Transformation t)
        {
            var m = t.Matrix;
            double x = X, y = Y;
            X = m[0, 0] * x + m[0, 1] * y;
            Y = m[1, 0] * x + m[1, 1] * y;
        }
    }

    public class Vector3D : Point3D
    {
        public Vector3D() { }
        public Vector3D(double x, double y) : base(x, y) { }
        public Vector3D(double x, double y, double z) : base(x, y, z) { }
        /// <summary>The difference p2 - p1.</summary>
        public Vector3D(Point3D p1, Point3D p2) : base(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z) { }

        public static Vector3D AxisX => new Vector3D(1, 0, 0);
        public static Vector3D AxisY => new Vector3D(0, 1, 0);
        public static Vector3D AxisZ => new Vector3D(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        /// <summary>Direction angle of the XY projection in radians, in [0, 2*pi).</summary>
        public double AngleInXY { get { var a = Math.Atan2(Y, X); return a < 0 ? a + 2 * Math.PI : a; } }

        public bool Normalize()
        {
            var l = Length;
            if (l == 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        public static Vector3D Subtract(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static double Dot(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3D Cross(Vector3D a, Vector3D b)
            => new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public override object Clone() => new Vector3D(X, Y, Z);
        /// <summary>A vector is only rotated/scaled, never translated.</summary>
        public override void TransformBy(Transformation t)
        {
            var r = t * this;
            X = r.X; Y = r.Y; Z = r.Z;
        }

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator *(Vector3D a, double s) => new Vector3D(a.X * s, a.Y * s, a.Z * s);
        public static Vector3D operator *(double s, Vector3D a) => a * s;
        public static Vector3D operator /(Vector3D a, double s) => new Vector3D(a.X / s, a.Y / s, a.Z / s);
    }

    /// <summary>Data holder.</summary>
    public class Quaternion
    {
        public double W { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Quaternion() { W = 1; }
        public Quaternion(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
    }

    /// <summary>Data holder.</summary>
    public class Size3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Size3D() { }
        public Size3D(double x, double y, double z = 0) { X = x; Y = y; Z = z; }
    }

    /// <summary>Three vertex indices of a triangle.</summary>
    public class IndexTriangle
    {
        public int V1 { get; set; }
        public int V2 { get; set; }
        public int V3 { get; set; }
        public IndexTriangle(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public virtual object Clone() => new IndexTriangle(V1, V2, V3);
    }
}
