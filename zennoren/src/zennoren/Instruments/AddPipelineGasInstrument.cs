/*
 * Sets up an interactive tool for drawing a gas pipeline that branches off a selected gas
 * apparatus or pipeline. Activate seeds the first vertex from that source. Left clicks add points,
 * and the DrawOverlay callback shows the placed segments plus a rubber-band segment to the cursor.
 * A left click on another gas apparatus or a gas station ends the line there and connects it. A
 * right click ends the line and attaches it to the source. afterObjectCreate copies the points
 * into the new object and, when branching off a pipeline, copies that pipeline's main settings.
 * Deactivate resets the drawing state and lets the tool repeat.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.Objects;
using zennoren.Properties;
using Properties = zennoren.Properties;
using ColorConverter = devDept.Graphics.ColorConverter;

namespace zennoren.Instruments
{
    public class AddPipelineGasInstrument : CZennoRenDrawableCreateObjectInstrument
    {
        /// <summary>
        /// Points of the line being drawn, in world coordinates. The first point comes from the
        /// source object and the rest come from clicks.
        /// </summary>
        List<devDept.Geometry.Point3D> _vertices = new List<devDept.Geometry.Point3D>();
        /// <summary>
        /// The selection captured in Activate. Later clicks pass it through castToParent again to
        /// find the source to attach to.
        /// </summary>
        private IObject _parent_object;

        public override void initialize()
        {
            base.initialize();
            addClassName("CPipelineGas");
            addComponentName("btnAddPipelineGas");
            addComponentName("mnuAddPipelineGas");
            setToolTip("AddPipeline");
            setCheckCursor(true);
        }

        /// <summary>
        /// For button controls, the tooltip is rebuilt each time it opens, so it reflects whether
        /// the tool is enabled at that moment.
        /// </summary>
        public override void linkWithControl(object control)
        {
            base.linkWithControl(control);
            if (control is ButtonBase)
            {
                ((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTipOpening += OnLinkedButtonToolTipOpening;
            }
        }

        /// <summary>
        /// The tooltip starts from the resource text. When the tool is enabled, any hot-key hint is
        /// added in brackets. When it is disabled, a separator and a note are added saying that a
        /// vessel or pipeline to branch from must be selected first.
        /// </summary>
        private void OnLinkedButtonToolTipOpening(object sender, ToolTipEventArgs e)
        {
            String sb = Properties.Resources.ResourceManager.GetString(_toolTipText);
            if (_isEnabled)
            {
                if (!string.IsNullOrWhiteSpace(_hotKeyToolTip))
                    sb += " (" + _hotKeyToolTip + ")";
            }
            else
            {
                sb += "\n―――";
                sb += "\nСначала необходимо выбрать емкость или трубопровод, от которого будет отходить создаваемый трубопровод";
            }
            ((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTip = sb;
        }

        public override Boolean isCreatable()
        {
            return true;
        }




        /// <summary>
        /// Returns null while some other non-default graphic instrument is selected, so a pipeline
        /// cannot start during another tool's operation. Otherwise it asks obj for an object that
        /// matches isCanAddPipeline.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {

            var selected_instrument = GetSelectedGraphicInstrument();
            if (!selected_instrument.IsDefaultInstrument && !ReferenceEquals(selected_instrument, this))
            {
                return null;
            }

            if (obj == null) return null;
            return obj.getObject(isCanAddPipeline);

            // Accepts a gas apparatus that is neither a flexible connection nor a fuel station
            // section, but only if it is a point object with a defined location. It also accepts a
            // gas pipeline, but only if none of its substance-holding children is an apparatus or
            // a fuel station section.
            bool isCanAddPipeline(IObject x)
            {
                if (x is ITechApparateGas && !(x is IFlexibleConnection) && !(x is IFuelStationSection))
                {
                    if (x is IPointObject p && !p.Location.Equals(Utils.UndefinedLocation)) return true;
                }
                if (x is IPipelineGas pg)
                {
                    return (pg).getChildsCast<IObjectWithSubstance>().FindAll(ows => ows is ITechApparate || ows is IFuelStationSection).Count == 0;
                }
                return false;
            }
        }

        protected override IObject findParent()
        {
            return this.castToParent(this.getCurrentObject());
        }

        /// <summary>
        /// Runs only for a finished, uncancelled line with at least two points. A single seeded
        /// point therefore never becomes geometry.
        /// </summary>
        protected override void afterObjectCreate(IObject obj)
        {
            if (_vertices.Count > 1 && !_CreatingCancelled)
            {
                if (obj is IPolylineObject p) p.Vertices = _vertices;

                var o = obj as IPipelineGas;
                // When the new pipeline branches off another pipeline, it takes that pipeline's
                // diameter, pressure, switch-off method and switch-off time.
                if (o != null && obj.getParent() is IPipelineGas pipeline)
                {
                    obj.getProperty("d").setValue(pipeline.d);
                    o.setPropertyValue("P", obj.getParent().getProperty("P").getValueAsObject());
                    var s = (KeyValuePair<string, int>)(obj.getParent().getProperty("SwitchOffMethod").getValueAsObject());
                    o.setPropertyValue("SwitchOffMethod", s);
                    // The switch-off time dictionary is copied only when the method's Value is 4,
                    // and it is copied as a separate object via getCopyValueAsObject.
                    if (s.Value == 4) o.setPropertyValue("SwitchOffTimeDict", obj.getParent().getProperty("SwitchOffTimeDict").getCopyValueAsObject());
                    o.setPropertyValue("SwitchOffTime", obj.getParent().getProperty("SwitchOffTime").getValueAsObject());
                }
            }
        }

        /// <summary>
        /// Captures the current selection as the source and starts a fresh point list. It turns on
        /// the overlay and the add-point action mode, and reads the rubber-band colour from
        /// configuration, with orange as the default.
        /// </summary>
        protected override void Activate()
        {
            base.Activate();
            _parent_object = getCurrentObject();
            _vertices.Clear();
            _is_draw_overlay = true;
            
            _wireframeColor = Color.FromArgb(ConfigBus.getParameter("EditVertexWireframeColor", Color.Orange.ToArgb()));
            _viewportLayout.ActionMode = actionType.DrawAddPoint;

            // Seeds the line at the source. A point object contributes its location, and a
            // polyline contributes its last vertex. The point is cloned so that later edits do not
            // move the source geometry.
            var parent = findParent();
            if (parent is IPointObject p)
            {
                _vertices.Add((devDept.Geometry.Point3D)p.Location.Clone());
            }
            else if (parent is IPolylineObject pl)
            {
                _vertices.Add((devDept.Geometry.Point3D)pl.Vertices[pl.Vertices.Count - 1].Clone());
            }
        }

        protected override void Deactivate()
        {
            base.Deactivate();

            // A new list is assigned instead of calling Clear, because afterObjectCreate passed
            // the old list object to the created polyline's Vertices setter.
            _vertices = new List<devDept.Geometry.Point3D>();
            _is_draw_overlay = false;
            _viewportLayout.ActionMode = actionType.None;
            RepeatInstrument();
        }

        /// <summary>
        /// Projects each world point to screen space and sets Z to 0 before drawing, so the strip
        /// is drawn flat in the overlay.
        /// </summary>
        private void DrawLineStrip(List<devDept.Geometry.Point3D> points)
        {
            var p3d = new List<devDept.Geometry.Point3D>();
            points.ForEach(p =>
            {
                var sc_p = _viewportLayout.WorldToScreen(p);
                sc_p.Z = 0;
                p3d.Add(sc_p);
            });
            _viewportLayout.renderContext.DrawLineStrip(p3d.ToArray());
        }
        /// <summary>
        /// Draws with a line width of 5. The placed segments need at least two points. The segment
        /// from the last point to the cursor needs at least one point. The length label is drawn
        /// each time as well.
        /// </summary>
        public override void DrawOverlay(devDept.Geometry.Point3D mouseLocation)
        {
            if (!_is_draw_overlay || _viewportLayout == null) return;
            CrossDrawing(mouseLocation);
            _viewportLayout.renderContext.SetLineSize(5);

            if (_vertices.Count > 1) DrawLineStrip(_vertices);
            if (_vertices.Count > 0) DrawLineStrip(new List<devDept.Geometry.Point3D> { _vertices[_vertices.Count - 1], (devDept.Geometry.Point3D)mouseLocation.Clone() });

            DrawLabelLength(mouseLocation, _vertices, false);
        }

        /// <summary>
        /// Left and right buttons are handled. Any other button is ignored.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, devDept.Geometry.Point3D mouseLocation)
        {
            if (!_is_draw_overlay || _viewportLayout == null) return;

            if (ChangedButton == MouseButton.Left)
            {
                var mousePosition = _viewportLayout.GetMousePosition(mouseArgs);
                var popoint = RenderContextUtility.ConvertPoint(mousePosition);
                var entytyIndex = _viewportLayout.GetEntityUnderMouseCursor(popoint);

                // The snapping branches below are checked only when an entity is under the cursor
                // and at least one point exists.
                if (entytyIndex >= 0 && _vertices.Count > 0)
                {
                    var entyty = _viewportLayout.Entities[entytyIndex];
                    // The end target must be a gas apparatus that is not a flexible connection,
                    // must be a point object, and must differ from the start source. Without that
                    // last check, clicking the start object would join the line to itself.
                    if
                    (
                        entyty.EntityData is ITechApparateGas a &&
                        !(a is IFlexibleConnection) 
                        &&
                        (entyty.EntityData is IPointObject apparate)
                        && ReferenceEquals(apparate, castToParent(this._parent_object)) == false
                    )
                    {
                        // Ends the line at the apparatus location. The apparatus then takes the
                        // new pipeline's substance and becomes its child.
                        _vertices.Add((devDept.Geometry.Point3D)apparate.Location.Clone());
                        var list = CreateObjects();
                        if (list.Count > 0)
                        {
                            if (list[0] is IPipelineGas dir)
                            {
                                a.Substance = dir.Substance;
                                a.setParent(dir);
                            }
                        }

                        if (_model is ITransactionModel t)
                        {
                            t.SetMemento(list);
                        }

                        // IsRepeatInstrument is set before Deactivate, so the tool restarts. The
                        // entities are then rebuilt so the new connection shows in the viewport.
                        IsRepeatInstrument = true;
                        Deactivate();

                        MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
                        return;
                    }

                    // A gas station ends the line at its location and accepts the created pipeline
                    // through AcceptPipeline.
                    if (entyty.EntityData is IGasStation s)
                    {
                        _vertices.Add((devDept.Geometry.Point3D)s.Location.Clone());
                        var list = CreateObjects();
                        if (list.FirstOrDefault() is IPipelineGas pg)
                        {
                            s.AcceptPipeline(pg);
                        }
                        if (_model is ITransactionModel t)
                        {
                            t.SetMemento(list);
                        }

                        IsRepeatInstrument = true;
                        Deactivate();

                        MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
                        return;
                    }
                }
                else if (_vertices.Count == 0 || devDept.Geometry.Point3D.Distance(_vertices[_vertices.Count - 1], mouseLocation) > 0.01)
                {
                    _vertices.Add(mouseLocation);
                }
            }
            else if (ChangedButton == MouseButton.Right)
            {
                // A right click with at least two points creates the pipeline and sets the
                // resolved source as its parent. With fewer points, or no valid source, nothing is
                // created.
                if (_vertices.Count > 1)
                {
                    var parent = castToParent(this._parent_object);
                    if (parent != null)
                    {
                        var list = this.CreateObjects(); 
                        list.ForEach(x => x.setParent(parent));
                        (_model as ITransactionModel)?.SetMemento(list);
                    }
                }
                // Repeat is turned off here, so the tool does not restart after a right click.
                IsRepeatInstrument = false;
                Deactivate();

                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, null);
            }
        }

        /// <summary>
        /// The viewport is redrawn only while no entity is under the cursor.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs mouseArgs, devDept.Geometry.Point3D mouseLocation)
        {
            var mousePosition = _viewportLayout.GetMousePosition(mouseArgs);
            var popoint = RenderContextUtility.ConvertPoint(mousePosition);
            var entities = _viewportLayout.GetAllEntitiesUnderMouseCursor(popoint);
            if (entities.Length == 0)
            {  
               _viewportLayout.Invalidate();
            }
        }
    }
}
