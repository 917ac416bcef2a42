/*
 * Sets up a tool that places a CPointResult marker under the first factory's results manager,
 * creating that manager if it is missing. The object is created as soon as the tool activates, and
 * its entity follows the mouse. A left click fixes its position, and any other button deletes it.
 * When the selected graphic object's parent is a polygon, the marker always ends at the polygon's
 * centroid. Deactivate stores the created objects as a memento. Cancel deletes them.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Results;
using zennoren.Objects;

namespace zennoren.Instruments
{
    public class AddPointResultInstrument : CZennoRenDrawableCreateObjectInstrument
    {
        /// <summary>
        /// The parent polygon's vertices, or null when there is no polygon parent. Left clicks
        /// check this value to choose between the centroid and the mouse position.
        /// </summary>
        protected List<Point3D> Vertices;
        /// <summary>
        /// The position a left click will apply. It is fixed at the centroid when Vertices is set,
        /// and otherwise follows the mouse.
        /// </summary>
        protected Point3D _lastCorrectPoint ;
        /// <summary>
        /// Objects created in Activate. Deactivate records them in the memento, so a deleted object
        /// must be removed from this list first.
        /// </summary>
        private List<IObject> _created_objects;

        public override void initialize()
        {
            base.initialize();
            addClassName("CPointResult");
            addComponentName("btnAddPointResult");
            addComponentName("mnuAddPointResult");
            setToolTip("AddPointResult");
        }

        public override Boolean isCreatable()
        {
            return true;
        }

        /// <summary>
        /// The argument is ignored. If there is no results manager, one is created with the first
        /// factory as its parent, so the result is non-null whenever creation succeeds.
        /// </summary>
        protected override IObject castToParent(IObject a)
        {
            var manager = _model.getFirstObject<IFactory>()?.getDirectChildCast<IResultsManager>();
            return manager ?? Utils.CreateObject("CResultsManager", _model.getFirstObject<IFactory>(), null); 
        }

        protected override IObject findParent()
        {
            return castToParent(null);
        }

        /// <summary>
        /// Creation happens right away. If it is not cancelled, the current object must be a
        /// graphic object whose entity can be dragged. Otherwise the tool cancels, which deletes
        /// what was created.
        /// </summary>
        protected override void Activate()
        {

            base.Activate();
            _created_objects = CreateObjects();
            if (!_CreatingCancelled)
            {
                if (getCurrentObject() is IGraphicObject go)
                {    
                    _entity = go.GetEntity();
                    _is_draw_overlay = true;
                    Vertices = null;
                    if(go.getParent() is IPolygonObject po) 
                    {
                        Vertices = po.Vertices;
                        // For a polygon parent, the target is the centroid of its vertices,
                        // computed by AreaProperties.
                        _lastCorrectPoint = (new AreaProperties(Vertices)).Centroid;
                    }                   
                }
                else
                {
                    Cancel();
                }
            }
        }

        /// <summary>
        /// Does nothing for objects that are not point objects. If the location is unchanged, it
        /// only refreshes the entities. Otherwise it assigns a clone, so the object does not share
        /// the caller's point.
        /// </summary>
        protected void MoveTo(IObject obj, Point3D point3D)
        {
            if (obj is IPointObject p)
            {
                if (point3D.Equals(p.Location))
                {
                    p.UpdateEntities();
                    return;
                }
                p.Location = point3D.Clone() as Point3D;
            }
        }

        public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
        {
            if (!_is_draw_overlay || _viewportLayout == null) return;

            var obj = _created_objects.FirstOrDefault();
            if (obj is IPointObject)
            {
                if (ChangedButton == MouseButton.Left)
                {
                    // Vertices decides the target. With a polygon parent the marker goes to the
                    // centroid whatever the mouse position; without one it goes to the mouse.
                    if (Vertices != null) 
                    {                   
                       MoveTo(obj, _lastCorrectPoint);
                    }
                    else
                    {
                       MoveTo(obj, mouseLocation);
                    }
                    MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
                    IsRepeatInstrument = true;
                }
                else
                {
                    // Any button other than the left one discards the marker. It is also removed
                    // from the list so that Deactivate does not store it in the memento.
                    DeleteObject(obj);
                    _created_objects.Remove(obj);
                }
            }
            // Deactivate runs after every handled click, including when the first created object
            // is not a point object.
            Deactivate();
        }
        protected override void Deactivate()
        {
            base.Deactivate();
            _lastCorrectPoint = null;
            _is_draw_overlay = false;
            _entity = null;
            // Stores the surviving objects as one memento before clearing the list, so undo covers
            // them. RepeatInstrument then handles the IsRepeatInstrument flag set on a left click.
            if (_created_objects != null)
            {
                if (_model is ITransactionModel t) 
                {
                    t.SetMemento(_created_objects);
                }
                _created_objects.Clear();
            } 
            RepeatInstrument();
        }
        public override void Cancel()
        {
			// The predicate deletes each object and returns true, so RemoveAll both deletes and
			// empties the list before the base cancel runs.
			_created_objects?.RemoveAll(obj => {DeleteObject(obj); return true;}); 
            base.Cancel();
        }
        public override void OnMouseMove(MouseEventArgs mouseArgs, Point3D mouseLocation)
        {         
            if (!_is_draw_overlay || _viewportLayout == null || _entity == null) return;

            Point3D cam_location = mouseLocation;
            // Measures from the centre of the entity's bounding box, with Z set to 0, to the
            // mouse. The entity moves only when that distance is over 0.1: a centre at (10, 10, 0)
            // with the mouse at (10.05, 10, 0) gives 0.05, so nothing moves.
            Point3D prew_location = (_entity.BoxMax + _entity.BoxMin) / 2;
            prew_location.Z = 0;
            if (_lastCorrectPoint == null)
            {
                _lastCorrectPoint = prew_location;
            }
            Vector3D delta = Vector3D.Subtract(cam_location, prew_location);
            if (delta.Length > 0.1)
            {
                _entity.Translate(delta);
                // The click target follows the mouse only when there is no polygon. With a
                // polygon, it stays at the centroid set in Activate.
                if (Vertices == null)
                {
                    _lastCorrectPoint = cam_location;
                }
                _viewportLayout.Entities.Regen();
                _viewportLayout.Invalidate();
            }
        }
        /// <summary>
        /// This override is empty, so the tool draws no overlay. The dragged entity itself is the
        /// only visual feedback.
        /// </summary>
        public override void DrawOverlay(Point3D mouseLocation) { }
    }
}
