/*
 * Joins zone behaviour with polygon geometry and adds a test for whether a point lies inside.
 */
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using zennoren.Info;

namespace zennoren.BaseClasses.Zones
{
  /// <summary> зона полигональной формы </summary>
  public interface IPolygonZone : IZone, IPolygonObject
  {
		/// <summary>
		/// Takes a Point2D, so the test works in plan and has no elevation.
		/// </summary>
		bool IsPointInside(Point2D point);
	}
}
