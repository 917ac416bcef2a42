// Stand-in for the devDept Eyeshot library (devDept.Eyeshot.Entities): the scene entities.
// Written from the callers in this repository. Entities keep their geometry in world
// coordinates: Translate/Rotate/TransformBy move the vertices, and BoxMin/BoxMax/BoxSize are the
// real bounding box of the vertices. The geometric members that the calculations use compute for
// real (LinearPath length, point at a length, even spacing, offsets; Region outlines, point
// inside, round-cornered offset, triangulation; primitive meshes with real vertices). The
// drawing members (Compile, Render, SetShader, Regen, materials, colours) only hold values and
// draw nothing. No WPF types here, so the entities also load under Mono.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot.Entities
{
    public enum colorMethodType { byLayer, byEntity, byParent }
    public enum cornerType { Sharp, Round, Chamfer }

    public interface ICurve
    {
        Point3D StartPoint { get; }
        Point3D EndPoint { get; }
        double Length();
        ICurve[] GetIndividualCurves();
        Point3D[] GetPointsByLength(double maxLength);
    }

    public class RegenParams
    {
        public RegenParams(double chordalErr, object environment) { ChordalErr = chordalErr; }
        public double ChordalErr { get; set; }
    }

    public class CompileParams { public RenderContextBase RenderContext { get; set; } = new RenderContextBase(); }

    public class DrawParams
    {
        public RenderContextBase RenderContext { get; set; } = new RenderContextBase();
        public ShaderParams ShaderParams { get; set; }
    }

    public class RenderParams : DrawParams { }

    public abstract class Entity : ICloneable, IDisposable
    {
        protected Entity() { }
        protected Entity(Entity other)
        {
            Vertices = other.Vertices?.Select(p => (Point3D)p.Clone()).ToArray() ?? new Point3D[0];
            Color = other.Color; ColorMethod = other.ColorMethod; LineWeight = other.LineWeight;
            LineWeightMethod = other.LineWeightMethod; MaterialName = other.MaterialName; EntityData = other.EntityData;
            Visible = other.Visible; Selectable = other.Selectable; LayerName = other.LayerName;
        }

        public Point3D[] Vertices { get; set; } = new Point3D[0];
        public object EntityData { get; set; }
        public bool Selected { get; set; }
        public bool Visible { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public Color Color { get; set; } = Color.Black;
        public colorMethodType ColorMethod { get; set; }
        public colorMethodType LineWeightMethod { get; set; }
        public float LineWeight { get; set; } = 1;
        public string MaterialName { get; set; }
        public string LayerName { get; set; }
        public regenType RegenMode { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>The blocks of the scene the entity was added to (used by block references).</summary>
        internal BlockKeyedCollection OwnerBlocks { get; set; }

        public virtual Point3D BoxMin { get { var p = BoxPoints(); return p.Length == 0 ? null : new Point3D(p.Min(v => v.X), p.Min(v => v.Y), p.Min(v => v.Z)); } }
        public virtual Point3D BoxMax { get { var p = BoxPoints(); return p.Length == 0 ? null : new Point3D(p.Max(v => v.X), p.Max(v => v.Y), p.Max(v => v.Z)); } }
        public Size3D BoxSize
        {
            get
            {
                Point3D a = BoxMin, b = BoxMax;
                return a == null ? null : new Size3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
            }
        }

        protected virtual Point3D[] BoxPoints() => Vertices ?? new Point3D[0];

        public virtual void TransformBy(Transformation t)
        {
            if (Vertices == null) return;
            foreach (var v in Vertices) v.TransformBy(t);
        }

        public void Translate(double dx, double dy, double dz = 0) => TransformBy(new Translation(dx, dy, dz));
        public void Translate(Vector3D v) => TransformBy(new Translation(v));
        public void Rotate(double angle, Vector3D axis) => TransformBy(new Rotation(angle, axis));
        public void Rotate(double angle, Vector3D axis, Point3D center) => TransformBy(new Rotation(angle, axis, center));

        public virtual void Regen(RegenParams data) { }
        /// <summary>
        /// Does nothing in this stub, unlike Eyeshot, where this call recomputes the stored
        /// bounding box. Here BoxMin and BoxMax are worked out from the vertices on every read, so
        /// there is no stored box that could go stale.
        /// </summary>
        public void UpdateBoundingBox() { }
        public void UpdateBoundingBox(TraversalParams data) { }
        public virtual void Compile(CompileParams data) { }
        protected virtual void SetShader(DrawParams data) { }
        protected virtual void Render(RenderParams data) { }

        public abstract object Clone();
        public virtual void Dispose() => IsDisposed = true;
    }

    public class TraversalParams { }
    public enum regenType { RegenAndCompile, CompileOnly, None }

    /// <summary>A straight segment.</summary>
    public class Line : Entity, ICurve
    {
        public Line(Point3D start, Point3D end) => Vertices = new[] { (Point3D)start.Clone(), (Point3D)end.Clone() };
        private Line(Line o) : base(o) { }
        public Point3D StartPoint => Vertices[0];
        public Point3D EndPoint => Vertices[1];
        public double Length() => StartPoint.DistanceTo(EndPoint);
        public ICurve[] GetIndividualCurves() => new ICurve[] { this };
        public Point3D[] GetPointsByLength(double maxLength) => LinearPath.EvenPoints(Vertices, maxLength);
        public override object Clone() => new Line(this);
    }

    /// <summary>A polyline; a closed one repeats its first vertex at the end.</summary>
    public class LinearPath : Entity, ICurve
    {
        public LinearPath(IEnumerable<Point3D> points) => Vertices = points.Select(p => (Point3D)p.Clone()).ToArray();
        public LinearPath(params Point3D[] points) : this((IEnumerable<Point3D>)points) { }
        public LinearPath(Point3D start, Point3D end) : this(new[] { start, end }) { }
        public LinearPath(Plane plane, IEnumerable<Point2D> points) : this(points.Select(plane.PointAt)) { }
        public LinearPath(Plane plane, params Point2D[] points) : this(plane, (IEnumerable<Point2D>)points) { }
        protected LinearPath(LinearPath o) : base(o) { }

        internal static LinearPath Closed(IEnumerable<Point3D> pts)
        {
            var l = pts.ToList();
            if (l.Count > 0 && !l[0].Equals(l[l.Count - 1])) l.Add((Point3D)l[0].Clone());
            return new LinearPath(l);
        }

        public Point3D StartPoint => Vertices[0];
        public Point3D EndPoint => Vertices[Vertices.Length - 1];
        public bool IsClosed => Vertices.Length > 2 && StartPoint.Equals(EndPoint);

        public double Length()
        {
            double l = 0;
            for (int i = 1; i < Vertices.Length; i++) l += Vertices[i - 1].DistanceTo(Vertices[i]);
            return l;
        }

        /// <summary>The point at the given length along the path (clamped to its ends).</summary>
        public Point3D PointAt(double length)
        {
            for (int i = 1; i < Vertices.Length; i++)
            {
                double l = Vertices[i - 1].DistanceTo(Vertices[i]);
                if (length <= l && l > 0)
                    return Vertices[i - 1] + new Vector3D(Vertices[i - 1], Vertices[i]) * (Math.Max(0, length) / l);
                length -= l;
            }
            return (Point3D)EndPoint.Clone();
        }

        public ICurve[] GetIndividualCurves()
        {
            var res = new List<ICurve>();
            for (int i = 1; i < Vertices.Length; i++) res.Add(new Line(Vertices[i - 1], Vertices[i]));
            return res.ToArray();
        }

        public Point3D[] GetPointsByLength(double maxLength) => EvenPoints(Vertices, maxLength);

        /// <summary>
        /// Points along a polyline, equally spaced at no more than maxLength, both ends included
        /// (the end is left out when it repeats the start of a closed path).
        /// </summary>
        internal static Point3D[] EvenPoints(Point3D[] v, double maxLength)
        {
            if (v.Length == 0) return v;
            var path = new LinearPath(v);
            double total = path.Length();
            int n = maxLength > 0 ? Math.Max(1, (int)Math.Ceiling(total / maxLength - 1e-9)) : 1;
            var res = Enumerable.Range(0, n + 1).Select(k => path.PointAt(total * k / n)).ToList();
            if (res.Count > 1 && res[0].DistanceTo(res[res.Count - 1]) < 1e-9) res.RemoveAt(res.Count - 1);
            return res.ToArray();
        }

        /// <summary>
        /// The path offset by distance in the plane normal to the axis (positive to the left when
        /// looking down the axis), with mitred (sharp) corners; same vertex count.
        /// </summary>
        public ICurve Offset(double distance, Vector3D normal, double tolerance, bool sharp)
        {
            int n = Vertices.Length;
            if (n < 2) return new LinearPath(Vertices);
            // The tolerance and sharp arguments are not used: corners come out mitred even when
            // sharp is false, unlike Eyeshot, which gives round corners in that case.
            double side = normal.Z < 0 ? -distance : distance;
            bool closed = IsClosed;
            Vector3D Dir(int i) { var d = new Vector3D(Vertices[i], Vertices[i + 1]); d.Z = 0; d.Normalize(); return d; }
            var res = new Point3D[n];
            for (int i = 0; i < n; i++)
            {
                Vector3D din = i > 0 ? Dir(i - 1) : closed ? Dir(n - 2) : null;
                Vector3D dout = i < n - 1 ? Dir(i) : closed ? Dir(0) : null;
                var a = din ?? dout; var b = dout ?? din;
                var na = new Vector3D(-a.Y, a.X, 0); var nb = new Vector3D(-b.Y, b.X, 0);
                var m = na + nb;
                double c = Vector3D.Dot(m, na);
                var shift = Math.Abs(c) < 1e-9 ? na * side : m * (side / c);
                res[i] = Vertices[i] + shift;
            }
            return new LinearPath(res);
        }

        /// <summary>Each call gives the whole path offset by distance (positive to the left) in the plane.</summary>
        public ICurve[] QuickOffset(double distance, Plane plane) => new[] { Offset(distance, plane.AxisZ, 0, true) };

        public override object Clone() => new LinearPath(this);
    }

    /// <summary>A planar region bounded by closed contours (outer boundaries and holes, even-odd).</summary>
    public class Region : Entity
    {
        public List<ICurve> ContourList { get; } = new List<ICurve>();
        public IndexTriangle[] Triangles { get; private set; } = new IndexTriangle[0];

        /// <summary>
        /// Every contour is stored as a closed LinearPath of its points. A curve that is not an
        /// entity enters only as the start points of its pieces plus its end point, so curved
        /// pieces become straight chords, unlike Eyeshot, which keeps the curves as given.
        /// </summary>
        public Region(params ICurve[] contours) => ContourList.AddRange(contours.Select(c => (ICurve)LinearPath.Closed(Points(c))));
        public Region(Region other) : this(other.ContourList.ToArray()) { }

        private static IEnumerable<Point3D> Points(ICurve c)
            => c is Entity e ? e.Vertices : c.GetIndividualCurves().Select(s => s.StartPoint).Concat(new[] { c.EndPoint });

        public static Region CreatePolygon(params Point2D[] points) => CreatePolygon(Plane.XY, points);
        public static Region CreatePolygon(Plane plane, params Point2D[] points)
            => new Region(LinearPath.Closed(points.Select(p => p is Point3D p3 ? p3 : plane.PointAt(p))));
        public static Region CreatePolygon(params Point3D[] points) => new Region(LinearPath.Closed(points));

        /// <summary>A circle as a 64-sided polygon.</summary>
        public static Region CreateCircle(Plane plane, Point2D center, double radius)
            => new Region(LinearPath.Closed(Enumerable.Range(0, 64).Select(i =>
                plane.PointAt(new Point2D(center.X + radius * Math.Cos(i * Math.PI / 32), center.Y + radius * Math.Sin(i * Math.PI / 32))))));

        internal List<Point2D[]> Rings
            => ContourList.Select(c => WithoutClosingPoint(((Entity)c).Vertices)).ToList();

        private static Point2D[] WithoutClosingPoint(Point3D[] v)
            => (v.Length > 1 && v[0].Equals(v[v.Length - 1]) ? v.Take(v.Length - 1) : v).Select(p => new Point2D(p.X, p.Y)).ToArray();

        protected override Point3D[] BoxPoints() => ContourList.SelectMany(c => ((Entity)c).Vertices).ToArray();

        public override void TransformBy(Transformation t)
        {
            foreach (var c in ContourList) ((Entity)c).TransformBy(t);
        }

        public bool IsPointInside(Point2D p) => Rings.Count(r => r.Length > 2 && new Polygon2D(r).IsPointInside(p, 0) != pointStatusType.Outside) % 2 == 1
            || Rings.Any(r => r.Length > 1 && new Polygon2D(r).IsPointInside(p, 1e-9) == pointStatusType.OnBoundary);

        /// <summary>
        /// The contours of the region grown by distance (shrunk when negative) with round corners;
        /// arcs are split so that no chord strays more than tolerance from the arc.
        /// </summary>
        public ICurve[] QuickOffset(double distance, cornerType corner, double tolerance)
            => PolyRegionOps.Offset(Rings, distance, tolerance).Select(r => (ICurve)LinearPath.Closed(r.Select(p => new Point3D(p.X, p.Y, 0)))).ToArray();

        /// <summary>Triangulates the first contour (ear clipping); indices refer to its vertices.</summary>
        public override void Regen(RegenParams data)
        {
            // Only the first contour is triangulated, so holes and any further contours add no
            // triangles, unlike Eyeshot, which triangulates the whole region with its holes.
            var r = Rings.FirstOrDefault();
            Triangles = r == null ? new IndexTriangle[0] : PolyRegionOps.Triangulate(r).ToArray();
        }

        /// <summary>A closed mesh: the contours raised by height as walls, with top and bottom caps.</summary>
        public Mesh ExtrudeAsMesh(double height, double tolerance, Mesh.natureType nature)
        {
            // The tolerance and nature arguments are not used: the mesh always gets the
            // constructor's default Smooth nature, unlike Eyeshot, which builds the nature asked
            // for.
            var pts = new List<Point3D>(); var tris = new List<IndexTriangle>();
            foreach (var r in Rings)
            {
                int b = pts.Count, n = r.Length;
                pts.AddRange(r.Select(p => new Point3D(p.X, p.Y, 0)));
                pts.AddRange(r.Select(p => new Point3D(p.X, p.Y, height)));
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    tris.Add(new IndexTriangle(b + i, b + j, b + n + j));
                    tris.Add(new IndexTriangle(b + i, b + n + j, b + n + i));
                }
                foreach (var t in PolyRegionOps.Triangulate(r))
                {
                    tris.Add(new IndexTriangle(b + t.V1, b + t.V3, b + t.V2));
                    tris.Add(new IndexTriangle(b + n + t.V1, b + n + t.V2, b + n + t.V3));
                }
            }
            return new Mesh(pts, tris);
        }

        public override object Clone() => new Region(this);
    }

    /// <summary>A triangle mesh.</summary>
    public class Mesh : Entity
    {
        public enum natureType { Plain, Smooth, RichPlain, RichSmooth, ColorPlain, ColorSmooth }
        public enum edgeStyleType { None, Free, Sharp, Boundaries, Filled }

        public IndexTriangle[] Triangles { get; set; } = new IndexTriangle[0];
        public PointF[] TextureCoords { get; set; }
        public natureType NatureType { get; set; }
        public edgeStyleType EdgeStyle { get; set; }
        public bool LightWeight { get; set; }

        public Mesh() { }
        public Mesh(IEnumerable<Point3D> vertices, IEnumerable<IndexTriangle> triangles, natureType nature = natureType.Smooth)
        {
            Vertices = vertices.ToArray(); Triangles = triangles.ToArray(); NatureType = nature;
        }
        public Mesh(Mesh other) : base(other)
        {
            Triangles = other.Triangles.Select(t => (IndexTriangle)t.Clone()).ToArray();
            TextureCoords = other.TextureCoords; NatureType = other.NatureType; EdgeStyle = other.EdgeStyle; LightWeight = other.LightWeight;
        }

        /// <summary>
        /// Only the material name is stored. The mapping and the scales are ignored and
        /// TextureCoords is left as it is, unlike Eyeshot, which also works out texture coordinates
        /// from the mapping.
        /// </summary>
        public void ApplyMaterial(string materialName, textureMappingType mapping, double scaleU = 1, double scaleV = 1) => MaterialName = materialName;

        /// <summary>A capped cylinder standing on z = 0.</summary>
        public static Mesh CreateCylinder(double radius, double height, int slices) => CreateCone(radius, radius, height, slices);
        public static Mesh CreateCone(double bottomRadius, double topRadius, double height) => CreateCone(bottomRadius, topRadius, height, 16);

        /// <summary>A capped cone (frustum) standing on z = 0, its axis along Z.</summary>
        public static Mesh CreateCone(double bottomRadius, double topRadius, double height, int slices)
        {
            slices = Math.Max(3, slices);
            var pts = new List<Point3D>(); var tris = new List<IndexTriangle>();
            for (int i = 0; i < slices; i++)
            {
                double a = 2 * Math.PI * i / slices;
                pts.Add(new Point3D(bottomRadius * Math.Cos(a), bottomRadius * Math.Sin(a), 0));
                pts.Add(new Point3D(topRadius * Math.Cos(a), topRadius * Math.Sin(a), height));
            }
            pts.Add(new Point3D(0, 0, 0)); pts.Add(new Point3D(0, 0, height));
            int cb = 2 * slices, ct = cb + 1;
            for (int i = 0; i < slices; i++)
            {
                int j = (i + 1) % slices;
                tris.Add(new IndexTriangle(2 * i, 2 * j, 2 * j + 1));
                tris.Add(new IndexTriangle(2 * i, 2 * j + 1, 2 * i + 1));
                tris.Add(new IndexTriangle(cb, 2 * j, 2 * i));
                tris.Add(new IndexTriangle(ct, 2 * i + 1, 2 * j + 1));
            }
            return new Mesh(pts, tris);
        }

        /// <summary>A UV sphere centred at the origin.</summary>
        public static Mesh CreateSphere(double radius, int slices, int stacks, natureType nature = natureType.Smooth)
        {
            slices = Math.Max(3, slices); stacks = Math.Max(2, stacks);
            var pts = new List<Point3D>(); var tris = new List<IndexTriangle>();
            for (int s = 0; s <= stacks; s++)
            {
                double phi = Math.PI * s / stacks;
                for (int i = 0; i < slices; i++)
                {
                    double a = 2 * Math.PI * i / slices;
                    pts.Add(new Point3D(radius * Math.Sin(phi) * Math.Cos(a), radius * Math.Sin(phi) * Math.Sin(a), radius * Math.Cos(phi)));
                }
            }
            for (int s = 0; s < stacks; s++)
                for (int i = 0; i < slices; i++)
                {
                    int j = (i + 1) % slices, a = s * slices, b = a + slices;
                    tris.Add(new IndexTriangle(a + i, b + i, b + j));
                    tris.Add(new IndexTriangle(a + i, b + j, a + j));
                }
            return new Mesh(pts, tris, nature);
        }

        /// <summary>A box with a corner at the origin, extending along +X, +Y, +Z.</summary>
        public static Mesh CreateBox(double width, double depth, double height)
        {
            var pts = new List<Point3D>();
            for (int k = 0; k < 8; k++) pts.Add(new Point3D((k & 1) * width, (k >> 1 & 1) * depth, (k >> 2 & 1) * height));
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            var tris = faces.SelectMany(f => new[] { new IndexTriangle(f[0], f[1], f[2]), new IndexTriangle(f[0], f[2], f[3]) });
            return new Mesh(pts, tris);
        }

        public override object Clone() => new Mesh(this);
    }

    /// <summary>A triangle that also carries texture indices.</summary>
    public class RichTriangle : IndexTriangle
    {
        public int T1 { get; set; }
        public int T2 { get; set; }
        public int T3 { get; set; }
        public RichTriangle(int v1, int v2, int v3, int t1, int t2, int t3) : base(v1, v2, v3) { T1 = t1; T2 = t2; T3 = t3; }
        public override object Clone() => new RichTriangle(V1, V2, V3, T1, T2, T3);
    }

    /// <summary>A point with a colour.</summary>
    public class PointRGB : Point3D
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public PointRGB(double x, double y, double z, Color c) : base(x, y, z) { R = c.R; G = c.G; B = c.B; }
        public override object Clone() => new PointRGB(X, Y, Z, Color.FromArgb(R, G, B));
    }

    public class PointCloud : Entity
    {
        public float PointSize { get; set; }
        public PointCloud(IEnumerable<Point3D> points, float pointSize = 1) { Vertices = points.ToArray(); PointSize = pointSize; }
        public PointCloud(PointCloud other) : base(other) => PointSize = other.PointSize;
        public override object Clone() => new PointCloud(this);
    }

    /// <summary>A sphere marking a joint; its box is the sphere's box.</summary>
    public class Joint : Entity
    {
        /// <summary>
        /// The slices argument is ignored and no sphere is built, unlike Eyeshot's Joint, which is
        /// a sphere mesh. The two vertices are the opposite corners of the sphere's box, and that
        /// is all the box members read.
        /// </summary>
        public Joint(Point3D center, double radius, int slices)
            => Vertices = new[] { center + new Vector3D(-radius, -radius, -radius), center + new Vector3D(radius, radius, radius) };
        private Joint(Joint o) : base(o) { }
        public override object Clone() => new Joint(this);
    }

    /// <summary>A round bar between two points; its vertices are the two axis ends.</summary>
    public class Bar : Entity
    {
        public double Radius { get; }
        /// <summary>
        /// The slices argument is ignored and no cylinder is built, unlike Eyeshot's Bar, which is
        /// a mesh. The box covers only the two axis ends, so the radius does not widen it.
        /// </summary>
        public Bar(Point3D start, Point3D end, double radius, int slices) { Vertices = new[] { (Point3D)start.Clone(), (Point3D)end.Clone() }; Radius = radius; }
        private Bar(Bar o) : base(o) => Radius = o.Radius;
        public override object Clone() => new Bar(this);
    }

    /// <summary>An image on a rectangle of the plane, from the plane origin.</summary>
    public class Picture : Entity
    {
        public Bitmap Image { get; }
        public bool DrawEdge { get; set; }
        public bool Lighted { get; set; }
        public Picture(Plane plane, double width, double height, Bitmap image, bool lighted = false)
        {
            Vertices = new[] { plane.PointAt(0, 0), plane.PointAt(width, 0), plane.PointAt(width, height), plane.PointAt(0, height) };
            Image = image; Lighted = lighted;
        }
        private Picture(Picture o) : base(o) { Image = o.Image; DrawEdge = o.DrawEdge; Lighted = o.Lighted; }
        public override object Clone() => new Picture(this);
    }

    /// <summary>
    /// An instance of a named block. Its placement is a transformation; its box is the box of the
    /// block's entities placed by it, known once the reference is in a scene that holds the block.
    /// </summary>
    public class BlockReference : Entity
    {
        public string BlockName { get; set; }
        public Transformation Transformation { get; set; } = new Identity();

        public BlockReference(string blockName) => BlockName = blockName;
        public BlockReference(Transformation t, string blockName) : this(blockName) => Transformation = (Transformation)t.Clone();
        private BlockReference(BlockReference o) : base(o) { BlockName = o.BlockName; Transformation = (Transformation)o.Transformation.Clone(); OwnerBlocks = o.OwnerBlocks; }

        public override void TransformBy(Transformation t) => Transformation = t * Transformation;

        protected override Point3D[] BoxPoints()
        {
            if (OwnerBlocks == null || !OwnerBlocks.TryGetValue(BlockName, out var block)) return new Point3D[0];
            return block.Entities.Select(e => new[] { e.BoxMin, e.BoxMax }).Where(b => b[0] != null)
                .SelectMany(b => Enumerable.Range(0, 8).Select(k => Transformation * new Point3D((k & 1) == 0 ? b[0].X : b[1].X, (k & 2) == 0 ? b[0].Y : b[1].Y, (k & 4) == 0 ? b[0].Z : b[1].Z)))
                .ToArray();
        }

        public override object Clone() => new BlockReference(this);
    }

    /// <summary>Triangulation of a point set.</summary>
    public static class UtilityEx
    {
        /// <summary>Delaunay triangulation of the points (by X, Y; Z kept).</summary>
        public static Mesh Triangulate(IList<Point3D> points, Mesh.natureType nature) => Triangulate(null, null, points, null);

        /// <summary>
        /// Delaunay triangulation of the outer loop's and the inner points, keeping the triangles
        /// whose centre is inside the outer loop (when given) and outside every hole.
        /// </summary>
        public static Mesh Triangulate(IList<Point3D> outerLoop, IList<IList<Point3D>> innerLoops, IList<Point3D> innerPoints, object unused)
        {
            var pts = new List<Point3D>();
            foreach (var p in (outerLoop ?? new Point3D[0]).Concat(innerLoops?.SelectMany(l => l) ?? new Point3D[0]).Concat(innerPoints ?? new Point3D[0]))
                if (!pts.Any(q => Math.Abs(q.X - p.X) < 1e-9 && Math.Abs(q.Y - p.Y) < 1e-9)) pts.Add((Point3D)p.Clone());
            var tris = PolyRegionOps.Delaunay(pts);
            if (outerLoop != null && outerLoop.Count > 2 || innerLoops != null)
                tris = tris.Where(t =>
                {
                    var c = new Point2D((pts[t.V1].X + pts[t.V2].X + pts[t.V3].X) / 3, (pts[t.V1].Y + pts[t.V2].Y + pts[t.V3].Y) / 3);
                    return (outerLoop == null || outerLoop.Count < 3 || Polygon2DContains(outerLoop, c))
                        && (innerLoops == null || !innerLoops.Any(l => Polygon2DContains(l, c)));
                }).ToList();
            // The nature argument of the two-argument overload never reaches here, so the mesh
            // always gets the default Smooth nature, unlike Eyeshot, which builds the nature asked
            // for.
            return tris.Count == 0 ? null : new Mesh(pts, tris);
        }

        private static bool Polygon2DContains(IList<Point3D> ring, Point2D p) => new Polygon2D(ring).IsPointInside(p, 0) != pointStatusType.Outside;
    }
}
