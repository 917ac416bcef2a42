/*
 * Joins zone behaviour with polyline geometry, adding a read-only Length and a point-inside test
 * that takes a Point2D, so it works in plan.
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
  /// <summary> зона полилинейной формы </summary>
  public interface IPolylineZone : IZone, IPolylineObject
  {
    double Length {get;}
		bool IsPointInside(Point2D point);
	}
}
