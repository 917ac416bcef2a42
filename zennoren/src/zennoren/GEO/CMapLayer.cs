using System;
using DotSpatial.Data;
using DotSpatial.Projections;

namespace zennoren.GEO
{
    /// <summary>
    /// Прямоугольная область изображения, в пикселях
    /// </summary>
    public class Rectangle
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Точка привязки области изображения к географическим координатам
    /// </summary>
    public class Mapping
    {
        /// <summary>
        /// Координата в пикселях
        /// </summary>
        public double X;
        /// <summary>
        /// Координата в пикселях
        /// </summary>
        public double Y;
        /// <summary>
        /// Долгота в градусах
        /// </summary>
        public double Longitude;
        /// <summary>
        /// Широта в градусах
        /// </summary>
        public double Latitude;
        public Mapping(double x, double y, double longitude, double latitude)
        {
            X = x;
            Y = y;
            Longitude = longitude;
            Latitude = latitude;
        }
    }
    /// <summary>
    /// Georeferenced image layer: maps image pixels to Web Mercator and to WGS84 longitude and
    /// latitude.
    /// </summary>
    public class CMapLayer
    {
        /// <summary>
        /// Экстент с учётом разрешения и ImageSize
        /// </summary>
        private Extent _extent;

        /// <summary>
        /// Проекция долгота/широта
        /// </summary>
        private ProjectionInfo LonLat_Projection = KnownCoordinateSystems.Geographic.World.WGS1984;
        /// <summary>
        /// Массив с одним нулевым элементом используется при вызове  Reproject.ReprojectPoints
        /// </summary>
        private double[] _z = new double[1];
        /// <summary>
        /// Прямоугольная область изображения, в пикселях
        /// </summary>
        public Rectangle ImageRectangle { get; }
        /// <summary>
        /// Точка привязки области изображения к географическим координатам
        /// </summary>
        public Mapping MappingPoint { get; }
        /// <summary>
        /// Проекция карты, по умолчанию Web Mercator
        /// </summary>
        public ProjectionInfo Projection
        {
            get;
            set;
        }


        /// <summary>
        /// Earth radius in meters
        /// </summary>
        public const double EarthRadiusMeters = 6378137;

        #region "System Public method"

        public const double MinLongitude = -180;

        /// <summary>
        /// Latitude limit of square Web Mercator; the map cannot reach the poles.
        /// </summary>
        public const double MinLatitude = -85.05112878;

        public const double MaxLongitude = 180;

        public const double MaxLatitude = 85.05112878;

        public const double MaxWebMercX = 2.00374972108402e+07;

        public const double MaxWebMercY = 2.00375083430388e+07;

        #region "System Function"

        /// <summary>
        /// 根据最大值,最小值约束 n
        /// </summary>
        public static double Clamp(double n, double minValue, double maxValue)
        {
            return Math.Min(Math.Max(n, minValue), maxValue);
        }
        /// <summary>
        /// 根据纬度和级别获取分辨率
        /// </summary>
        public static double GroundResolution(double latitude, double levelOfDetail)
        {
            latitude = Clamp(latitude, MinLatitude, MaxLatitude);
            // Latitude is converted to radians by dividing by 180, the value of MaxLongitude.
            return Math.Cos(latitude * Math.PI / MaxLongitude) * 2 * Math.PI * EarthRadiusMeters / MapSize(levelOfDetail);
        }
        public static double WebMercResolution(double latitude, double levelOfDetail)
        {
            // Latitude is ignored; metres per pixel is the full Mercator span over the map size.
            // At level 0: 2*20037508/256 ≈ 156543.
            return 2 * MaxWebMercY / MapSize(levelOfDetail);
        }
        public static double MapSize(double levelOfDetail)
        {
            // Map width in pixels of 256-pixel tiles; level 2 gives 1024.
            return 256 * Math.Pow(2, levelOfDetail);
        }
        #endregion

        /// <summary>
        /// 计算各级缩放的全球地图块数目
        /// </summary>
        /// <param name="zoom">要计算的缩放级别</param>
        public ulong GetNumTiles(int zoom)
        {
            // Number of tiles is (2^zoom)^2; zoom 3 gives 64. Shifts only cover zoom 0 to 31.
            ulong nNumTiles = (uint)(1 << zoom);
            nNumTiles *= nNumTiles;

            return nNumTiles;
        }
        #endregion
        public CMapLayer(Rectangle imageRectangle, Mapping mappingPoint, double zoom)
        {
            ImageRectangle = imageRectangle;
            MappingPoint = mappingPoint;
            Projection = KnownCoordinateSystems.Projected.World.WebMercator;
            CalcExtent(zoom);
        }

        private void CalcExtent(double zoom)
        {
            // Transform latitude/longitude to Spherical Mercator coordinates
            double[] xy = new double[2] { MappingPoint.Longitude, MappingPoint.Latitude };
            double[] z = new double[1];

            // Determine position of mapping point relative to the image
            double gmpX = MappingPoint.X / ImageRectangle.Width;
            // Pixel Y grows downward and map Y upward, so the vertical fraction is flipped.
            double gmpY = 1 - MappingPoint.Y / ImageRectangle.Height;

            // Transform latitude/longitude coordinates
            Reproject.ReprojectPoints(xy, z, LonLat_Projection, Projection, 0, 1);

            // Determine image extent
            double rWr = WebMercResolution(MappingPoint.Latitude, zoom);
            // Extent spans the image around the mapping point: with width 1000, gmpX 0.25 and
            // resolution 1, MinX lies 250 m left and MaxX 750 m right of the point.
            double dMinX = rWr * ImageRectangle.Width * gmpX;
            double dMinY = rWr * ImageRectangle.Height * gmpY;
            double dMaxX = rWr * ImageRectangle.Width - dMinX;
            double dMaxY = rWr * ImageRectangle.Height - dMinY;

            _extent = new Extent(
                xy[0] - dMinX,
                xy[1] - dMinY, xy[0] + dMaxX, xy[1] + dMaxY);
        }

        /// <summary>
        /// Трансляция координат пикселя в координаты географические. Координаты будут перезаписаны 
        /// </summary>
        public void GetLonLat(double[] xy)
        {
            PixelToProj(xy);
            // Reprojection overwrites xy in place; only the first point is converted.
            Reproject.ReprojectPoints(xy, _z, Projection, LonLat_Projection, 0, 1);
        }

        /// <summary>
        /// Трансляция координат пикселя в координаты карты. Координаты будут перезаписаны 
        /// </summary>
        public void PixelToProj(double[] xy)
        {
            // Pixel Y is measured down from MaxY, flipped like the mapping point in CalcExtent.
            if (_extent != null)
            {
                // Convert pixel coordinates to Spherical Mercator
                for (int i = 0; i < xy.Length; i += 2)
                {
                    xy[i] = (xy[i] - ImageRectangle.X) * _extent.Width / ImageRectangle.Width + _extent.MinX;
                    xy[i + 1] = _extent.MaxY - (xy[i + 1] - ImageRectangle.Y) * _extent.Height / ImageRectangle.Height;
                }
            }
        }
    }
}
