using System.Drawing;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace zennoren.Controls
{
    /// <summary>
    /// The viewport of the map browser: shows the map picture (a pixel a unit, centred on the origin)
    /// and hands the clicks to the scale or north tool that is on; at most one tool is on at a time.
    /// </summary>
    public class ZennoRenMapAddingEyeshotViewportLayout : devDept.Eyeshot.Model
    {
        private CMapBrowserInstrument _current_instrument;
        private Point3D _current;
        private Picture _picture;

        public CMapBrowserMapScaleInstrument ScaleInstrument { get; } = new CMapBrowserMapScaleInstrument();
        public CMapBrowserMapOrientationNorthInstrument NorthInstrument { get; } = new CMapBrowserMapOrientationNorthInstrument();

        /// <summary> How far the picture has been turned about Z (radians). </summary>
        public double RotationRad { get; private set; }

        /// <summary> Shows the picture (none for null) turned by the angle; the tools start anew. </summary>
        public void SetPicture(Bitmap bitmap, double rotationRad)
        {
            SelectInstrument(_current_instrument, false);
            Entities.Clear();
            ScaleInstrument.Clear();
            NorthInstrument.Clear();
            _picture = null;
            RotationRad = 0;
            if (bitmap != null)
            {
                _picture = new Picture(Plane.XY, bitmap.Width, bitmap.Height, bitmap) { Selectable = false };
                _picture.Translate(-bitmap.Width / 2.0, -bitmap.Height / 2.0);
                Entities.Add(_picture);
                ImageRotate(rotationRad);
                NorthInstrument.TotalAngleRad = rotationRad;
            }
            ZoomFit();
            Invalidate();
        }

        /// <summary> Turns the picture about the origin, and the scale tool's segment with it. </summary>
        public void ImageRotate(double radian)
        {
            RotationRad += radian;
            _picture?.Rotate(radian, Vector3D.AxisZ);
            ScaleInstrument.OnRotate(radian);
            Invalidate();
        }

        public void SelectInstrument(CMapBrowserInstrument instrument, bool selected)
        {
            if (_current_instrument != null && _current_instrument != instrument)
            {
                var previous = _current_instrument;
                _current_instrument = null;
                previous.IsActive = false;
            }
            if (instrument != null)
            {
                _current_instrument = selected ? instrument : null;
                instrument.IsActive = selected;
            }
            Cursor = _current_instrument != null ? Cursors.Cross : GetDefaultCursor();
        }

        public Window GetWindow()
        {
            return Window.GetWindow(this);
        }

        protected override void DrawOverlay(devDept.Eyeshot.Environment.DrawSceneParams data)
        {
            renderContext.SetLineSize(5.0f, true, false);
            ScaleInstrument.DrawOverlay(this);
            NorthInstrument.DrawOverlay(this);
            base.DrawOverlay(data);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var point2D = devDept.Graphics.RenderContextUtility.ConvertPoint(GetMousePosition(e));
            ScreenToPlane(point2D, Plane.XY, out _current);
            _current_instrument?.OnMouseMove(this, _current);
            PaintBackBuffer();
            SwapBuffers();
            base.OnMouseMove(e);
        }

        /// <summary> A left click goes to the tool that is on; a right click turns it off. </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Left && _current != null)
                _current_instrument?.OnMouseUp(this, _current);
            else if (e.ChangedButton == MouseButton.Right)
                SelectInstrument(_current_instrument, false);
        }
    }
}
