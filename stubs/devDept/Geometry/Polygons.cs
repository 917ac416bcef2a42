// Stand-in for the devDept Eyeshot library (devDept.Geometry): segments, polygons and polygon
// regions. Written from the callers in this repository; everything computes for real:
// segment intersection/closest point, point-in-polygon with tolerance, bounding box, and the
// boolean union/intersection of regions made of simple polygons (holes allowed, even-odd).
using System;
using System.Collections.Generic;
using System.Linq;

namespace devDept.Geometry
{
    /// <summary>Where a point lies with respect to a polygon (Outside is 0).</summary>
    public enum pointStatusType { Outside = 0, Internally = 1, OnBoundary = 2 }

    /// <summary>The same classification under the names some callers use.</summary>
    public static class enumContains
    {
        public const pointStatusType Outside = pointStatusType.Outside;
        public const pointStatusType Inside = pointStatusType.Internally;
        public const pointStatusType OnBoundary = pointStatusType.OnBoundary;
    }

    /// <summary>The same classification under the names some callers use.</summary>
    public static class PointPolygonRelativePosition
    {
        public const pointStatusType PointOutside = pointStatusType.Outside;
        public const pointStatusType PointInside = pointStatusType.Internally;
        public const pointStatusType PointOnBoundary = pointStatusType.OnBoundary;
    }

    public enum segmentIntersectionType { Disjoint, Intersecting, Overlapping }

    public class Segment2D
    {
        public Point2D P0 { get; set; }
        public Point2D P1 { get; set; }

        public Segment2D(Point2D p0, Point2D p1) { P0 = new Point2D(p0.X, p0.Y); P1 = new Point2D(p1.X, p1.Y); }
        public Segment2D(double x0, double y0, double x1, double y1) : this(new Point2D(x0, y0), new Point2D(x1, y1)) { }

        public double Length => P0.DistanceTo(P1);
        public Point2D MidPoint => PointAt(0.5);

        /// <summary>The point at parameter t (0 at P0, 1 at P1).</summary>
        public Point2D PointAt(double t) => new Point2D(P0.X + t * (P1.X - P0.X), P0.Y + t * (P1.Y - P0.Y));

        /// <summary>The parameter (0..1) of the point of the segment closest to p.</summary>
        public double ClosestPointTo(Point2D p)
        {
            double dx = P1.X - P0.X, dy = P1.Y - P0.Y, l2 = dx * dx + dy * dy;
            if (l2 == 0) return 0;
            return Math.Max(0, Math.Min(1, ((p.X - P0.X) * dx + (p.Y - P0.Y) * dy) / l2));
        }

        public double DistanceTo(Point2D p) => p.DistanceTo(PointAt(ClosestPointTo(p)));

        /// <summary>
        /// Intersecting: the segments meet in one point (within tol, end points included), given in i0.
        /// Overlapping: collinear and sharing a stretch, from i0 to i1. Disjoint otherwise.
        /// </summary>
        public static segmentIntersectionType Intersection(Segment2D a, Segment2D b, out Point2D i0, out Point2D i1, double tol)
        {
            i0 = i1 = null;
            double rx = a.P1.X - a.P0.X, ry = a.P1.Y - a.P0.Y, sx = b.P1.X - b.P0.X, sy = b.P1.Y - b.P0.Y;
            double qx = b.P0.X - a.P0.X, qy = b.P0.Y - a.P0.Y;
            double den = rx * sy - ry * sx, la = a.Length, lb = b.Length;
            if (Math.Abs(den) > 1e-12 * Math.Max(1, la * lb))
            {
                double t = (qx * sy - qy * sx) / den, u = (qx * ry - qy * rx) / den;
                double ta = la > 0 ? tol / la : 0, tb = lb > 0 ? tol / lb : 0;
                if (t < -ta || t > 1 + ta || u < -tb || u > 1 + tb) return segmentIntersectionType.Disjoint;
                i0 = a.PointAt(Math.Max(0, Math.Min(1, t)));
                return segmentIntersectionType.Intersecting;
            }
            // Parallel: collinear within tol?
            if (a.DistanceToLine(b.P0) > tol || a.DistanceToLine(b.P1) > tol)
                return segmentIntersectionType.Disjoint;
            if (la == 0)
            {
                if (b.DistanceTo(a.P0) > tol) return segmentIntersectionType.Disjoint;
                i0 = new Point2D(a.P0.X, a.P0.Y);
                return segmentIntersectionType.Intersecting;
            }
            double t0 = a.Param(b.P0), t1 = a.Param(b.P1);
            double lo = Math.Max(0, Math.Min(t0, t1)), hi = Math.Min(1, Math.Max(t0, t1));
            if ((hi - lo) * la < -tol) return segmentIntersectionType.Disjoint;
            i0 = a.PointAt(Math.Min(lo, hi));
            if ((hi - lo) * la <= tol) return segmentIntersectionType.Intersecting;
            i1 = a.PointAt(hi);
            return segmentIntersectionType.Overlapping;
        }

        private double Param(Point2D p)
        {
            double dx = P1.X - P0.X, dy = P1.Y - P0.Y;
            return ((p.X - P0.X) * dx + (p.Y - P0.Y) * dy) / (dx * dx + dy * dy);
        }

        private double DistanceToLine(Point2D p)
        {
            double l = Length;
            if (l == 0) return p.DistanceTo(P0);
            return Math.Abs((P1.X - P0.X) * (p.Y - P0.Y) - (P1.Y - P0.Y) * (p.X - P0.X)) / l;
        }
    }

    /// <summary>A closed polygon; the edge from the last point back to the first is implied.</summary>
    public class Polygon2D : ICloneable
    {
        public Point2D[] Points { get; private set; }
        public Point2D Min { get; private set; }
        public Point2D Max { get; private set; }

        public Polygon2D(IEnumerable<Point2D> points)
        {
            Points = points.Select(p => new Point2D(p.X, p.Y)).ToArray();
            UpdateBoundingRect();
        }

        public void UpdateBoundingRect()
        {
            if (Points.Length == 0) { Min = Max = null; return; }
            Min = new Point2D(Points.Min(p => p.X), Points.Min(p => p.Y));
            Max = new Point2D(Points.Max(p => p.X), Points.Max(p => p.Y));
        }

        internal IEnumerable<Segment2D> Edges
        {
            get
            {
                for (int i = 0; i < Points.Length; i++)
                    yield return new Segment2D(Points[i], Points[(i + 1) % Points.Length]);
            }
        }

        /// <summary>True when p is inside or on the border (within 1e-9).</summary>
        public bool IsPointInside(Point2D p) => IsPointInside(p, 1e-9) != pointStatusType.Outside;

        /// <summary>OnBoundary when p is within tol of an edge, otherwise Internally or Outside.</summary>
        public pointStatusType IsPointInside(Point2D p, double tol)
        {
            if (Points.Length == 0) return pointStatusType.Outside;
            if (Edges.Any(e => e.DistanceTo(p) <= tol)) return pointStatusType.OnBoundary;
            return Contains(Points, p) ? pointStatusType.Internally : pointStatusType.Outside;
        }

        /// <summary>Even-odd ray test of p against a ring.</summary>
        internal static bool Contains(IList<Point2D> ring, Point2D p)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                Point2D a = ring[i], b = ring[j];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>True when the segment touches or crosses any edge.</summary>
        public bool Intersect(Segment2D s) => Edges.Any(e => Segment2D.Intersection(e, s, out _, out _, 1e-9) != segmentIntersectionType.Disjoint);

        public void TransformBy(Transformation t)
        {
            foreach (var p in Points) p.TransformBy(t);
            UpdateBoundingRect();
        }

        public object Clone() => new Polygon2D(Points);
    }

    /// <summary>
    /// A planar region made of contours (outer boundaries and holes, even-odd rule). Union and
    /// Intersection return one region per resulting outer boundary, with its holes.
    /// </summary>
    public class PolyRegion2D : ICloneable
    {
        public List<Polygon2D> ContourList { get; } = new List<Polygon2D>();

        public PolyRegion2D(IEnumerable<Polygon2D> contours) => ContourList.AddRange(contours.Select(c => (Polygon2D)c.Clone()));

        /// <summary>Contours given as 3-D point lists, projected onto the plane.</summary>
        public PolyRegion2D(Plane plane, IEnumerable<IEnumerable<Point3D>> contours)
            => ContourList.AddRange(contours.Select(c => new Polygon2D(PolyRegionOps.Open(c.Select(plane.Project).ToList()))));

        public double Area => PolyRegionOps.Area(Rings);

        public bool IsPointInside(Point2D p) => PolyRegionOps.Inside(Rings, p);

        internal List<Point2D[]> Rings => ContourList.Select(c => c.Points).ToList();

        public static PolyRegion2D[] Union(PolyRegion2D a, PolyRegion2D b) => FromRings(PolyRegionOps.Boolean(a.Rings, b.Rings, true));
        public static PolyRegion2D[] Intersection(PolyRegion2D a, PolyRegion2D b) => FromRings(PolyRegionOps.Boolean(a.Rings, b.Rings, false));

        public static PolyRegion2D FromRegion(devDept.Eyeshot.Entities.Region region, Plane plane, double tol)
            => new PolyRegion2D(plane, region.ContourList.Select(c => PolyRegionOps.Open(((devDept.Eyeshot.Entities.LinearPath)c).Vertices.ToList())));

        public devDept.Eyeshot.Entities.Region ToRegion(Plane plane)
            => new devDept.Eyeshot.Entities.Region(ContourList.Select(c => (devDept.Eyeshot.Entities.ICurve)
                devDept.Eyeshot.Entities.LinearPath.Closed(c.Points.Select(plane.PointAt))).ToArray());

        public object Clone() => new PolyRegion2D(ContourList);

        internal static PolyRegion2D[] FromRings(List<Point2D[]> rings)
            => PolyRegionOps.Group(rings).Select(g => new PolyRegion2D(g.Select(r => new Polygon2D(r)))).ToArray();
    }

    /// <summary>
    /// Boolean operations, offsetting and triangulation of simple polygons. The booleans split every
    /// edge at its crossings with the other operand, keep the pieces on the wanted side (tested at
    /// their midpoints; shared edges are kept once when both sides agree) and chain them into rings.
    /// </summary>
    internal static class PolyRegionOps
    {
        /// <summary>Drops a closing point equal to the first one.</summary>
        internal static List<T> Open<T>(List<T> pts) where T : Point2D
        {
            while (pts.Count > 1 && pts[0].X == pts[pts.Count - 1].X && pts[0].Y == pts[pts.Count - 1].Y) pts.RemoveAt(pts.Count - 1);
            return pts;
        }

        internal static bool Inside(List<Point2D[]> rings, Point2D p) => rings.Count(r => Polygon2D.Contains(r, p)) % 2 == 1;

        internal static double Area(List<Point2D[]> rings)
            => Math.Abs(rings.Sum(r => Math.Abs(Utility.SignedArea(r)) * (IsHole(rings, r) ? -1 : 1)));

        private static bool IsHole(List<Point2D[]> rings, Point2D[] r)
            => r.Length > 0 && rings.Count(o => o != r && Polygon2D.Contains(o, Interior(r))) % 2 == 1;

        // A point just inside ring r, next to the middle of its longest edge, so that it is not on
        // any other ring's boundary in the usual cases.
        private static Point2D Interior(Point2D[] r)
        {
            int best = 0; double len = -1;
            for (int i = 0; i < r.Length; i++) { var l = r[i].DistanceTo(r[(i + 1) % r.Length]); if (l > len) { len = l; best = i; } }
            Point2D a = r[best], b = r[(best + 1) % r.Length];
            double s = Math.Sign(Utility.SignedArea(r)), d = len * 1e-6;
            return new Point2D((a.X + b.X) / 2 - s * (b.Y - a.Y) / len * d, (a.Y + b.Y) / 2 + s * (b.X - a.X) / len * d);
        }

        // Orients outer rings counter-clockwise and holes clockwise, so the interior is on the left.
        private static List<Point2D[]> Orient(List<Point2D[]> rings)
        {
            rings = rings.Select(r => Open(r.ToList()).ToArray()).Where(r => r.Length >= 3 && Utility.SignedArea(r) != 0).ToList();
            return rings.Select(r => (Utility.SignedArea(r) > 0) != IsHole(rings, r) ? r : r.Reverse().ToArray()).ToList();
        }

        private class Pool
        {
            public readonly List<Point2D> Pts = new List<Point2D>();
            public double Eps;
            public int Id(Point2D p)
            {
                for (int i = 0; i < Pts.Count; i++)
                    if (Math.Abs(Pts[i].X - p.X) <= Eps && Math.Abs(Pts[i].Y - p.Y) <= Eps) return i;
                Pts.Add(new Point2D(p.X, p.Y));
                return Pts.Count - 1;
            }
        }

        private struct Edge { public int A, B; }

        private static double Extent(IEnumerable<Point2D> pts)
        {
            var l = pts.ToList();
            if (l.Count == 0) return 1;
            return Math.Max(1, Math.Max(l.Max(p => p.X) - l.Min(p => p.X), l.Max(p => p.Y) - l.Min(p => p.Y)));
        }

        private static List<Edge> Edges(Pool pool, List<Point2D[]> rings)
        {
            var res = new List<Edge>();
            foreach (var r in rings)
                for (int i = 0; i < r.Length; i++)
                {
                    int a = pool.Id(r[i]), b = pool.Id(r[(i + 1) % r.Length]);
                    if (a != b) res.Add(new Edge { A = a, B = b });
                }
            return res;
        }

        // Splits every edge of the two sets at the points where it meets an edge of the other set
        // (or of the same set, when self is true), and returns the pieces of each set.
        private static void Split(Pool pool, List<Edge> ea, List<Edge> eb, bool self, out List<Edge> fa, out List<Edge> fb)
        {
            var cutsA = ea.Select(e => new List<int> { e.A, e.B }).ToList();
            var cutsB = self ? cutsA : eb.Select(e => new List<int> { e.A, e.B }).ToList();
            var P = pool.Pts;
            for (int i = 0; i < ea.Count; i++)
                for (int j = self ? i + 1 : 0; j < eb.Count; j++)
                {
                    Edge a = ea[i], b = eb[j];
                    Point2D a0 = P[a.A], a1 = P[a.B], b0 = P[b.A], b1 = P[b.B];
                    if (Math.Max(a0.X, a1.X) < Math.Min(b0.X, b1.X) - pool.Eps || Math.Max(b0.X, b1.X) < Math.Min(a0.X, a1.X) - pool.Eps ||
                        Math.Max(a0.Y, a1.Y) < Math.Min(b0.Y, b1.Y) - pool.Eps || Math.Max(b0.Y, b1.Y) < Math.Min(a0.Y, a1.Y) - pool.Eps)
                        continue;
                    var sa = new Segment2D(a0, a1); var sb = new Segment2D(b0, b1);
                    var kind = Segment2D.Intersection(sa, sb, out var i0, out var i1, pool.Eps);
                    if (kind == segmentIntersectionType.Disjoint) continue;
                    if (kind == segmentIntersectionType.Overlapping)
                    {
                        foreach (var v in new[] { b.A, b.B }) if (sa.DistanceTo(P[v]) <= pool.Eps) cutsA[i].Add(v);
                        foreach (var v in new[] { a.A, a.B }) if (sb.DistanceTo(P[v]) <= pool.Eps) cutsB[j].Add(v);
                        continue;
                    }
                    // Snap to an existing end point when close, so both edges share the node.
                    int id = new[] { a.A, a.B, b.A, b.B }.FirstOrDefault(v => P[v].DistanceTo(i0) <= pool.Eps * 2, -1);
                    if (id < 0) id = pool.Id(i0);
                    cutsA[i].Add(id); cutsB[j].Add(id);
                }
            fa = Pieces(P, ea, cutsA);
            fb = self ? fa : Pieces(P, eb, cutsB);
        }

        private static int FirstOrDefault(this IEnumerable<int> s, Func<int, bool> f, int def) { foreach (var v in s) if (f(v)) return v; return def; }

        private static List<Edge> Pieces(List<Point2D> P, List<Edge> edges, List<List<int>> cuts)
        {
            var res = new List<Edge>();
            for (int i = 0; i < edges.Count; i++)
            {
                var a = P[edges[i].A];
                var ids = cuts[i].Distinct().OrderBy(v => P[v].DistanceTo(a)).ToList();
                for (int k = 0; k + 1 < ids.Count; k++) res.Add(new Edge { A = ids[k], B = ids[k + 1] });
            }
            return res;
        }

        private static Point2D Mid(List<Point2D> P, Edge e) => new Point2D((P[e.A].X + P[e.B].X) / 2, (P[e.A].Y + P[e.B].Y) / 2);

        // 0 outside, 1 inside, 2 on a boundary edge running the same way, 3 on one running the other way.
        private static int Classify(List<Point2D> P, Edge e, List<Point2D[]> rings, List<Edge> other, double eps)
        {
            var m = Mid(P, e);
            foreach (var o in other)
            {
                var s = new Segment2D(P[o.A], P[o.B]);
                if (s.DistanceTo(m) <= eps)
                {
                    double dot = (P[e.B].X - P[e.A].X) * (P[o.B].X - P[o.A].X) + (P[e.B].Y - P[e.A].Y) * (P[o.B].Y - P[o.A].Y);
                    return dot > 0 ? 2 : 3;
                }
            }
            return Inside(rings, m) ? 1 : 0;
        }

        /// <summary>Union (or intersection) of two even-odd regions; the rings of the result.</summary>
        internal static List<Point2D[]> Boolean(List<Point2D[]> a, List<Point2D[]> b, bool union)
        {
            a = Orient(a); b = Orient(b);
            var pool = new Pool { Eps = 1e-9 * Extent(a.Concat(b).SelectMany(r => r)) };
            var ea = Edges(pool, a); var eb = Edges(pool, b);
            Split(pool, ea, eb, false, out var fa, out var fb);
            var keep = new List<Edge>();
            int want = union ? 0 : 1;
            foreach (var e in fa) { int c = Classify(pool.Pts, e, b, fb, pool.Eps * 4); if (c == want || c == 2) keep.Add(e); }
            foreach (var e in fb) { int c = Classify(pool.Pts, e, a, fa, pool.Eps * 4); if (c == want) keep.Add(e); }
            return Chain(pool.Pts, keep);
        }

        // Joins directed pieces into closed rings, turning as far right as possible at shared nodes.
        private static List<Point2D[]> Chain(List<Point2D> P, List<Edge> edges)
        {
            var res = new List<Point2D[]>();
            var used = new bool[edges.Count];
            var outgoing = new Dictionary<int, List<int>>();
            for (int i = 0; i < edges.Count; i++)
            {
                if (!outgoing.TryGetValue(edges[i].A, out var l)) outgoing[edges[i].A] = l = new List<int>();
                l.Add(i);
            }
            for (int s = 0; s < edges.Count; s++)
            {
                if (used[s]) continue;
                var ring = new List<int>();
                int cur = s;
                while (cur >= 0 && !used[cur])
                {
                    used[cur] = true;
                    ring.Add(edges[cur].A);
                    var e = edges[cur];
                    if (e.B == edges[s].A) break;
                    double dx = P[e.B].X - P[e.A].X, dy = P[e.B].Y - P[e.A].Y;
                    cur = -1;
                    double bestTurn = double.MaxValue;
                    if (outgoing.TryGetValue(e.B, out var cand))
                        foreach (var c in cand.Where(c => !used[c]))
                        {
                            double ex = P[edges[c].B].X - P[edges[c].A].X, ey = P[edges[c].B].Y - P[edges[c].A].Y;
                            double turn = Math.Atan2(dx * ey - dy * ex, dx * ex + dy * ey);
                            if (turn < bestTurn) { bestTurn = turn; cur = c; }
                        }
                }
                var pts = Simplify(ring.Select(i => P[i]).ToList());
                if (pts.Count >= 3 && Math.Abs(Utility.SignedArea(pts)) > 0) res.Add(pts.Select(p => new Point2D(p.X, p.Y)).ToArray());
            }
            return res;
        }

        // Removes vertices lying on the straight line between their neighbours.
        private static List<Point2D> Simplify(List<Point2D> r)
        {
            bool changed = true;
            while (changed && r.Count > 3)
            {
                changed = false;
                for (int i = 0; i < r.Count && r.Count > 3; i++)
                {
                    Point2D a = r[(i + r.Count - 1) % r.Count], b = r[i], c = r[(i + 1) % r.Count];
                    double cross = (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
                    double dot = (b.X - a.X) * (c.X - b.X) + (b.Y - a.Y) * (c.Y - b.Y);
                    if (Math.Abs(cross) <= 1e-12 * Math.Max(1, a.DistanceTo(c) * a.DistanceTo(c)) && dot >= 0) { r.RemoveAt(i); changed = true; i--; }
                }
            }
            return r;
        }

        /// <summary>Outer rings (counter-clockwise) each with the holes (clockwise) directly inside it.</summary>
        internal static List<List<Point2D[]>> Group(List<Point2D[]> rings)
        {
            var outers = rings.Where(r => Utility.SignedArea(r) > 0).OrderBy(r => Utility.SignedArea(r)).ToList();
            var groups = outers.Select(o => new List<Point2D[]> { o }).ToList();
            foreach (var h in rings.Where(r => Utility.SignedArea(r) < 0))
            {
                var p = Interior(h);
                int k = outers.FindIndex(o => Polygon2D.Contains(o, p));
                if (k >= 0) groups[k].Add(h);
            }
            return groups;
        }

        /// <summary>
        /// The region grown by d (shrunk for d &lt; 0) with round corners. The raw outline offsets
        /// every edge by |d|, adds arcs around the corners that turn away from the offset side and
        /// goes back through the vertex at the others; the result is where that outline winds at
        /// least once, so only the pieces with winding 1 on their left and 0 on their right are
        /// kept and chained. tol is the largest gap between an arc and its chords.
        /// </summary>
        internal static List<Point2D[]> Offset(List<Point2D[]> rings, double d, double tol)
        {
            rings = Orient(rings);
            if (d == 0) return rings;
            double r = Math.Abs(d);
            tol = Math.Max(Math.Abs(tol), r * 1e-4);
            // Offsets always go to the right; when shrinking, the rings are walked backwards.
            var work = d > 0 ? rings : rings.Select(x => x.Reverse().ToArray()).ToList();
            var raw = new List<Point2D[]>();
            double step = 2 * Math.Acos(Math.Max(-1, 1 - tol / r));
            foreach (var ring in work)
            {
                var outl = new List<Point2D>();
                int n = ring.Length;
                for (int i = 0; i < n; i++)
                {
                    Point2D prev = ring[(i + n - 1) % n], v = ring[i], next = ring[(i + 1) % n];
                    double a0 = Math.Atan2(v.Y - prev.Y, v.X - prev.X) - Math.PI / 2, a1 = Math.Atan2(next.Y - v.Y, next.X - v.X) - Math.PI / 2;
                    double turn = a1 - a0;
                    while (turn > Math.PI) turn -= 2 * Math.PI;
                    while (turn <= -Math.PI) turn += 2 * Math.PI;
                    if (turn > -1e-9)
                    {
                        int k = Math.Max(1, (int)Math.Ceiling(turn / step));
                        for (int j = 0; j <= k; j++) outl.Add(new Point2D(v.X + r * Math.Cos(a0 + turn * j / k), v.Y + r * Math.Sin(a0 + turn * j / k)));
                    }
                    else
                    {
                        outl.Add(new Point2D(v.X + r * Math.Cos(a0), v.Y + r * Math.Sin(a0)));
                        outl.Add(v);
                        outl.Add(new Point2D(v.X + r * Math.Cos(a1), v.Y + r * Math.Sin(a1)));
                    }
                }
                raw.Add(d > 0 ? outl.ToArray() : Enumerable.Reverse(outl).ToArray());
            }
            var pool = new Pool { Eps = 1e-9 * Extent(raw.SelectMany(x => x)) };
            var edges = Edges(pool, raw);
            Split(pool, edges, edges, true, out var pieces, out _);
            var P = pool.Pts;
            var keep = pieces.Where(e =>
            {
                var m = Mid(P, e);
                double dx = P[e.B].X - P[e.A].X, dy = P[e.B].Y - P[e.A].Y, l = Math.Sqrt(dx * dx + dy * dy), k = pool.Eps * 10 / l;
                return Winding(raw, new Point2D(m.X - dy * k, m.Y + dx * k)) >= 1 && Winding(raw, new Point2D(m.X + dy * k, m.Y - dx * k)) <= 0;
            }).ToList();
            return Chain(P, keep);
        }

        // Winding number of closed rings around p (p not on them).
        private static int Winding(List<Point2D[]> rings, Point2D p)
        {
            double sum = 0;
            foreach (var ring in rings)
                for (int i = 0; i < ring.Length; i++)
                {
                    Point2D a = ring[i], b = ring[(i + 1) % ring.Length];
                    double ax = a.X - p.X, ay = a.Y - p.Y, bx = b.X - p.X, by = b.Y - p.Y;
                    sum += Math.Atan2(ax * by - ay * bx, ax * bx + ay * by);
                }
            return (int)Math.Round(sum / (2 * Math.PI));
        }

        /// <summary>Delaunay triangulation (Bowyer-Watson) of points by X, Y; counter-clockwise triangles.</summary>
        internal static List<IndexTriangle> Delaunay(IList<Point3D> pts)
        {
            int n = pts.Count;
            if (n < 3) return new List<IndexTriangle>();
            double size = Extent(pts) * 100, cx = pts.Average(p => p.X), cy = pts.Average(p => p.Y);
            var P = pts.Select(p => new Point2D(p.X, p.Y)).ToList();
            P.Add(new Point2D(cx - size, cy - size)); P.Add(new Point2D(cx + size, cy - size)); P.Add(new Point2D(cx, cy + size));
            var tris = new List<int[]> { new[] { n, n + 1, n + 2 } };
            bool InCircle(int[] t, Point2D p)
            {
                Point2D a = P[t[0]], b = P[t[1]], c = P[t[2]];
                double ax = a.X - p.X, ay = a.Y - p.Y, bx = b.X - p.X, by = b.Y - p.Y, qx = c.X - p.X, qy = c.Y - p.Y;
                double det = (ax * ax + ay * ay) * (bx * qy - qx * by) - (bx * bx + by * by) * (ax * qy - qx * ay) + (qx * qx + qy * qy) * (ax * by - bx * ay);
                return det > 0;
            }
            for (int i = 0; i < n; i++)
            {
                var bad = tris.Where(t => InCircle(t, P[i])).ToList();
                var edges = bad.SelectMany(t => new[] { (t[0], t[1]), (t[1], t[2]), (t[2], t[0]) }).ToList();
                var border = edges.Where(e => !edges.Any(o => o.Item1 == e.Item2 && o.Item2 == e.Item1));
                tris = tris.Except(bad).Concat(border.Select(e => new[] { e.Item1, e.Item2, i })).ToList();
            }
            return tris.Where(t => t.All(v => v < n)).Select(t => new IndexTriangle(t[0], t[1], t[2])).ToList();
        }

        /// <summary>Ear-clipping triangulation of a simple ring; indices refer to the ring's points.</summary>
        internal static List<IndexTriangle> Triangulate(IList<Point2D> ring)
        {
            var res = new List<IndexTriangle>();
            var idx = Enumerable.Range(0, ring.Count).ToList();
            if (Utility.SignedArea(ring) < 0) idx.Reverse();
            int guard = 0;
            while (idx.Count > 3 && guard++ < 10000)
            {
                bool cut = false;
                for (int i = 0; i < idx.Count; i++)
                {
                    int ia = idx[(i + idx.Count - 1) % idx.Count], ib = idx[i], ic = idx[(i + 1) % idx.Count];
                    Point2D a = ring[ia], b = ring[ib], c = ring[ic];
                    if ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X) <= 0) continue;
                    var tri = new[] { a, b, c };
                    if (idx.Any(j => j != ia && j != ib && j != ic && Polygon2D.Contains(tri, ring[j]))) continue;
                    res.Add(new IndexTriangle(ia, ib, ic));
                    idx.RemoveAt(i);
                    cut = true;
                    break;
                }
                if (!cut) break;
            }
            if (idx.Count == 3) res.Add(new IndexTriangle(idx[0], idx[1], idx[2]));
            return res;
        }
    }
}
