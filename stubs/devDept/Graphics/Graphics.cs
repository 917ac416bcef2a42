// Stand-in for the devDept Eyeshot library (devDept.Graphics): materials, the render context and
// small drawing helpers. Written from the callers in this repository. Nothing is drawn: the
// render context accepts the drawing calls and does nothing; materials only hold their values.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace devDept.Graphics
{
    public enum projectionType { Perspective, Orthographic }
    public enum textureFilteringFunctionType { Nearest, Linear }

    public class Material : ICloneable, IDisposable
    {
        public string Name { get; set; }
        public Color Ambient { get; set; }
        public Color Diffuse { get; set; }
        public Color Specular { get; set; }
        public float Shininess { get; set; }
        public float Reflectivity { get; set; }
        public Bitmap TextureImage { get; set; }

        public Material(string name, Color diffuse) { Name = name; Diffuse = diffuse; Ambient = diffuse; }
        public Material(string name, Color ambient, Color specular, float shininess, float reflectivity, Bitmap texture)
        {
            Name = name; Ambient = ambient; Diffuse = ambient; Specular = specular; Shininess = shininess; Reflectivity = reflectivity; TextureImage = texture;
        }

        public object Clone() => MemberwiseClone();
        public void Dispose() { }
    }

    public class TextureBase : IDisposable
    {
        public void Dispose() { }
    }

    public class ShaderParams
    {
        public bool Lighting { get; set; } = true;
        public bool Texture1D { get; set; }
    }

    /// <summary>Accepts drawing calls and draws nothing.</summary>
    public class RenderContextBase
    {
        public void SetLineSize(float size, bool antiAliasing = true, bool smooth = false) { }
        public void SetPointSize(float size, bool antiAliasing = true, bool smooth = false) { }
        public void DrawPoints(IList<Geometry.Point3D> points) { }
        public void SetColorWireframe(Color color, bool blend = false) { }
        public void DrawLineStrip(IList<Geometry.Point3D> points) { }
        public void DrawLineLoop(IList<Geometry.Point3D> points) { }
        public void DrawLines(IList<Geometry.Point3D> points) { }
        public TextureBase CreateTexture1D(Color[] colors, textureFilteringFunctionType minFilter, textureFilteringFunctionType magFilter, bool mipmaps, bool repeat)
            => new TextureBase();
        public void SetTexture(TextureBase texture) { }
        public void CloseTexture(bool restore) { }
    }

    public static class RenderContextUtility
    {
#if !NO_WPF
        public static System.Drawing.Point ConvertPoint(this System.Windows.Point p) => new System.Drawing.Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        public static System.Windows.Media.Color ConvertColor(Color c) => System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
#endif
    }

    /// <summary>Named by a using alias only.</summary>
    public static class ColorConverter { }
}
