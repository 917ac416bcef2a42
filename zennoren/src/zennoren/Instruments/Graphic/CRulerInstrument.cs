/*
 * Measures distances in the XY plane of the graphics viewport. Left clicks in OnMouseUp fill a
 * two-slot point buffer counted by _count. Every mouse move repaints the viewport. DrawOverlay
 * then draws either a prompt at the cursor, when there is no start point yet, or a thick segment
 * from the last click to the cursor, labelled with its length. After the second click the end
 * point becomes the new start, so measurements chain from point to point until another button
 * cancels.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Objects;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using devDept.Geometry;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using telrara.Model;

namespace zennoren.Instruments.Graphic
{
    public class CRulerInstrument : CGraphicPushButtonInstrument
    {
        private Point3D[] _points =new Point3D[2];
        /// <summary>
        /// Number of fixed points in _points: 0 before the first click and 1 after any click.
        /// </summary>
        private int _count;

        public override void initialize()
        {
            base.initialize();

            addComponentName("btnRuler");
            setToolTip("Ruler");
        }
        protected override void Activate()
        {
            // Reset before base activation, so every activation starts with the prompt rather than
            // a leftover start point.
            _count = 0;
            base.Activate();

        }
        public override void setEnabled(bool isEnabled)
        {
            // The argument is ignored, so the ruler stays enabled whatever the caller passes.
            base.setEnabled(true);
        }


        public override void OnMouseUp(
            System.Windows.Input.MouseEventArgs mouseArgs,
            System.Windows.Input.MouseButton ChangedButton,
            devDept.Geometry.Point3D mouseLocation)
        {
            // Any button other than the left one cancels the measurement.
            if (ChangedButton != MouseButton.Left)
            {
                Cancel();
                return;
            }

            if (_count >= 2)
            {
                _count = 0;
            }
            _points[_count] = mouseLocation;
            // Z is dropped so the length measured is planar.
            _points[_count].Z = 0;
            _count++;
            if (_count == 2)
            {
                // Example: clicks at (0,0) and then (3,4) leave _points as [(3,4),(3,4)] with
                // _count 1, so the next segment starts at (3,4).
                _points[0] = _points[1];
                _count = 1;
            }
        }

        public override void OnMouseMove(
            System.Windows.Input.MouseEventArgs mouseArgs,
            devDept.Geometry.Point3D mouseLocation)
        {
            // A repaint is forced on every move so DrawOverlay can redraw the segment at the new
            // cursor position.
            _viewportLayout.Invalidate();
        }
        
        public override void DrawOverlay(Point3D mouseLocation)
        {
            if (_count == 0)
            {
                Point3D localMouseLocation = Utils.WorldToScreen(_viewportLayout, mouseLocation);
                string message = "Укажите точку";
                _viewportLayout.DrawTextOutlined(
                    (int)localMouseLocation.X,
                    (int)localMouseLocation.Y,
                    message,
                    new Font("Tahoma", 12),
                    Color.Red,
                    Color.White,
                    2,
                    ContentAlignment.BottomLeft);
            }
            if (_count == 0) return;
            if (_count == 1)
            {
                // While one point is fixed, the second slot follows the flattened cursor position,
                // giving a rubber-band segment.
                _points[1] = mouseLocation;
                _points[1].Z = 0;
            }
            _viewportLayout.renderContext.SetLineSize(5, true, false);
            DrawLineStripWorld(new List<Point3D>(_points));

            Vector3D vec1 = new Vector3D(_points[0], _points[1]);
            Point3D center = _points[0] + vec1 * 0.5;
            Point3D center_screen = Utils.WorldToScreen(_viewportLayout, center);
            // Example: from (0,0) to (3,4) the length is 5, labelled "5.00m" at the screen
            // position of the midpoint (1.5,2).
            string otvet = vec1.Length.ToString("F2") + "m";
            _viewportLayout.DrawTextOutlined(
                (int)center_screen.X,
                (int)center_screen.Y,
                otvet,
                new Font("Tahoma", 12),
                Color.Red,
                Color.White,
                2,
                ContentAlignment.BottomLeft);
        }
    }
}
