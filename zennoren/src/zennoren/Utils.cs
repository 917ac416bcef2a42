/*
 * Static helpers shared by the program: object creation through the message bus, table
 * interpolation, legend-to-texture colour strips, HSB colours, a one-dimensional root finder, 2D
 * polygon work on Eyeshot types, screen projection, a folder permission check, a watermark and
 * material-name parsing. Most methods stand alone. A few chain together: the table Interpolate
 * overloads call the two-point form, GetColorTable relies on CalcPixelCountForTexture and GCD,
 * GetValueColor feeds ColorFromAhsb, PointByWindMatching builds on GetPolygonPointsAnglesInterval
 * and ShiftInterval, and the GetOffsetPolygonPoints overloads all end in the Region form. The one
 * field is the lock used by CreateObject; colours come from the ConfigBus "ObjectColors" list.
 */
using telrara.Buses;
using telrara.Data;
using telrara.Executors;
using telrara.Helpers;
using telrara.Objects;
using DotSpatial.Projections;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Media;
using System.Windows.Shapes;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Graphics;
using devDept.Geometry;
using System.Windows.Media.Media3D;
using Polygon = System.Windows.Shapes.Polygon;
using Point = System.Windows.Point;
using Path = System.Windows.Shapes.Path;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Drawing;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
using Region = devDept.Eyeshot.Entities.Region;

using zennoren.BaseClasses;

namespace zennoren {

	public class Utils
	{
		/// <summary>
		/// Serialises every CreateObject call, so only one creation query from this method is on
		/// the message bus at a time.
		/// </summary>
		static readonly object createObjectLocker = new object();

		/// <summary>
		/// Sends a CREATE_OBJECT query carrying the class name and reads the created object back
		/// from the same query's "Object" parameter; a null result is returned as is, with no
		/// parent or name set.
		/// </summary>
		public static IObject CreateObject(string className, IObject parent, string objectName = null)
		{
			lock (createObjectLocker)
			{
				var query = new CQuery((int)CQueryType.CREATE_OBJECT, "ClassName", className);
				MessageBus.sendQuery(query);
				var res = query.getParameter<IObject>("Object");
				if (res != null)
				{
					// Notifications stay off while parent and name are set and are switched back
					// on before returning. A null or empty objectName leaves whatever name the
					// object was created with.
					res.IsChangeNotificationEnabled = false;
					res.setParent(parent);
					if (!string.IsNullOrEmpty(objectName))
						res.setName(objectName);
					res.IsChangeNotificationEnabled = true;
				}
				return res;
			}
		}

		public static double Interpolate(double x, double x1, double x2, double y1, double y2)
		{
			return CalcHelperDLL.Interpolate(x, x1, x2, y1, y2);
		}

		/// <summary>
		/// Piecewise lookup in a table whose X values ascend; Y must be at least as long as X.
		/// Values outside the table clamp to the first or last Y. Example: X={0,10,20},
		/// Y={0,100,50}, x=15 matches j=1 and is interpolated between (10,100) and (20,50).
		/// </summary>
		public static double Interpolate(double[] X, double[] Y, double x)
		{
			double res = 0;
			if (x <= X[0])
				res = Y[0];
			else if (x >= X[X.Length - 1])
				res = Y[Y.Length - 1];
			else
			{
				for (int j = 0; j < X.Length - 1; j++)
				{
					// The half-open test gives a breakpoint to the segment that starts at it; x
					// equal to the last X never gets here because the clamp above takes it.
					if (x >= X[j] && x < X[j + 1])
					{
						res = Interpolate(x, X[j], X[j + 1], Y[j], Y[j + 1]);
						break;
					}
				}
			}
			return res;
		}

		public static double Interpolate((double X, double Y)[] data, double x)
		{
			double res = 0;
			if (x <= data[0].X)
				res = data[0].Y;
			else if (x >= data[data.Length - 1].X)
				res = data[data.Length - 1].Y;
			else
			{
				for (int j = 0; j < data.Length - 1; j++)
				{
					// Unlike the array overload this test is closed, so a shared breakpoint
					// matches the earlier segment first.
					if (x >= data[j].X && x <= data[j + 1].X)
					{
						res = Interpolate(x, data[j].X, data[j + 1].X, data[j].Y, data[j + 1].Y);
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// For each value, finds the first point where a series with falling Y reaches that value
		/// or less, and gets X there from the two-point Interpolate with the roles of X and Y
		/// swapped. Values at or above the first Y, and values the series never falls to, add
		/// nothing, so the result can be shorter than values.
		/// </summary>
		public static IList<(double X, double Y)> GetValuesPointsOnSeries(IList<(double X, double Y)> series, IEnumerable<double> values)
		{
			List<(double X, double Y)> res = new List<(double X, double Y)>();
			foreach (var value in values)
			{
				if (value >= series[0].Y)
					continue;
				for (int i = 1; i < series.Count; i++)
				{
					if (value >= series[i].Y)
					{
						double interpX = Interpolate(value, series[i - 1].Y, series[i].Y, series[i - 1].X, series[i].X);
						res.Add((interpX, value));
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Euclid's algorithm. Example: (12,18) → (18,12) → (12,6) → (6,0), giving 6. GCD(a,0) is
		/// a.
		/// </summary>
		static int GCD(int a, int b)
		{
			while (b != 0)
			{
				var c = b;
				b = a % b;
				a = c;
			}
			return a;
		}

		/// <summary>
		/// Folds the pairwise GCD over the list and throws for fewer than two numbers. Zero entries
		/// leave the running result unchanged.
		/// </summary>
		static int GCD(IList<int> numbers)
		{
			if (numbers.Count < 2)
				throw new ArgumentException();
			var res = numbers[0];
			for (var i = 1; i < numbers.Count; i++)
			{
				res = GCD(res, numbers[i]);
			}
			return res;
		}

		/// <summary>
		/// Turns the ascending upper levels of the ranges into the smallest integer pixel widths
		/// with the same proportions: the levels are scaled to integers, widths are the first level
		/// and then each step between levels, and all widths are divided by their GCD. Example:
		/// levels 10, 20 and 50 have a top level whose Log10 rounds up to 2, so the scale is 10;
		/// that gives 100, 200 and 500, widths 100, 100 and 300, GCD 100, and the result 1, 1, 3.
		/// </summary>
		public static IList<int> CalcPixelCountForTexture(LegendRangesList legendRanges)
		{
			if (legendRanges.Count == 1)
				return new[] { 1 };
			// Log10 needs a positive top level, so a non-positive one gives every range one pixel.
			if (legendRanges.Last().MaxLevel <= 0d)
				return Enumerable.Repeat(1, legendRanges.Count).ToList();
			var tenPowN = (int)Math.Ceiling(Math.Log10(legendRanges.Last().MaxLevel));
			// The scale is 10^(3 − ceil(log10 max)) but never below 1. A top level of 0.5 gives a
			// scale of 1000 and one of 250 gives 1, so the largest level keeps at least three
			// integer digits and large levels are never scaled down.
			tenPowN = -(tenPowN - 3);
			tenPowN = Math.Max(tenPowN, 0);
			tenPowN = (int)Math.Pow(10, tenPowN);
			var levelsInt = legendRanges.Select(lr => (int)Math.Round(lr.MaxLevel * tenPowN)).ToList();
			// Walks backward over a copy and drops the earlier of two equal neighbours, to tell
			// whether all levels are the same. levelsInt keeps one entry per range, so a repeated
			// level gets zero width and Zip in GetColorTable stays aligned.
			var distinctLevels = levelsInt.ToList();
			var idx = distinctLevels.Count - 1;
			while (idx >= 1)
			{
				if (distinctLevels[idx] == distinctLevels[idx - 1])
					distinctLevels.RemoveAt(idx - 1);
				idx--;
			}
			// When every scaled level is equal, one pixel is returned however many ranges there
			// are, so the Zip in GetColorTable then keeps only the first range's colour.
			if (distinctLevels.Count == 1)
				return new[] { 1 };
			List<int> res = new List<int>() { levelsInt[0] };
			res.AddRange(Enumerable.Range(1, levelsInt.Count - 1).Select(i => levelsInt[i] - levelsInt[i - 1]));
			var gcd = GCD(res);
			for (int j = 0; j < res.Count; j++)
				res[j] /= gcd;
			return res;
		}

		/// <summary>
		/// Repeats each range's ARGB value by its pixel width. Example: widths 1, 1, 3 give [c0,
		/// c1, c2, c2, c2]. Zip stops at the shorter of the two sequences.
		/// </summary>
		public static int[] GetColorTable(LegendRangesList legendRanges)
		{
			var pixelsCountResh = CalcPixelCountForTexture(legendRanges);
			return legendRanges.Zip(pixelsCountResh, (range, count) => Enumerable.Repeat(range.Argb, count)).SelectMany(c => c).ToArray();
		}

		/// <summary>
		/// Converts alpha, hue in degrees and saturation and brightness in [0,1] to a Color.
		/// Brightness works like HSL lightness: fMax and fMin are the brightest and darkest
		/// channels, and fMid is the third channel placed between them according to the position
		/// inside the current 60° sextant. Out-of-range inputs throw.
		/// </summary>
		public static Color ColorFromAhsb(int a, float h, float s, float b)
		{
			if (0 > a || 255 < a)
			{
				throw new ArgumentOutOfRangeException("a", a, "InvalidAlpha");
			}
			if (0f > h || 360f < h)
			{
				throw new ArgumentOutOfRangeException("h", h, "InvalidHue");
			}
			if (0f > s || 1f < s)
			{
				throw new ArgumentOutOfRangeException("s", s, "InvalidSaturation");
			}
			if (0f > b || 1f < b)
			{
				throw new ArgumentOutOfRangeException("b", b, "InvalidBrightness");
			}

			// With no saturation all three channels equal b, giving a grey.
			if (0 == s)
			{
				return Color.FromArgb(a, Convert.ToInt32(b * 255), Convert.ToInt32(b * 255), Convert.ToInt32(b * 255));
			}

			float fMax, fMid, fMin;
			if (0.5 < b)
			{
				fMax = b - (b * s) + s;
				fMin = b + (b * s) - s;
			}
			else
			{
				fMax = b + (b * s);
				fMin = b - (b * s);
			}

			// A hue of exactly 360 gives sextant 6, which falls to the default case like 0.
			var iSextant = (int)Math.Floor(h / 60f);
			// Hues from 300° are moved below zero so that sextant 5 is measured back from red. The
			// subtraction then turns h into an offset from the sextant's primary colour. Example:
			// h=90 gives sextant 1 and h=1.5, minus 2 gives −0.5. With s=1 and b=0.5, fMax=1 and
			// fMin=0, so fMid=0.5 and case 1 yields (128,255,0).
			if (300f <= h)
			{
				h -= 360f;
			}
			h /= 60f;
			h -= 2f * (float)Math.Floor(((iSextant + 1f) % 6f) / 2f);
			if (0 == iSextant % 2)
			{
				fMid = (h * (fMax - fMin)) + fMin;
			}
			else
			{
				fMid = fMin - (h * (fMax - fMin));
			}

			var iMax = Convert.ToInt32(fMax * 255);
			var iMid = Convert.ToInt32(fMid * 255);
			var iMin = Convert.ToInt32(fMin * 255);

			switch (iSextant)
			{
				case 1:
					return Color.FromArgb(a, iMid, iMax, iMin);
				case 2:
					return Color.FromArgb(a, iMin, iMax, iMid);
				case 3:
					return Color.FromArgb(a, iMin, iMid, iMax);
				case 4:
					return Color.FromArgb(a, iMid, iMin, iMax);
				case 5:
					return Color.FromArgb(a, iMax, iMin, iMid);
				default:
					return Color.FromArgb(a, iMax, iMid, iMin);
			}
		}

		/// <summary>
		/// Maps value linearly onto hue 240° at minvalue down to 0° at maxvalue, at full saturation
		/// and brightness 0.5. Values outside the bounds are clamped, and equal bounds give black.
		/// Example: the midpoint gives hue 120°.
		/// </summary>
		public static Color GetValueColor(double value, double minvalue, double maxvalue)
		{
			if (minvalue == maxvalue)
				return Color.Black;
			if (value < minvalue)
				value = minvalue;
			else if (value > maxvalue)
				value = maxvalue;
			var valP = (value - minvalue) / (maxvalue - minvalue);
			double hueValue = 240.0f - valP * 240.0f;
			return ColorFromAhsb(255, Convert.ToSingle(hueValue), 1f, 0.5f);
		}

		/// <summary>
		/// Brings an angle into [−π, π] by whole turns. Example: 4 becomes 4 − 2π ≈ −2.283. Both π
		/// and −π are kept as they are.
		/// </summary>
		public static double AngleNormalize(double angleRad)
		{
			while ((angleRad + Math.PI) > 2 * Math.PI)
				angleRad -= 2 * Math.PI;
			while ((angleRad + Math.PI) < 0)
				angleRad += 2 * Math.PI;
			return angleRad;
		}

		public static Point3D UndefinedLocation
		{
			get
			{
				// Only Z keeps the MaxValue component; X and Y are zero.
				Point3D res = Point3D.MaxValue;
				res.X = res.Y = 0;
				return res;
			}
		}

		/// <summary>
		/// Searches for an X where func(X,args) comes within epsilon of needResult and leaves the
		/// answer in X. If the start already fits, it returns true with X unchanged. Otherwise it
		/// first moves a second point by dx until the sign of the error changes; dx doubles on each
		/// step after the tenth, and the search gives up after 20 steps. It then bisects for at
		/// most 50 rounds. On failure X holds the last midpoint tried.
		/// </summary>
		public static bool Dichotomy(
			Func<double, object[], double> func, 
			double needResult,
			double epsilon, 
			ref double X, 
			double dx, 
			params object[] args)
		{
			double x1, x2, y1, y2, y;
			int cnt = 0;
			y = func(X, args) - needResult;
			if (Math.Abs(y) > epsilon)
			{
				x1 = X;
				y1 = y;
				x2 = X + dx;
				y2 = func(x2, args) - needResult;
				// Equal errors at X and X+dx give no slope direction to search in.
				if (y1 == y2)
					return false;
				int dir = (y1 < y2 ? 1 : -1);
				while (Math.Sign(y1) == Math.Sign(y2))
				{
					// The step direction comes from the slope sign: for a rising function with a
					// positive error, x2 moves left. The first bracket end stays at the start X.
					x2 += y2 > 0 ? -dx * dir : dx * dir;
					y2 = func(x2, args) - needResult;
					cnt++;
					if (cnt > 10)
						dx *= 2;
					if (cnt > 20) // Что - то не нашлось...
						return false;
				}
				cnt = 0;
				do
				{
					X = (x1 + x2) / 2;
					y = func(X, args) - needResult;
					// A midpoint whose error exactly equals an end's error replaces that end
					// without changing the stored error, so the bracket keeps its sign change.
					if (y == y1)
						x1 = X;
					else if (y == y2)
						x2 = X;
					else if (Math.Sign(y1) == Math.Sign(y))
					{
						x1 = X;
						y1 = y;
					}
					else
					{
						x2 = X;
						y2 = y;
					}
					cnt++;
					if (cnt > 50) // Вроде слишком долго что-то
						return false;
				}
				while (Math.Abs(y) > epsilon);
			}
			return true;
		}

		/// <summary>
		/// Получить полигон, вычисляющий окружность
		/// </summary>
		/// <param name="center">Центр окружности</param>
		/// <param name="radius">Радиус окружности</param>
		/// <returns>Полигон, вычисляющий окружность</returns>
		public static Polygon2D GetCirclePolygon(Point2D center, double radius)
		{
			// 28 vertices spaced 2π/28 apart, counterclockwise from (center.X + radius, center.Y).
			// Each point is rotated about the origin first and only then moved to the centre.
			List<Point2D> points = new List<Point2D>(28);
			for (int i = 0; i < 28; i++)
			{
				Point2D pt = new Point2D(radius, 0);
				Transformation t = new Transformation();
				t.Rotation(i * 2 * Math.PI / 28, Vector3D.AxisZ);
				pt.TransformBy(t);
				t.Translation(center.X, center.Y, 0);
				pt.TransformBy(t);
				points.Add(pt);
			}
			return new Polygon2D(points);
		}

		/// <summary>
		/// Объединить два полигона
		/// </summary>
		/// <param name="boundaryPolygon">Input полигон</param>
		/// <param name="circlePoligon">Subtract полигон</param>
		/// <returns>Выходные полигоны</returns>
		/// <exception cref="ArgumentException">GetPolygonsUnion Exception</exception>
		public static Polygon2D[] GetPolygonsUnion(Polygon2D boundaryPolygon, Polygon2D circlePoligon)
		{
			// Each polygon becomes a one-contour region. Any union result with other than exactly
			// one region throws, and the contours of that single region are returned.
			var reg1 = new PolyRegion2D(new List<Polygon2D> { boundaryPolygon });
			var reg2 = new PolyRegion2D(new List<Polygon2D> { circlePoligon });
			List<Polygon2D> res = new List<Polygon2D>();
			var unionRes = PolyRegion2D.Union(reg1, reg2);
			if (unionRes.Length != 1)
				throw new ArgumentException("GetPolygonsUnion Exception");
			foreach (var outpEl in unionRes[0].ContourList)
				res.Add(outpEl);
			return res.ToArray();
		}

		/// <summary>
		/// Получить пересечения полигонов
		/// </summary>
		/// <param name="boundaryPolygon">Первый полигон</param>
		/// <param name="circlePoligon">Второй полигон</param>
		/// <returns>Полигон пересечения</returns>
		/// <exception cref="ArgumentException">GetPolygonsIntersection Exception</exception>
		public static Polygon2D[] GetPolygonsIntersection(Polygon2D boundaryPolygon, Polygon2D circlePoligon)
		{
			// Same wrapping as GetPolygonsUnion; an intersection with zero or several regions
			// throws.
			var reg1 = new PolyRegion2D(new List<Polygon2D> { boundaryPolygon });
			var reg2 = new PolyRegion2D(new List<Polygon2D> { circlePoligon });
			List<Polygon2D> res = new List<Polygon2D>();
			var intersectionRes = PolyRegion2D.Intersection(reg1, reg2);
			if (intersectionRes.Length != 1)
				throw new ArgumentException("GetPolygonsIntersection Exception");
			foreach (var outpEl in intersectionRes[0].ContourList)
				res.Add(outpEl);
			return res.ToArray();
		}

		/// <summary>
		/// Получить интервал углов от полигона
		/// </summary>
		/// <param name="polygon">Полигон</param>
		/// <param name="calcPoint">Начало расчетной системы координат</param>
		/// <param name="anglesIntervalBegin">Начало углового интервала</param>
		/// <param name="anglesIntervalEnd">Конец углового интервала</param>
		public static void GetPolygonPointsAnglesInterval(Polygon2D polygon, Point2D calcPoint, out double anglesIntervalBegin, out double anglesIntervalEnd)
		{
			// Gets each vertex's bearing from calcPoint and unwraps it against the previous vertex
			// by ±2π, so neighbouring angles differ by at most π and form a continuous sweep; the
			// min and max give the sector. Example: 3.0 followed by −3.0 becomes 3.0 and 3.28.
			// Only neighbours in list order are compared; the edge from the last vertex back to
			// the first is not.
			List<KeyValuePair<Point2D, double>> angles = new List<KeyValuePair<Point2D, double>>();
			var pt = polygon.Points[0];
			var angle = new Vector2D(calcPoint, pt).Angle;
			angles.Add(new KeyValuePair<Point2D, double>(pt, angle));
			for (int i = 1; i < polygon.Points.Length; i++)
			{
				pt = polygon.Points[i];
				angle = new Vector2D(calcPoint, pt).Angle;
				var last = angles.Last().Value;
				if (angle - last > Math.PI)
					angle -= Math.PI * 2;
				else if (last - angle > Math.PI)
					angle += Math.PI * 2;
				angles.Add(new KeyValuePair<Point2D, double>(pt, angle));
			}
			anglesIntervalBegin = angles.Min((kv) => kv.Value);
			anglesIntervalEnd = angles.Max((kv) => kv.Value);
		}

		/// <summary>
		/// Moves both ends by the same whole number of maxSpace, so begin lands in [0, maxSpace)
		/// and the width is kept. Example: (−1, 1) with 2π becomes (5.28, 7.28).
		/// </summary>
		public static void ShiftInterval(ref double begin, ref double end, double maxSpace)
		{
			var shift = Math.Floor(begin / maxSpace);
			if (shift != 0)
			{
				begin -= shift * maxSpace;
				end -= shift * maxSpace;
			}
		}

		/// <summary>
		/// For every wind direction, measures how much of its incoming sector overlaps the
		/// polygon's angular extent seen from testPoint, widened by π/4 on each side. The overlap
		/// is counted in units of π/4 and capped at 1, so an overlap of π/8 scores 0.5. Directions
		/// with no overlap stay 0.
		/// </summary>
		public static Dictionary<EWindDirection, double> PointByWindMatching(Polygon2D polygon, Point2D testPoint)
		{
			GetPolygonPointsAnglesInterval(polygon, testPoint, out double anglesIntervalBegin, out double anglesIntervalEnd);
			anglesIntervalBegin -= Math.PI / 4d;
			anglesIntervalEnd += Math.PI / 4d;
			Utils.ShiftInterval(ref anglesIntervalBegin, ref anglesIntervalEnd, 2d * Math.PI);
			var wds = Enum.GetValues(typeof(EWindDirection)).Cast<EWindDirection>();
			var res = wds.ToDictionary((wd) => wd, (wd) => 0d);
			foreach (var wd in wds)
			{
				wd.GetComesAnglesInterval(out double angleBegin, out double angleEnd);
				// The direction's sector is tried again one full turn later on each pass until its
				// start passes the interval end, because the shifted interval can reach past 2π.
				for (int addon = 0; ; ++addon)
				{
					// The cap is tested before the stop condition, so a share pushed over 1 on the
					// previous pass is still clamped before the loop exits.
					if (res[wd] > 1d)
					{
						res[wd] = 1d;
						break;
					}
					double begin = addon * 2 * Math.PI + angleBegin;
					double end = addon * 2 * Math.PI + angleEnd;
					if (begin >= anglesIntervalEnd)
						break;
					double intervalStart = Math.Max(anglesIntervalBegin, begin);
					double intervalFinish = Math.Min(anglesIntervalEnd, end);
					if (intervalFinish > intervalStart)
					{
						double dP = (intervalFinish - intervalStart) / (Math.PI / 4d);
						res[wd] += dP;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Needs at least three points. Trailing points that Equals the first (a closing duplicate)
		/// are dropped, and null is returned if fewer than three remain. The caller's array is not
		/// changed, because Take and ToArray build new arrays.
		/// </summary>
		static public Region RegionFromPoints(Point2D[] points)
		{
			if (points.Length < 3)
				return null;
			while (points[0].Equals(points.Last()))
				points = points.Take(points.Length - 1).ToArray();
			return points.Length < 3 ? null : Region.CreatePolygon(points);
		}

		/// <summary>
		/// Returns 0 with nearestPoint left null when pt is inside the polygon or on its boundary
		/// within 0.1. Otherwise it projects pt onto every edge, including the closing edge from
		/// the last vertex to the first, and keeps the closest projection.
		/// </summary>
		static public double GetDistance(Polygon2D polygon, Point2D pt, out Point2D nearestPoint)
		{
			nearestPoint = null;
			if (polygon.IsPointInside(pt, 0.1) != devDept.Geometry.PointPolygonRelativePosition.PointOutside)
				return 0;
			double distance = double.MaxValue;
			for (int i1 = 0; i1 < polygon.Points.Length; i1++)
			{
				int i2 = i1 + 1;
				if (i2 == polygon.Points.Length)
					i2 = 0;
				var segment = new Segment2D(polygon.Points[i1], polygon.Points[i2]);
				var cp = segment.PointAt(segment.ClosestPointTo(pt));
				var curDist = pt.DistanceTo(cp);
				if (curDist < distance)
				{
					distance = curDist;
					nearestPoint = cp;
				}
			}
			return distance;
		}

		/// <summary>
		/// Offsets the region with rounded corners at tolerance 0.1 and samples every resulting
		/// curve by length maxDist. By default maxDist is half the offset but at least 1: an offset
		/// of 10 gives 5, and an offset of 1 gives 1.
		/// </summary>
		static public IEnumerable<Point2D> GetOffsetPolygonPoints(Region region, double offset, double? maxDist = null)
		{
			if (maxDist is null)
				maxDist = Math.Max(1, 0.5 * offset);
			var offsetedPolygon = region.QuickOffset(offset, cornerType.Round, 0.1);
			return offsetedPolygon.SelectMany(c => c.GetPointsByLength(maxDist.Value)).Select(p => p);
		}

		/// <summary>
		/// Goes through RegionFromPoints, so a closing duplicate vertex is removed before the
		/// region is built.
		/// </summary>
		static public IEnumerable<Point2D> GetOffsetPolygonPoints(Polygon2D polygon, double offset, double? maxDist = null)
			=> GetOffsetPolygonPoints(RegionFromPoints(polygon.Points), offset, maxDist);

		/// <summary>
		/// An open polyline is first widened into a strip 0.1 wide by GetLineRegion and is then
		/// offset like a closed shape.
		/// </summary>
		static public IEnumerable<Point2D> GetOffsetPolygonPoints(Point2D[] vertices, bool isLoop, double offset, double? maxDist = null)
		{
			if (isLoop)
				return GetOffsetPolygonPoints(Region.CreatePolygon(vertices), offset, maxDist);
			return GetOffsetPolygonPoints(GetLineRegion(vertices, 0.1), offset, maxDist);
		}

		/// <summary>
		/// Each Point3D is passed on as a Point2D.
		/// </summary>
		static public IEnumerable<Point2D> GetOffsetPolygonPoints(IEnumerable<Point3D> vertices, bool isLoop, double offset, double? maxDist = null)
			=> GetOffsetPolygonPoints(vertices.ToArray<Point2D>(), isLoop, offset, maxDist);

		/// <summary>
		/// Builds a closed strip of the given width around an open polyline. The path is offset by
		/// width/2, and so is its reversed copy; because the direction is reversed, that copy lands
		/// on the other side. The two vertex chains are then joined into one polygon.
		/// </summary>
		public static Region GetLineRegion(Point2D[] vertices, double width)
		{
			while (Point2D.AreEqual(vertices.First(), vertices.Last(), 0.25)) // Удаление кончиков с нулевой отрезком
				vertices = vertices.Take(vertices.Length - 1).ToArray();
			var line = new LinearPath(Plane.XY, vertices).Offset(width / 2, Vector3D.AxisZ, 0.1, true).GetIndividualCurves();
			// The start of every offset segment plus the end of the last one recovers the offset
			// vertex chain in order.
			var pt2 = line.Select(c => c.StartPoint).Concat(new Point3D[] { line.Last().EndPoint});
			var line2 = new LinearPath(Plane.XY, Enumerable.Reverse(vertices).ToArray()).Offset(width / 2, Vector3D.AxisZ, 0.1, true).GetIndividualCurves();
			var pt22 = line2.Select(c => c.StartPoint).Concat(new Point3D[] { line2.Last().EndPoint });
			var pt23 = pt2.Concat(pt22);
			// Trailing points within 0.05 of the first are dropped so the polygon does not end on
			// a duplicate of its first point.
			while (Point2D.AreEqual(pt23.First(), pt23.Last(), 0.05))
				pt23 = pt23.Take(pt23.Count() - 1);
			return Region.CreatePolygon(pt23.ToArray());
		}

		static public List<Point2D> GetLinearPathEvenlyPoints(List<Point3D> vertices, double maxDist)
			=> new LinearPath(vertices).GetPointsByLength(maxDist).ToList<Point2D>();

		/// <summary>
		/// Copies the vertices as 2D points, then splits every segment longer than maxDist into
		/// ceil(dist/maxDist) equal parts. Example: a segment of length 10 with maxDist 3 gets
		/// points at 0.25, 0.5 and 0.75, giving pieces of 2.5. The loop index also passes over the
		/// inserted points, which are already short enough. For a loop the closing edge is split
		/// too, and its points are inserted at the front of the list, which keeps the loop order.
		/// </summary>
		static public List<Point2D> GetPolylinePoints(IList<Point2D> vertices, double maxDist, bool isLoop)
		{
			var res = new List<Point2D>();
			void SplitSegment(int i1, int i2) {
				var p1 = res[i1];
				var p2 = res[i2];
				var dist = p1.DistanceTo(p2);
				if (dist > maxDist) {
					var sgm = new Segment2D(p1, p2);
					var cnt = Math.Ceiling(dist / maxDist);
					for (int i = 1; i < cnt; i++)
						res.Insert(i2++, sgm.PointAt(i / cnt));
				}
			};
			foreach (var vertex in vertices)
				res.Add(new Point2D(vertex.X, vertex.Y));
			for (int i = 0; i < res.Count - 1; i++) {
				SplitSegment(i, i + 1);
			}
			if (isLoop)
				SplitSegment(res.Count - 1, 0);
			return res;
		}
		/// <summary>
		/// Точки, генерирующие дискретное распределение частиц
		/// </summary>
		public class PointsEnumerable : IEnumerable<Point2D>
		{
			/// <summary>
			/// _testFunc keeps only coordinates that are multiples of the grid step set in the
			/// constructor.
			/// </summary>
			private readonly Func<int, bool> _testFunc;
			private readonly Polygon2D _polygon = null;
			private readonly Func<Point2D, bool> _predicate = null;

			/// <summary>
			/// Конструктор
			/// </summary>
			/// <param name="polygon">Полигон</param>
			public PointsEnumerable(Polygon2D polygon, Func<Point2D, bool> predicate = null)
			{
				_polygon = polygon;
				var area = Utility.PolygonArea(_polygon.Points);
				// The grid step is floor(sqrt(area/100)) and at least 1, giving roughly a hundred
				// nodes over a compact shape. Example: area 10000 gives step 10, and any area
				// under 400 gives step 1. The zero-remainder test also works for negative
				// coordinates.
				int par = Math.Max(1, (int)Math.Floor(Math.Sqrt(area / 100d)));
				_testFunc = new Func<int, bool>((int coord) => { return coord % par == 0; });
				_predicate = predicate;
			}

			/// <summary>
			/// Walks the integer lattice inside the bounding box, with min rounded up and max
			/// rounded down, keeping nodes on the step grid that are inside or on the polygon
			/// within 0.1 and that pass the optional predicate. Count is reset and updated during
			/// each enumeration.
			/// </summary>
			public IEnumerator<Point2D> GetEnumerator()
			{
				Count = 0;
				if (_polygon != null)
				{
					var minX = (int)Math.Ceiling(_polygon.Min.X);
					var maxX = (int)Math.Floor(_polygon.Max.X);
					var minY = (int)Math.Ceiling(_polygon.Min.Y);
					var maxY = (int)Math.Floor(_polygon.Max.Y);
					for (var x = minX; x <= maxX; ++x)
						if (_testFunc(x))
						{
							for (var y = minY; y <= maxY; ++y)
								if (_testFunc(y))
								{
									var point = new Point2D(x, y);
									if (_polygon.IsPointInside(point, 0.1) != devDept.Geometry.PointPolygonRelativePosition.PointOutside)
									{
										if (_predicate is null || _predicate(point))
										{
											Count++;
											yield return point;
										}
									}
								}
						}
				}
				// With no node kept, the bounding-box centre is yielded once, even if it lies
				// outside the polygon or fails the predicate.
				if (Count == 0)
				{
					Count = 1;
					yield return new Segment2D(_polygon.Min, _polygon.Max).MidPoint;
				}
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
			/// <summary>
			/// Count is meaningful only once an enumeration has run to completion.
			/// </summary>
			public int Count { get; private set; }
		}
		/// <summary>
		/// Получить значение интегральной функции Лапласа
		/// </summary>
		/// <param name="Pr">Значение аргумента</param>
		/// <returns>Функциия Лапласа</returns>
		static public double Qd(double Pr)
		{
			return CalcHelperDLL.Qd(Pr);
		}
		/// <summary>
		/// Получить значение функции человеко-нагрузки
		/// </summary>
		/// <param name="Ynj">Интегральная нагрузка</param>
		/// <returns>Функция человеко-нагрузки</returns>
		[Obsolete]
		static public double CalcEnj(double Ynj)
		{
			// Midpoint-rule integral of exp(−x²/2) from −10 to −Ynj in steps of 0.001, scaled by
			// 1/√(2π) and subtracted from 1, which gives about the standard normal CDF at Ynj.
			// Example: Ynj=0 gives about 0.5. For Ynj ≥ 10 the sum stays 0, is raised to the floor
			// of 1e−12, and the result is about 1. NaN input returns 0.
			double res = 0;
			if (!double.IsNaN(Ynj))
			{
				double x2 = -10;
				var x3 = -Ynj;
				if (x3 > x2)
				{
					double h = 0.001, x;
					for (double step = x2 + h; step <= x3 + h / 2; step += h)
					{
						x = step - h / 2;
						res += Math.Exp(-x * x / 2) * h;
					}
				}
				if (res < 0.000000000001)
					res = 0.000000000001;
				res = 1 - 1 / Math.Sqrt(2 * Math.PI) * res;
			}
			return res;
		}

		public static List<Point3D> WorldToScreen(devDept.Eyeshot.Model viewportLayout, List<Point3D> points)
		{
			var res = new List<Point3D>();
			foreach (var pt in points)
			{
				// Projects each point through the model and zeroes Z, so the list holds flat
				// screen coordinates.
				var sp = viewportLayout.WorldToScreen(pt);
				sp.Z = 0;
				res.Add(sp);
			}
			return res;
		}

		public static Point3D WorldToScreen(devDept.Eyeshot.Model viewportLayout, Point3D point)
		{
			return viewportLayout.WorldToScreen(point);
		}

		/// <summary>
		/// Changes the given point in place and rounds only X and Y. Math.Round rounds halves to
		/// even: with step 0.5, 1.26 becomes 1.5, but 1.25 becomes 1.0.
		/// </summary>
		public static void SnapToGrid(Point3D p, double step)
		{
			p.X = Math.Round(p.X / step) * step;
			p.Y = Math.Round(p.Y / step) * step;
		}

		/// <summary>
		/// The ref parameter only avoids a copy; the point is not changed.
		/// </summary>
		public static Point3D PointToEyeshot(ref System.Windows.Media.Media3D.Point3D point)
		{
			return new Point3D(point.X, point.Y, point.Z);
		}

		public static System.Windows.Media.Media3D.Point3D EyeshotToPoint(Point3D point)
		{
			return new System.Windows.Media.Media3D.Point3D(point.X, point.Y, point.Z);
		}

		public static Point3D GetEntityLocation(Entity entity)
		{
			// Centre of the entity's bounding box, or the origin when BoxMin is null.
			return entity.BoxMin == null ? new Point3D() : (entity.BoxMin + entity.BoxMax) / 2;
		}

		/// <summary>
		/// Returns true when a rule on the folder matches one of the current user's claim values,
		/// has bit 2 of its rights set and is not a Deny rule. Rules for the identity equal to the
		/// fixed SID string are skipped. A missing folder, no such rule, or any exception gives
		/// false.
		/// </summary>
		public static bool HasFolderWritePermission(string destDir)
		{
			try
			{
				DirectoryInfo dir = new DirectoryInfo(destDir);
				if (!dir.Exists)
					return false;
				DirectorySecurity acl = dir.GetAccessControl(AccessControlSections.Access);
				AuthorizationRuleCollection rules = acl.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
				System.Security.Principal.WindowsIdentity currentUser = System.Security.Principal.WindowsIdentity.GetCurrent();
				foreach (System.Security.Claims.Claim claim in currentUser.UserClaims)
				{
					foreach (FileSystemAccessRule rule in rules)
					{
						if (claim.Value == rule.IdentityReference.Value)
						{
							if (rule.IdentityReference.Value == "S-1-5-32-544")
							{
								continue;
							}
							if (((int)rule.FileSystemRights & 2) > 0 && rule.AccessControlType != AccessControlType.Deny)
								return true;
						}
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Draws the fixed caption in silver on a separate bitmap sized to the measured text and
		/// makes that bitmap's background transparent. It then stretches the result across the full
		/// width of bmp, starting where the unscaled text height would be vertically centred, with
		/// its height scaled by the width ratio.
		/// </summary>
		public static void OverDrawDemoText(System.Drawing.Bitmap bmp)
		{
			var font = new System.Drawing.Font("Tahoma", 100);
			var textSize = System.Windows.Forms.TextRenderer.MeasureText("ПРОБНАЯ ВЕРСИЯ", font);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				System.Drawing.Bitmap secondBitmap = new System.Drawing.Bitmap(textSize.Width, textSize.Height);
				using (Graphics g2 = Graphics.FromImage(secondBitmap))
				{
					g2.DrawString("ПРОБНАЯ ВЕРСИЯ", font, System.Drawing.Brushes.Silver, new System.Drawing.PointF(0, 0));
				}
				secondBitmap.MakeTransparent();
				g.DrawImage(secondBitmap, new System.Drawing.Rectangle(0, (bmp.Height - textSize.Height) / 2, bmp.Width, textSize.Height * bmp.Width / textSize.Width));
			}
		}

		/// <summary>
		/// Looks up a colour by the object's runtime type name (no namespace) in the "ObjectColors"
		/// configuration list. Returns black when the list or the entry is missing.
		/// </summary>
		public static int GetObjectColorARGB(object obj)
		{
			var ot = obj.GetType();
			CObjectColorList objColors = ConfigBus.getParameter<CObjectColorList>("ObjectColors");
			ColorInfo color = null;
			if (objColors != null)
				color = objColors.Find(x => x.ColorName == ot.Name);
			if (color != null)
				return color.Argb;
			return System.Drawing.Color.Black.ToArgb();
		}

		/// <summary>
		/// Scales the points in XY about the vertex average, with Z left at scale 1, until the
		/// polygon area is within 0.01 of square. Halving finds a lower factor l1 and doubling
		/// finds an upper factor l2, and bisection between them then refines the factor. A bound
		/// whose phase does not run stays 1. Example: area 100 with target 25 stops halving at 0.5,
		/// where the area is exactly 25, so the points scaled by that factor are returned.
		/// </summary>
		public static List<Point3D> ScalePointsToSquare(List<Point3D> points, double square)
		{
			// Получить точку в центре тяжести
			Point3D center = new Point3D();
			foreach (var p in points)
			{
				center.X += p.X;
				center.Y += p.Y;
				center.Z += p.Z;
			}
			center.X /= points.Count;
			center.Y /= points.Count;
			center.Z /= points.Count;
			// Получить исходную площадь
			var initSquare = Utility.PolygonArea(points);
			var resPoints = points;
			int maxAttemptions = 0;
			double l1 = 0, l2 = 0;
			// Узнаем, требуется ли увеличение или уменьшение
			maxAttemptions = 100;
			double mul = 1;
			while (initSquare > square && maxAttemptions-- > 0)
			{
				if (initSquare > square)
					mul /= 2;
				// Трансформируем
				var scalingTransf = new Scaling(center, mul, mul, 1);
				resPoints = new List<Point3D>();
				foreach (var p in points)
				{
					resPoints.Add(scalingTransf * p);
				}
				initSquare = Utility.PolygonArea(resPoints);
			}

			l1 = mul;
			maxAttemptions = 100;
			mul = 1;
			while (initSquare < square && maxAttemptions-- > 0)
			{
				if (initSquare < square)
					mul *= 2;
				// Трансформируем
				var scalingTransf = new Scaling(center, mul, mul, 1);
				resPoints = new List<Point3D>();
				foreach (var p in points)
				{
					resPoints.Add(scalingTransf * p);
				}
				initSquare = Utility.PolygonArea(resPoints);
			}
			l2 = mul;
			mul = (l1 + l2) / 2;
			// Уточняем, чтобы площадь была square
			maxAttemptions = 100;
			while (Math.Abs(initSquare - square) > 0.01 && maxAttemptions-- > 0)
			{
				var scalingTransf = new Scaling(center, mul, mul, 1);
				resPoints = new List<Point3D>();
				foreach (var p in points)
				{
					resPoints.Add(scalingTransf * p);
				}
				initSquare = Utility.PolygonArea(resPoints);
				if (initSquare > square)
				{
					l2 = mul;
				}
				else
				{
					l1 = mul;
				}
				mul = (l1 + l2) / 2;
			}
			// The counter ends at −1 only when the last loop used up all its attempts; the
			// unscaled input is then returned.
			if (maxAttemptions < 0)
				resPoints = points;
			return resPoints;
		}

		/// <summary>
		/// Union bounding box of all entities, with both outputs null for an empty list. It starts
		/// from clones of the first entity's corners, so no entity's box is modified.
		/// </summary>
		public static void GetBoxEntities(List<Entity> entities, out Point3D boxMin, out Point3D boxMax)
		{
			boxMin = null;
			boxMax = null;
			if (entities.Any())
			{
				boxMin = entities[0].BoxMin.Clone() as Point3D;
				boxMax = entities[0].BoxMax.Clone() as Point3D;
				foreach (Entity enity in entities)
				{
					boxMin.X = Math.Min(boxMin.X, enity.BoxMin.X);
					boxMin.Y = Math.Min(boxMin.Y, enity.BoxMin.Y);
					boxMin.Z = Math.Min(boxMin.Z, enity.BoxMin.Z);
					boxMax.X = Math.Max(boxMax.X, enity.BoxMax.X);
					boxMax.Y = Math.Max(boxMax.Y, enity.BoxMax.Y);
					boxMax.Z = Math.Max(boxMax.Z, enity.BoxMax.Z);
				}
			}
		}

		/// <summary> The results of GetCylinderRH: 0 a horizontal cylinder, 1 a vertical one. </summary>
		public enum GetCylinderRHError { Successfully = 0, Vertical = 1 }
		/// <summary>
		/// Parses a MaterialName of the form "Cylinder" followed by at least five '_'-separated
		/// parts. The first part "H" or "V" gives 0 or 1, and then every "H" or "R" token takes the
		/// next part as a hex-encoded double. Example: parts [H, R, a, H, b] return 0, with R
		/// decoded from a and H from b. Otherwise the result is −1 and both values are NaN.
		/// </summary>
		public static int GetCylinderRH(Entity entity, out double R, out double H)
		{
			var res = -1;
			const string start = "Cylinder";
			R = H = double.NaN;
			if (!string.IsNullOrEmpty(entity.MaterialName) && entity.MaterialName.Length > start.Length && entity.MaterialName.Substring(0, start.Length) == start)
			{
				var s = entity.MaterialName.Substring(start.Length).Split('_');
				if (s.Length >= 5)
				{
					if (s[0] == "H")
						res = 0;
					else if (s[0] == "V")
						res = 1;

					if (res != -1)
						for (int i = 1; i < s.Length; i++)
						{
							switch (s[i])
							{
								case "H":
									H = ConvertHEXDouble(s[i + 1]);
									break;
								case "R":
									R = ConvertHEXDouble(s[i + 1]);
									break;
							}
						}
				}
			}
			return res;
		}
		/// <summary>
		/// Reads the .mtl file next to the given path and returns 0 if it contains "CylinderH", or
		/// else 1 if it contains "CylinderV". H is tested first, and a missing file or neither
		/// marker gives −1.
		/// </summary>
		public static int GetCylinderType(string file_name_obj)
		{
			int res = -1;
			string file_name_mtl = System.IO.Path.ChangeExtension(file_name_obj, "mtl");
			if (System.IO.File.Exists(file_name_mtl))
			{
				var str = System.IO.File.ReadAllText(file_name_mtl);
				if (str.Contains("CylinderH"))
					res = 0;
				else if (str.Contains("CylinderV"))
					res = 1;
			}
			return res;
		}

		private static double ConvertHEXDouble(string hex)
		{
			// Each pair of hex digits, in order, becomes one byte, and BitConverter reads the
			// first eight bytes in machine byte order. At least 16 hex digits are needed.
			byte[] data = Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
			return BitConverter.ToDouble(data, 0);
		}
	}
}
