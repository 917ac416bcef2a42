/*
 * Drag-to-rotate tool that turns the 3D model of the current zone or outdoor installation solid
 * around a vertical axis through the object's Location3DModel. OnMouseDown picks that centre,
 * projects the press onto the XY plane as the start point and records mementos of the location and
 * orientation properties inside a transaction. Each cursor move builds a rotation from the
 * screen-space angle between the start and current positions, applies it to the model entities and
 * adds it to _angle. On release the accumulated angle is added into Orientation3DModel before the
 * base class ends the drag.
 */
using telrara.Buses;
using telrara.Helpers;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Zones;
using System;
using System.Windows.Input;

namespace zennoren.Instruments.Graphic.Editing
{
    /// <summary>
    /// Инструмент для поворота на плане StandartZone
    /// </summary>
    public class CRotation3DModelInstrument : CTransformationInstrument
    {
        /// <summary>
        /// Rotation accumulated over the current drag. It is reset on every mouse down and written
        /// into Orientation3DModel on mouse up.
        /// </summary>
        private double _angle;
        /// <summary>
        /// Pivot of the rotation, taken from the object's Location3DModel at mouse down.
        /// </summary>
        private Point3D _center;

        public override void initialize()
        {
            base.initialize();
            addComponentName("btn3DModelRotation");
            setToolTip("Rotate3DModel");
        }
        protected override void Activate()
        {
            base.Activate();
        }
        protected override void Deactivate()
        {
            base.Deactivate();
        }
        protected override Transformation MakeTransformation(
            Point3D p1,
            Point3D p2)
        {
            // The rotation is always about the Z axis through _center, so models turn only within
            // the plan.
            return new Rotation(GetAngle(_center, p1, p2), Vector3D.AxisZ, _center);
        }
        /// <summary>
        /// The angle is measured on screen: all three points are projected, flattened, and turned
        /// into unit vectors from the centre. The signed angle between those vectors gives the
        /// direction of the drag.
        /// </summary>
        private double GetAngle(Point3D center, Point3D start, Point3D current)
        {
            Point3D start_viewport = Utils.WorldToScreen(_viewportLayout, start);
            Point3D current_viewport = Utils.WorldToScreen(_viewportLayout, current);
            Point3D center_viewport = Utils.WorldToScreen(_viewportLayout, center);
            start_viewport.Z = 0;
            current_viewport.Z = 0;
            center_viewport.Z = 0;

            Vector2D vstart = new Vector2D(center_viewport, start_viewport);
            Vector2D vcurrent = new Vector2D(center_viewport, current_viewport);
            vstart.Normalize();
            vcurrent.Normalize();

            return Vector2D.SignedAngleBetween(vstart, vcurrent);
        }
        /// <summary>
        /// A zone is checked first, so an object that is both a zone and an outdoor solid takes its
        /// centre from the zone interface.
        /// </summary>
        public override void OnMouseDown(
            System.Windows.Input.MouseEventArgs mouseArgs,
            System.Windows.Input.MouseButton ChangedButton,
            Point3D a)
        {
            IObject currentObject = getCurrentObject();

            bool isOK = true;
            IZone zone = currentObject as IZone;
            if (zone != null)
            {
                _center = zone.Location3DModel;
            }
            else
            {
                IOutdoorInstallationSolid outdoorInstallationSolid = currentObject as IOutdoorInstallationSolid;
                if (outdoorInstallationSolid != null)
                {
                    _center = outdoorInstallationSolid.Location3DModel;
                }
                else
                    isOK = false;
            }

            // For any other object nothing is set up, apart from _angle being reset.
            if (isOK)
            {
                if (ChangedButton == MouseButton.Left) _is_left_mouse_button_pressed = true;

                var _point = RenderContextUtility.ConvertPoint(_viewportLayout.GetMousePosition(mouseArgs));
                _viewportLayout.ScreenToPlane(_point, devDept.Geometry.Plane.XY, out _start_point);

                // Mementos are recorded only when the model supports transactions and both
                // properties exist, and they are taken before any transformation changes the
                // values.
                ITransactionModel t = _model as ITransactionModel;
                if (t != null)
                {
                    using (CStartTransactionModel.Transaction(t))
                    {
                        IObject o = currentObject;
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
            _angle = 0;
        }
        public override void OnMouseUp(
            MouseEventArgs mouseArgs,
            MouseButton ChangedButton,
            Point3D mouseLocation)
        {
            // The orientation is updated before base.OnMouseUp, so the accumulated angle is
            // written while the drag state still belongs to this tool.
            UpdateOrientation();

            base.OnMouseUp(mouseArgs, ChangedButton, mouseLocation);
        }
        private void UpdateOrientation()
        {
            IObject obj = getCurrentObject();
            IZone zone = obj as IZone;
            if (zone != null)
                if (Math.Abs(_angle) > 0.001)
                    zone.Orientation3DModel = Utils.AngleNormalize(zone.Orientation3DModel + _angle);

            IOutdoorInstallationSolid outdoorInstallationSolid = obj as IOutdoorInstallationSolid;
            if (outdoorInstallationSolid != null)
                if (Math.Abs(_angle) > 0.001)
                    outdoorInstallationSolid.Orientation3DModel = Utils.AngleNormalize(outdoorInstallationSolid.Orientation3DModel + _angle);

        }
        protected override void DoCursorMoved(Point3D current)
        {
            Transformation tt = MakeTransformation(_start_point, current);
            // The rotation angle is read back as the XY angle of the rotated X axis and added to
            // the running total.
            _angle += (tt * Vector3D.AxisX).AngleInXY;

            base.DoCursorMoved(current);
        }
        /// <summary>
        /// The obj and is_set_property arguments are not used. The entities of the current object's
        /// 3D model are transformed directly.
        /// </summary>
        protected override void ObjectTransform(IObject obj, Transformation t, bool is_set_property)
        {
            IZone zone = getCurrentObject() as IZone;
            if (zone != null)
            {
                foreach (Entity e in zone.Get3DModel())
                {
                    e.TransformBy(t);
                }
            }
            IOutdoorInstallationSolid outdoorInstallationSolid = getCurrentObject() as IOutdoorInstallationSolid;
            if (outdoorInstallationSolid != null)
            {
                foreach (Entity e in outdoorInstallationSolid.Get3DModel())
                {
                    e.TransformBy(t);
                }
            }
        }
        public override void UpdateState()
        {
            onCursorChanged();
        }
        protected override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            IZone z = obj as IZone;
            // Accepts obj only if it is a zone or an outdoor installation solid whose 3D model has
            // at least one entity. Otherwise it returns null.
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
