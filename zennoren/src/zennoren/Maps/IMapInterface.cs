/*
 * Holds a map's latitude, longitude, translation vector and rotation, and reports whether a map
 * exists.
 */
using devDept.Geometry;

namespace zennoren.Maps
{
  public interface IMapInterface
  {
    double Latitude { get; set; }
    double Longitude { get; set; }
    Vector3D Translate { get; set; }
    double Rotation { get; set; }

    bool IsMapExist();
  }
}
