/*
 * North-orientation tool: the user clicks two points, the direction between them is taken as
 * north, and the model is yawed so that direction lines up with +Y. FirstNorth accumulates every
 * applied turn, so TotalAngleRad reports the overall angle from +Y. Setting TotalAngleRad rebuilds
 * FirstNorth and, if no points exist, seeds a default segment. DrawOverlay adds an arrowhead at
 * the segment end to the base line strip.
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

namespace Import3DModel
{
    public class CImport3DModelOrientationNorthInstrument : CImport3DModelInstrument
    {
        public double TotalAngleRad
        {
            get
            {
                return Vector2D.SignedAngleBetween(Vector2D.AxisY, FirstNorth);
            }
            set
            {
                var rotToPlan = new Rotation(value, Vector3D.AxisZ);
                FirstNorth = rotToPlan * Vector2D.AxisY;
                // The seed is a 100-unit segment from (100,0,0) pointing along +Y, so the overlay
                // has a segment to draw.
                if(_points.Count == 0)
                {
                    _points.Add(new Point3D(100, 0, 0));
                    _points.Add(new Point3D(100, 100, 0));
                }
            }
        }

        private Vector2D FirstNorth = Vector2D.AxisY;
        public double AngleRad
        {
            get
            {
                // Fewer than two points means there is no direction yet, so 0 is returned.
                if(_points.Count == 2)
                {
                    var vec = new Vector2D(0,1);
                    var newVec = new Vector2D(_points[0], _points[1]);
                    newVec.Normalize();
                    return Vector2D.SignedAngleBetween(vec, newVec);
                }
                else
                    return 0;
            }
        }

        public CImport3DModelOrientationNorthInstrument()
        {
            this.Color = System.Drawing.Color.Blue;
        }

        public override void Clear()
        {
            base.Clear();
            FirstNorth = Vector2D.AxisY;

        }
        
        public override void DrawOverlay(Import3DModelEyeshotViewportLayout layout)
        {
            base.DrawOverlay(layout);
            if (_points.Count > 0)
            {
                List<Point3D> arrows = new List<Point3D>();

                var p0 = _points[0];
                // While the second point is missing, the arrow points at the cursor; with no
                // cursor known, only the base strip is drawn.
                var p1 = _points.Last();
                if (_points.Count < 2)
                {
                    if (_current == null)
                        return;
                    p1 = _current;
                }
                var vec0 = new Vector3D(p0, p1);
                vec0.Normalize();

                var p_last = zennoren.Utils.WorldToScreen(layout, p1);
                p_last.Z = 0;
                // The barb vector runs 20 screen units back from the tip, against the segment
                // direction. Turning it by +10° and -10° gives the two barbs of the arrowhead.
                var arrowLen = new Vector3D(p_last, p_last - vec0 * 20);
                var zRotArrow = new Rotation(Utility.DegToRad(10), Vector3D.AxisZ);

                arrows.Add(p_last + zRotArrow * arrowLen);
                arrows.Add(p_last);
                // Builds the rotation for the second barb at -10°.
                zRotArrow.Rotation(Utility.DegToRad(-10), Vector3D.AxisZ);
                arrows.Add(p_last + zRotArrow * arrowLen);

                // No colour is set here; the blue set by the base draw call still applies.
                layout.renderContext.DrawLineStrip(arrows.ToArray());
            }
        }
        
        public override void OnMouseUp(Import3DModelEyeshotViewportLayout layout, Point3D point)
        {
            _points.Add(point);
            if (_points.Count == 2)
            {
                // Negating the measured angle turns the picked direction back onto +Y. For
                // example, an AngleRad of 0.3 gives a turn of -0.3, which is applied to the
                // segment, to FirstNorth and to the layout alike.
                var angl = -AngleRad;
                OnRotate(angl);
                var rot = new Rotation(angl, Vector3D.AxisZ);

                 FirstNorth = rot * FirstNorth;

                layout.YawRotate(angl);

                // Deselecting and clearing end the pick, so the next click starts a new segment.
                layout.SelectInstrument(this, false);
                _points.Clear();
            }
        }
    }
}
