/*
 * Viewport camera state kept as flat properties, such as the 2D flag, target, distance, zoom and
 * projection settings. GetCamera and SetCamera convert between these properties and an Eyeshot
 * Camera.
 */
using devDept.Geometry;
using devDept.Eyeshot;

namespace zennoren.Objects
{
  public interface IGraphicModelViewObject
  {
    bool Is2DView {get;set;}
    Point3D Target {get;set;}
    double Distance {get; set;}
    double X {get; set;}
    double Y {get; set;}
    double Z {get; set;}
    double W {get; set;}
    int ProjectionMode {get; set;}
    double FocalLength {get; set;}
    double ZoomFactor {get; set;}
    bool Anaglyph3D {get; set;}
    Camera GetCamera();
    void SetCamera(Camera camera);
  }
}
