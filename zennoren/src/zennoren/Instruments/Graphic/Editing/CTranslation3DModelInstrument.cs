/*
 * Drag-to-move tool that shifts the 3D model of the current zone or outdoor installation solid
 * across the plan. Mouse moves with the left button held record mementos of the location and
 * orientation properties once, before the first transformation, and then hand the cursor position
 * to DoCursorMoved. MakeTransformation turns the grid-snapped start and the cursor position into a
 * horizontal translation. ObjectTransform applies that translation to the model entities and to
 * Location3DModel together, so the two stay in step.
 */
using telrara.Buses;
using telrara.Helpers;
using telrara.Instruments;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Zones;
using System;
using System.Windows.Input;
using telrara.Model;

namespace zennoren.Instruments.Graphic.Editing
{
    /// <summary>
    /// Инструмент для переноса на плане StandartZone
    /// </summary>
    public class CTranslation3DModelInstrument : CTransformationInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btn3DModelTranslate");
            setToolTip("Translate3DModel");
        }


        private Vector3D MakeTranslationVector(
            Point3D p1,
            Point3D p2)
        {
            return new Vector3D(p1, p2);
        }
        protected override Transformation MakeTransformation(
            Point3D p1,
            Point3D p2)
        {
            // p1 is cloned before snapping so the caller's start point is not moved, while the Z
            // of p2 is set directly.
            Point3D start_point = (Point3D)p1.Clone();
            SnapToGrid(start_point);
            start_point.Z = 0;
            p2.Z = 0;
            // Example: if the start snaps to (1,3) and the cursor is at (4,7,2), the translation
            // is (3,4,0). Z is zeroed on both ends, so movement stays horizontal.
            return new Translation(MakeTranslationVector(start_point, p2));
        }
        public override void OnMouseMove(
            System.Windows.Input.MouseEventArgs mouseArgs,
            Point3D a)
        {
            // Moves without the left button held are ignored.
            if (!_is_left_mouse_button_pressed) return;
            Point3D mouseLocation;
            if (IsCursorMoved(mouseArgs, out mouseLocation))
            {
                // The mementos are recorded only while _has_object_transform is false, that is,
                // before the first transformation in the drag.
                if (!_has_object_transform)
                {
                    ITransactionModel t = _model as ITransactionModel;
                    if (t != null)
                    {
                        using (CStartTransactionModel.Transaction(t))
                        {
                            // Mementos cover every current object, and an object's properties are
                            // recorded only if it has both properties.
                            foreach (IObject o in GetCurrentObjects())
                            {
                                IProperty location_prop = o.getProperty("Location3DModel");
                                IProperty orientation_prop = o.getProperty("Orientation3DModel");
                                if (orientation_prop != null && location_prop != null)
                                {
                                    CPropertyHelper.SetMemento(orientation_prop);
                                    CPropertyHelper.SetMemento(location_prop);
                                }
                            }
                        }
                    }
                }
                DoCursorMoved(mouseLocation);
            }
        }
        /// <summary>
        /// The obj and is_set_property arguments are not used. The current object is transformed
        /// instead.
        /// </summary>
        protected override void ObjectTransform(IObject obj, Transformation t, bool is_set_property)
        {
            IObject currObject = getCurrentObject();
            IZone zone = currObject as IZone;
            if (zone != null)
            {
                foreach (Entity e in zone.Get3DModel())
                {
                    e.TransformBy(t);
                }

                Point3D newPoint = t * zone.Location3DModel;
                // The existing Location3DModel is updated field by field rather than replaced.
                // Example: a location of (10,5,0) moved by (3,4,0) becomes (13,9,0).
                zone.Location3DModel.X = newPoint.X; zone.Location3DModel.Y = newPoint.Y; zone.Location3DModel.Z = newPoint.Z;
            }

            IOutdoorInstallationSolid outdoorInstallationSolid = currObject as IOutdoorInstallationSolid;
            if (outdoorInstallationSolid != null)
            {
                foreach (Entity e in outdoorInstallationSolid.Get3DModel())
                {
                    e.TransformBy(t);
                }

                Point3D newPoint = t * outdoorInstallationSolid.Location3DModel;
                outdoorInstallationSolid.Location3DModel.X = newPoint.X; outdoorInstallationSolid.Location3DModel.Y = newPoint.Y; outdoorInstallationSolid.Location3DModel.Z = newPoint.Z;
            }
        }
        public override void UpdateState()
        {
            onCursorChanged();
        }
        protected override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            IZone z = obj as IZone;
            if (z == null || z.Get3DModel().Count <= 0)
            {
                IOutdoorInstallationSolid y = obj as IOutdoorInstallationSolid;
                if (y == null || y.Get3DModel().Count <= 0)
                {
                    return null;
                }
            }            
            return obj;
        }
    }
}
