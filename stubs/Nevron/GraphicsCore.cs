// Stand-in for Nevron.GraphicsCore (Nevron chart/diagram graphics types). Written from the
// callers in this repository: lengths, points, sizes, ranges, colours and styles that only hold
// the values the code sets. Nothing is measured or drawn; NImageExporter writes blank images of
// the requested size so that the report pipeline gets a valid PNG.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Nevron.GraphicsCore
{
    /// <summary>
    /// Holds plain value types for lengths, points, ranges, colours and styles, which keep only
    /// what callers set, plus an image exporter whose output is described by the types themselves.
    /// Unlike Nevron, which renders the chart or diagram into the image, NImageExporter here never
    /// reads the document beyond the drawing document's Width and Height (cast to int, so 120.9
    /// becomes 120). Each side is clamped to at least 1 pixel, so the parameterless exporter, whose
    /// size stays 0x0, gives a 1x1 white bitmap.
    /// </summary>
    public enum NGraphicsUnit { Point, Pixel }
    public enum NRelativeUnit { ParentPercentage }
    public enum LinePattern { Solid, Dash }
    public enum VertAlign { Top, Center, Bottom }
    public enum HorzAlign { Left, Center, Right }
    public enum ShadowType { None, Solid, GaussianBlur }

    public class NLength
    {
        public float Value { get; }
        public NGraphicsUnit? Unit { get; }
        public NRelativeUnit? RelativeUnit { get; }
        public NLength(float value) { Value = value; Unit = NGraphicsUnit.Point; }
        public NLength(float value, NGraphicsUnit unit) { Value = value; Unit = unit; }
        public NLength(float value, NRelativeUnit unit) { Value = value; RelativeUnit = unit; }
    }

    public class NPointL
    {
        public NLength X { get; }
        public NLength Y { get; }
        public NPointL(NLength x, NLength y) { X = x; Y = y; }
        public NPointL(long x, long y) : this(new NLength(x), new NLength(y)) { }
    }

    public class NSizeL
    {
        public NLength Width { get; }
        public NLength Height { get; }
        public NSizeL(NLength width, NLength height) { Width = width; Height = height; }
    }

    public class NMarginsL
    {
        public NLength Left, Top, Right, Bottom;
        public NMarginsL(NLength left, NLength top, NLength right, NLength bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct NSize
    {
        public int Width, Height;
        public NSize(int width, int height) { Width = width; Height = height; }
    }

    public struct NPointF
    {
        public float X, Y;
        public NPointF(float x, float y) { X = x; Y = y; }
        public PointF ToPointF() => new PointF(X, Y);
    }

    public struct NVector2DD
    {
        public double X, Y;
        public NVector2DD(double x, double y) { X = x; Y = y; }
    }

    public struct NRectangleF
    {
        public float X, Y, Width, Height;
        public NRectangleF(RectangleF r) { X = r.X; Y = r.Y; Width = r.Width; Height = r.Height; }
        public NPointF LeftBottom => new NPointF(X, Y + Height);
        public float Right => X + Width;
    }

    /// <summary>A closed range of values, e.g. the visible part of an axis.</summary>
    public class NRange1DD
    {
        public double Begin { get; set; }
        public double End { get; set; }
        public NRange1DD(double begin, double end) { Begin = begin; End = end; }
    }

    public class NColor
    {
        public Color Color { get; protected set; }
    }

    public class NArgbColor : NColor
    {
        public NArgbColor(byte r, byte g, byte b) { Color = Color.FromArgb(r, g, b); }
    }

    public class NColorFillStyle
    {
        public Color Color { get; }
        public NColorFillStyle(Color color) { Color = color; }
        public NColorFillStyle(NColor color) { Color = color.Color; }
    }

    public class NStrokeStyle
    {
        public Color Color { get; set; } = Color.Black;
        public NLength Width { get; set; } = new NLength(1);
        public LinePattern Pattern { get; set; }
        public NStrokeStyle() { }
        public NStrokeStyle(int width, Color color, LinePattern pattern) { Width = new NLength(width); Color = color; Pattern = pattern; }
    }

    public class NVisibleStyle
    {
        public bool Visible { get; set; } = true;
    }

    public class NBackplaneStyle : NVisibleStyle
    {
        public NVisibleStyle StandardFrameStyle { get; } = new NVisibleStyle();
    }

    public class NStringFormatStyle
    {
        public VertAlign VertAlign { get; set; }
        public HorzAlign HorzAlign { get; set; }
    }

    public class NTextStyle
    {
        public NColorFillStyle FillStyle { get; set; }
        public NBackplaneStyle BackplaneStyle { get; } = new NBackplaneStyle();
        public NStringFormatStyle StringFormatStyle { get; } = new NStringFormatStyle();
    }

    public class NBackgroundStyle
    {
        public NVisibleStyle FrameStyle { get; } = new NVisibleStyle();
    }

    public class NResolution
    {
        public float DpiX { get; }
        public float DpiY { get; }
        public NResolution(float dpiX, float dpiY) { DpiX = dpiX; DpiY = dpiY; }
        public static NResolution ScreenResolution => new NResolution(96, 96);
    }

    public class NImageFormat
    {
        internal ImageFormat Format { get; }
        protected NImageFormat(ImageFormat format) { Format = format; }
    }

    public class NPngImageFormat : NImageFormat { public NPngImageFormat() : base(ImageFormat.Png) { } }

    public class NBitmapImageFormat : NImageFormat { public NBitmapImageFormat() : base(ImageFormat.Bmp) { } }

    /// <summary>
    /// Exports a chart or diagram document as an image. The stand-in draws nothing: the image is
    /// blank (white) in the requested size, or 1x1 when the document gives no size.
    /// </summary>
    public class NImageExporter
    {
        readonly NSize _size;
        public NImageExporter() { }
        public NImageExporter(Nevron.Chart.NDocument document, NSize size) { _size = size; }
        public NImageExporter(Nevron.Diagram.NDrawingDocument document) { _size = new NSize((int)document.Width, (int)document.Height); }

        public Bitmap RenderToBitmap() => RenderToBitmap(_size);

        public void SaveToFile(string fileName, NSize size, NResolution resolution, NImageFormat format)
        {
            using (var bitmap = RenderToBitmap(size, resolution))
                bitmap.Save(fileName, format.Format);
        }

        public void SaveToStream(Stream stream, NSize size, NResolution resolution, NImageFormat format)
        {
            using (var bitmap = RenderToBitmap(size, resolution))
                bitmap.Save(stream, format.Format);
            stream.Position = 0;
        }

        static Bitmap RenderToBitmap(NSize size, NResolution resolution = null)
        {
            var bitmap = new Bitmap(System.Math.Max(1, size.Width), System.Math.Max(1, size.Height));
            if (resolution != null)
                bitmap.SetResolution(resolution.DpiX, resolution.DpiY);
            using (var g = Graphics.FromImage(bitmap))
                g.Clear(Color.White);
            return bitmap;
        }
    }
}
