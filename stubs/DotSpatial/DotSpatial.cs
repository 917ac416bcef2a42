// Stand-in for DotSpatial.Data and DotSpatial.Projections: the map-layer extent and the reprojection
// between WGS84 longitude/latitude and Web Mercator that CMapLayer calls, written from those
// callers. The projection math is done by ProjNET; only these two coordinate systems are known.
using System.Collections.Generic;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace DotSpatial.Data
{
    /// <summary>A rectangle in map units.</summary>
    public class Extent
    {
        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public Extent(double minX, double minY, double maxX, double maxY) { MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY; }
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;
    }
}

namespace DotSpatial.Projections
{
    public class ProjectionInfo
    {
        internal CoordinateSystem CoordinateSystem { get; }
        internal ProjectionInfo(CoordinateSystem coordinateSystem) { CoordinateSystem = coordinateSystem; }
    }

    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static readonly ProjectionInfo WGS1984 = new ProjectionInfo(GeographicCoordinateSystem.WGS84);
            }
        }

        public static class Projected
        {
            public static class World
            {
                public static readonly ProjectionInfo WebMercator = new ProjectionInfo(ProjectedCoordinateSystem.WebMercator);
            }
        }
    }

    public static class Reproject
    {
        static readonly Dictionary<(ProjectionInfo, ProjectionInfo), MathTransform> _transforms = new Dictionary<(ProjectionInfo, ProjectionInfo), MathTransform>();

        /// <summary>
        /// Converts numPoints points, starting at point startIndex, in place from source to dest.
        /// xy holds x,y pairs (longitude,latitude in degrees for WGS84, metres for Web Mercator);
        /// z holds one height per point and is kept as it is.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            lock (_transforms)
            {
                if (!_transforms.TryGetValue((source, dest), out var transform))
                    _transforms[(source, dest)] = transform = new CoordinateTransformationFactory()
                        .CreateFromCoordinateSystems(source.CoordinateSystem, dest.CoordinateSystem).MathTransform;
                for (int i = startIndex; i < startIndex + numPoints; i++)
                {
                    double x = xy[2 * i], y = xy[2 * i + 1];
                    transform.Transform(ref x, ref y);
                    xy[2 * i] = x;
                    xy[2 * i + 1] = y;
                }
            }
        }
    }
}
