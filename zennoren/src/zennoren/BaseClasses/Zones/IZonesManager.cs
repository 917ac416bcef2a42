/*
 * Zone manager contract whose one added query finds a zone of type T by a 2D point, optionally
 * starting from a root object.
 */
using telrara.Objects;
using zennoren.BaseClasses.Calculation;

using devDept.Geometry;

namespace zennoren.BaseClasses.Zones
{
  /// <summary> интерфейс для менеджера зон</summary>
  public interface IZonesManager : IManager, IRiskObject
  {
    T GetZoneByPoint<T>(Point2D point, IObject root = null) where T : class, IZone;
  }
}
