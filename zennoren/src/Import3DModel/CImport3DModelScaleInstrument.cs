/*
 * Scale tool: two clicks measure a distance, and a SetScaleDialog prefilled with that length asks
 * for its real value. The ratio of entered to measured length is then passed to layout.SetScale.
 */
using System.Windows;
using System.Windows.Controls;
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
    public class CImport3DModelScaleInstrument : CImport3DModelInstrument
    {
        public CImport3DModelScaleInstrument()
        {
            this.Color = System.Drawing.Color.Red;
        }


        public override void Clear()
        {
            base.Clear();
        }

        public override void OnMouseUp(Import3DModelEyeshotViewportLayout layout, Point3D point)
        {
            _points.Add(point);
            if (_points.Count == 2)
            {

                SetScaleDialog dialog = new SetScaleDialog(layout.GetWindow());
                var vec = new Vector3D(_points[0], _points[1]);
                dialog.Scale = vec.Length;

                
                // A zero-length segment skips the dialog, which also keeps the division below from
                // dividing by zero.
                if (vec.Length > 0 && dialog.ShowDialog().Value)
                {
                    // For example, a measured length of 50 with 200 entered gives a scale of 4.
                    var scale = dialog.Scale / vec.Length;
                    layout.SetScale(scale);
                }

                // Runs whether or not the dialog was accepted, ending the pick.
                layout.SelectInstrument(this, false);
                _points.Clear();
            }
        }
    }
}
