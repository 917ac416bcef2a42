using System;
using System.Windows;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Geometry;
using telrara.Buses;
using zennoren.BaseClasses.Graphic;
using zennoren.Info;

namespace zennoren
{
    /// <summary>
    /// The main window's viewport (viewportLayout1): hands mouse, key and overlay drawing to the
    /// instrument controller, with the cursor turned into a world point on the XY plane (snapped
    /// to the grid while snapping is on), and applies the grid toggles.
    /// </summary>
    public class ZennoRenEyeshotViewportLayout : devDept.Eyeshot.Model
    {
        private Point3D _current = new Point3D();

        public ZennoRenEyeshotViewportLayout()
        {
            Focusable = true;
            EyeShotEntityHelper.Initialize(this);
            MessageBus.subscribeToMessage((int)ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_GRID_CHANGE, _ => Dispatcher.BeginInvoke(new Action(UpdateGrid)));
            Loaded += (s, e) => UpdateGrid();
        }

        private CZennoRenInstrumentController Controller
            => (Window.GetWindow(this) as MainWindow)?.Controller?.InstrumentController as CZennoRenInstrumentController;

        /// <summary> The world point under the mouse; the last one when the cursor does not meet the plane. </summary>
        private Point3D ToWorld(MouseEventArgs e)
        {
            var point2D = devDept.Graphics.RenderContextUtility.ConvertPoint(GetMousePosition(e));
            if (!ScreenToPlane(point2D, Plane.XY, out Point3D point) || point == null)
                return _current;
            if (CGraphicSettings.SnapToGrid)
                Utils.SnapToGrid(point, GetGrid().Step);
            return _current = point;
        }

        /// <summary>
        /// GridShow shows the grid, GridSnap snaps the points, GridAuto picks a step of about 50
        /// pixels at the present zoom (a power of ten), otherwise the manual step.
        /// </summary>
        private void UpdateGrid()
        {
            var grid = GetGrid();
            grid.Visible = ConfigBus.getParameter("GridShow", true);
            CGraphicSettings.SnapToGrid = ConfigBus.getParameter("GridSnap", true);
            CGraphicSettings.GridAuto = ConfigBus.getParameter("GridAuto", false);
            grid.Step = CGraphicSettings.GridAuto
                ? Math.Pow(10, Math.Ceiling(Math.Log10(50 / Camera.ZoomFactor)))
                : CGraphicSettings.GridStep;
            Invalidate();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            Controller?.OnMouseDown(e, e.ChangedButton, ToWorld(e));
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            Controller?.OnMouseUp(e, e.ChangedButton, ToWorld(e));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Controller?.OnMouseMove(e, ToWorld(e));
            PaintBackBuffer();
            SwapBuffers();
            base.OnMouseMove(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Controller?.OnDoubleClick(e.ChangedButton, ToWorld(e));
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            Controller?.OnKeyUp(e);
        }

        protected override void DrawOverlay(devDept.Eyeshot.Environment.DrawSceneParams data)
        {
            renderContext.SetLineSize(5.0f, true, false);
            Controller?.OnDrawOverlay(_current);
            base.DrawOverlay(data);
        }
    }
}
