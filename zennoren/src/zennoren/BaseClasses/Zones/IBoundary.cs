/*
 * Polygonal industrial zone that exposes a read-only H and a read-only flag telling whether
 * overflow is excluded.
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
  public interface IBoundary : IIndustrialPolygonZone
  {
    double H { get; }

		bool IsOverflowExcluded { get;}
	}
}
