/*
 * An Eyeshot Model that hosts two interactive tools, scale and north orientation. At most one tool
 * is active at a time. Each mouse move projects the cursor onto the XY plane, stores the point in
 * _current, forwards it to the active tool and forces a redraw. A left-button release forwards the
 * same stored point, and a right-button release deactivates the tool. DrawOverlay draws both tools
 * every frame. The tools report their results back through YawRotate and SetScale, which change
 * the enclosing Import3DModelWindow.
 */
using telrara.Buses;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Windows;
using System.Windows.Input;

namespace Import3DModel
{
    public class Import3DModelEyeshotViewportLayout : Model
    {
        protected override void DrawOverlay(devDept.Eyeshot.Environment.DrawSceneParams data)
        {
            var size = 5.0f;

            // The thick line width is set before the tool overlays draw and before the base
            // overlay is drawn.
            renderContext.SetLineSize(size, true, false);
            _scale.DrawOverlay(this);
            _north.DrawOverlay(this);

            base.DrawOverlay(data);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var point2D = devDept.Graphics.RenderContextUtility.ConvertPoint(GetMousePosition(e));
            // _current keeps the last projected point, and OnMouseUp reuses it. Before the first
            // move it is null.
            ScreenToPlane(point2D, Plane.XY, out this._current);
                _current_instrument?.OnMouseMove(this,this._current);
            PaintBackBuffer();
            SwapBuffers();

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.ChangedButton == MouseButton.Left)
            {
                _current_instrument?.OnMouseUp(this,this._current);
                
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // With no active tool, this call only resets the cursor.
                SelectInstrument(this._current_instrument, false);
            }
        }

        public void SelectInstrument(MapSelectedInstrument instrument, bool selected)
        {
            SelectInstrument(GetInstrumentByEnum(instrument),selected);
        }

        /// <summary>
        /// Calling this with any instrument other than the current one deactivates the current one
        /// first, even when selected is false. For example, if scale is active and north is
        /// selected, the recursive call clears scale and sets its IsActive to false, then north
        /// becomes current and the cursor turns into a cross.
        /// </summary>
        public void SelectInstrument(CImport3DModelInstrument instrument,bool selected)
        {
            if (_current_instrument != null && _current_instrument != instrument)
            {
                SelectInstrument(_current_instrument, false);
                _current_instrument = null;
            }

            if (instrument != null)
            {
                _current_instrument = selected ? instrument : null;
                instrument.IsActive = selected;
            }

            Cursor = _current_instrument != null ? Cursors.Cross : this.GetDefaultCursor();
        }

        private CImport3DModelInstrument _current_instrument = null;
        private CImport3DModelScaleInstrument _scale = new CImport3DModelScaleInstrument();
        private CImport3DModelOrientationNorthInstrument _north = new CImport3DModelOrientationNorthInstrument();
        private Point3D _current = null;

        /// <summary>
        /// Walks up the chain of logical Parent elements until it reaches a Window. It returns null
        /// if the element is not hosted in one.
        /// </summary>
        public System.Windows.Window GetWindow()
        {
            Window window = null;
            FrameworkElement fe = this;

            while ((window = fe as Window) == null && fe != null)
            {
                fe = fe.Parent as FrameworkElement;
            }

            return window;
        }

        /// <summary>
        /// Clears the scene, deactivates the current tool and clears the data stored in both tools.
        /// </summary>
        public void Reset()
        {
            Entities.Clear();
            Materials.Clear();
            SelectInstrument(_current_instrument, false);
            _scale.Clear();
            _north.Clear();
        }

        /// <summary>
        /// Only Scale and North map to a tool. Any other enum value leaves the button unlinked.
        /// </summary>
        public void LinkButtonInstrument(MapSelectedInstrument instrument,System.Windows.Controls.Primitives.ToggleButton button)
        {
            CImport3DModelInstrument ii = GetInstrumentByEnum(instrument);

            if (ii != null)
                ii.Button = button;
        }

        private CImport3DModelInstrument GetInstrumentByEnum(MapSelectedInstrument instrument)
        {
            CImport3DModelInstrument i = null;


            switch (instrument)
            {
                case MapSelectedInstrument.Scale:
                    i = _scale;
                    break;
                case MapSelectedInstrument.North:
                    i = _north;
                    break;
            }

            return i;
        }

        /// <summary>
        /// Converts the angle to degrees and adds it to the window's Yaw, so π/2 adds 90. Nothing
        /// happens outside an Import3DModelWindow.
        /// </summary>
        internal void YawRotate(double radian)
        {
            if (GetWindow() is Import3DModelWindow window )
            {
                window.Yaw += Utility.RadToDeg(radian);
            }
        }

        /// <summary>
        /// The factor is multiplicative. A factor of 2 applied to a window Scale of 1.5 gives 3.
        /// </summary>
        internal void SetScale(double scale)
        {
            if (GetWindow() is Import3DModelWindow window)
            {
                window.Scale *= scale;
            }
        }
    }
}
