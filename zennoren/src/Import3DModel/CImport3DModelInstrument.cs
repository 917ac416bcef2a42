/*
 * Base class for viewport tools that build a two-point segment from mouse clicks in an
 * Import3DModelEyeshotViewportLayout. Subclasses add points in OnMouseUp. OnMouseMove records the
 * cursor so it can act as a rubber-band end, and DrawOverlay projects the points to screen space
 * and draws them as a line strip. Toggling IsActive saves the previous segment into _old_points.
 * If the new session ends without exactly two points, the earlier segment is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using devDept.Graphics;

using devDept.Geometry;
using System.Drawing;

using telrara.Buses;
using telrara.Controllers;
using telrara.Model;
using telrara.Views;
using telrara.Instruments;
using zennoren.Model;
using zennoren.Instruments;
using Nevron.Diagram.Shapes;
using devDept.Eyeshot;
using zennoren.Controls.SetScale;

namespace Import3DModel
{
    public abstract class CImport3DModelInstrument
    {
        protected List<Point3D> _old_points = new List<Point3D>();
        protected List<Point3D> _points = new List<Point3D>();
        protected Point3D _current = null;
        protected System.Drawing.Color Color = System.Drawing.Color.Gray;
        public ToggleButton Button { get; set; }
        protected bool _isActive = false;
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if(_isActive != value)
                {
                    _isActive = value;
                    if (_isActive)
                    {
                        _old_points.Clear();
                        _old_points.AddRange(_points);
                        _points.Clear();
                    }
                    else
                    {
                        // Deactivating with two collected points keeps the new segment; with any
                        // other count, the segment saved at activation comes back.
                        if (_points.Count != 2)
                        {
                            _points.Clear();
                            _points.AddRange(_old_points);
                        }
                    }
                    // Button is dereferenced here, so it must be set before IsActive first
                    // changes.
                    Button.IsChecked = _isActive;
                }
            }
        }
        
        public virtual void Clear()
        {
            _points.Clear();
            _old_points.Clear();
            _current = null;
        }

        public virtual void DrawOverlay(Import3DModelEyeshotViewportLayout layout)
        {
            if (_points.Count > 0)
            {
                List<Point3D> list =  zennoren.Utils.WorldToScreen(layout, _points);
                // With only one fixed point, the cursor position closes the strip and gives a
                // rubber band to the mouse; once two points exist, the cursor is ignored.
                if (list.Count < 2 && _current != null)
                {
                    list.Add(zennoren.Utils.WorldToScreen(layout, _current));
                }
                // Depth is flattened so the strip is drawn in the screen plane.
                list.ForEach(p => p.Z = 0);
                layout.renderContext.SetColorWireframe(Color, false);

                layout.renderContext.DrawLineStrip(list.ToArray());
            }
        }
        
        public abstract void OnMouseUp(Import3DModelEyeshotViewportLayout layout, Point3D point);
        
        public virtual void OnMouseMove(Import3DModelEyeshotViewportLayout layout, Point3D point)
        {
            _current = point;
        }

        public void OnRotate(double radian)
        {
            if(_points.Count == 2)
            {
                // The direction is taken before the first point moves, and the second point is
                // rebuilt from it. The length is kept, and the pair ends up rotated about the Z
                // axis through the origin.
                var vec = new Vector3D(_points[0], _points[1]);
                var rot = (Rotation)new Rotation(radian, Vector3D.AxisZ);
                _points[0] = rot * (_points[0]);
                _points[1] = _points[0] + rot * vec;
            }
        }
    }
}
