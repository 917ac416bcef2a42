/*
 * Lets the user draw a liquid pipeline as a polyline in the 3D viewport, starting from a selected
 * vessel or an open pipeline end. Activate puts the first vertex at the starting object,
 * DrawOverlay shows the rubber-band line, and OnMouseUp adds vertices or finishes the pipeline. A
 * left click on a liquid apparatus or a station ends the pipeline there, and a right click ends it
 * at the current point. The _vertices list is shared state: Activate seeds it, the mouse handlers
 * grow it, afterObjectCreate copies it onto the new object and Deactivate replaces it.
 */
using telrara.Buses;
using telrara.Instruments;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.Controls;
using zennoren.Objects;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using telrara.Objects;
using System.Windows.Input;
using telrara.Model;
using telrara.Properties;

namespace zennoren.Instruments
{
    public class AddPipelineLiquidInstrument : CZennoRenDrawableCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            // Registers the created class and the button and menu item this instrument drives; the
            // tooltip key is resolved later in OnLinkedButtonToolTipOpening.
            addClassName("CPipelineLiquid");
            addComponentName("btnAddPipelineLiquid");
            addComponentName("mnuAddPipelineLiquid");
            setToolTip("AddPipeline");
            setCheckCursor(true);
        }

        public override void linkWithControl(object control)
        {
            // The tooltip handler is attached only for button controls, because the handler casts
            // _linkedButton to ButtonBase.
            base.linkWithControl(control);

            // Задание кнопкам всплывающей подсказки
            if (control is ButtonBase)
            {
                ((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTipOpening += OnLinkedButtonToolTipOpening;
            }
        }

        // Установка всплывающей подсказки при наведении указателя мыши на кнопку
        private void OnLinkedButtonToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The text is looked up by resource key each time the tooltip opens, so it follows the
            // current enabled state; with a hotkey text "F5" the result is "<text> (F5)".
            string toolTip = telrara.Properties.Resources.ResourceManager.GetString(_toolTipText);
            if (_isEnabled)
            {
                if (!string.IsNullOrWhiteSpace(_hotKeyToolTip))
                {
                    toolTip = string.Concat(toolTip, " (",_hotKeyToolTip, ")");
                }
            }
            else
            {
                // When disabled, a separator and a hint are added telling the user to pick the
                // vessel or pipeline the new pipeline will branch from.
                toolTip += "\n―――";
                toolTip += "\nСначала необходимо выбрать емкость или трубопровод, от которого будет отходить создаваемый трубопровод";
            }

            ((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTip = toolTip;
        }

        public override bool isCreatable()
        {
            // The instrument is reported as creatable unconditionally.
            return true;
        }

        /// <summary>
        /// Turns the given object into the pipeline's source by passing the local predicate to
        /// obj.getObject; null means there is nowhere to start a pipeline.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
            // Предикат возможности добавления трубопровода
            bool isCanAddPipeline(IObject x)
            {
                // Если технологический аппарат обычный, не гибкий соединитель и не секция в составе АЗС, 
                //  и он имеет координату в рамках проекта, то от него можно пускать трубопровод
                if (x is ITechApparateLiquid && !(x is IFlexibleConnection || x is IFuelStationSection))
                {
                    var point = x as IPointObject;
                    // An apparatus also needs a defined location, because Activate uses that
                    // location as the first vertex; an apparatus at Utils.UndefinedLocation falls
                    // through to the pipeline check and is rejected.
                    if (point != null && !point.Location.Equals(Utils.UndefinedLocation))
                    {
                        return true;
                    }
                }

                // Если у трубопровода нет дочерних объектов класса IObjectWithSubstance, то с него можно пускать трубопровод
                //  Дочерние объекты класса IObjectWithSubstance - это технологические аппараты и секции в составе АЗС
                var pipeline = x as IPipelineLiquid;
                // A pipeline qualifies only while none of its substance-bearing children is an
                // apparatus or a fuel station section; OnMouseUp re-parents the end apparatus to
                // the pipeline, so a pipeline that already ends on equipment is excluded.
                if (pipeline != null)
                    return pipeline.getChildsCast<IObjectWithSubstance>().FindAll(ows => ows is ITechApparate || ows is IFuelStationSection).Count == 0;

                return false;
            }

            var selectedGraphicInstrument = GetSelectedGraphicInstrument();
            // While some other non-default graphic instrument is selected, no parent is reported,
            // so this instrument does not pick up objects during another tool's work.
            if (!selectedGraphicInstrument.IsDefaultInstrument && selectedGraphicInstrument != (IGraphicObjectInstrument)this)
                return null;

            if (obj == null)
                return null;

            return obj.getObject(isCanAddPipeline);
        }

        // Поиск родительского узла трубопровода
        protected override IObject findParent()
        {
            // The current object goes through the same filter, so findParent and castToParent
            // agree on what a valid start is.
            return castToParent(getCurrentObject());
        }

        // Действия после создания объекта
        protected override void afterObjectCreate(IObject obj)
        {
            // Пересохранение координат вершин
            if (_vertices.Count > 1 && !_CreatingCancelled)
            {
                // Vertices are written only for a real polyline (at least two points) that was not
                // cancelled.
                var polylineObj = obj as IPolylineObject;
                if (polylineObj != null)
                    polylineObj.Vertices = _vertices;

                var pipeline = obj as IPipelineLiquid;
                if (pipeline != null)
                {
                    // Only a branch from another pipeline inherits the diameter, pressure drop,
                    // switch-off settings and supply method; a pipeline starting at an apparatus
                    // keeps its defaults.
                    var parentPipeline = obj.getParent() as IPipelineLiquid;
                    if (parentPipeline != null)
                    {
                        pipeline.getProperty("d").setValue(parentPipeline.d);
                        pipeline.setPropertyValue("dP", parentPipeline.getProperty("dP").getValueAsObject());
                        // The switch-off method is stored as a KeyValuePair<string,int>; its int
                        // Value picks the mode.
                        var switchOffMethod = (KeyValuePair<string, int>)parentPipeline.getProperty("SwitchOffMethod").getValueAsObject();
                        pipeline.setPropertyValue("SwitchOffMethod", switchOffMethod);
                        // Only for method value 4 is the per-case time dictionary moved over,
                        // through getCopyValueAsObject; the scalar SwitchOffTime is moved for
                        // every method.
                        if (switchOffMethod.Value == 4)
                            pipeline.setPropertyValue("SwitchOffTimeDict", parentPipeline.getProperty("SwitchOffTimeDict").getCopyValueAsObject());
                        pipeline.setPropertyValue("SwitchOffTime", parentPipeline.getProperty("SwitchOffTime").getValueAsObject());
                        pipeline.setPropertyValue("SupplyMethod", parentPipeline.getProperty("SupplyMethod").getValueAsObject());
                    }
                }
            }
        }

        // Действия при активации (до первого нажатия кнопки мыши)
        protected override void Activate()
        {
            base.Activate();

            // The object current at activation is remembered, so that later clicks compare against
            // the same start and right-click parenting uses it.
            _parent_object = getCurrentObject();
            _vertices.Clear();
            _is_draw_overlay = true;

            // The wireframe colour comes from configuration as an ARGB int, with orange as the
            // default.
            _wireframeColor = Color.FromArgb(ConfigBus.getParameter("EditVertexWireframeColor", Color.Orange.ToArgb()));
            
            // Снятиве выделения со всех объектов
            ((Environment) _viewportLayout).ActionMode = actionType.None;

            // Если текущий проект содержит объект, принадлежащий классу IPointObject или IPolyline, 
            //  то первая точка трубопровода будет определяться координатой этого объекта 
            var parentObject = findParent();
            // A point object (a vessel) starts the pipeline at its location; a clone is stored,
            // not the object's own Point3D.
            var parentPoint = parentObject as IPointObject;
            if (parentPoint != null)
            {
                _vertices.Add(parentPoint.Location.Clone() as Point3D);
                return;
            }

            var parentPolyline = parentObject as IPolylineObject;
            if (parentPolyline != null)
            {
                // A parent pipeline continues from its last vertex, so a branch starts where that
                // pipeline ends; this needs the parent to have at least one vertex.
                _vertices.Add(parentPolyline.Vertices[parentPolyline.Vertices.Count - 1].Clone() as Point3D);
            }
        }

        // Действия при деактивированияя
        protected override void Deactivate()
        {
            base.Deactivate();
            // The list is replaced rather than cleared, which leaves alone the list instance
            // afterObjectCreate gave to the created object's Vertices.
            _vertices = new List<Point3D>();
            _is_draw_overlay = false;
            ((Environment)_viewportLayout).ActionMode = actionType.SelectByBox;

            // IsRepeatInstrument is set by OnMouseUp before each Deactivate: true after finishing
            // on an apparatus or station, false after a right click.
            RepeatInstrument();
        }

        // Рисование ломаной по заданным точкам
        private void DrawLineStrip(List<Point3D> points)
        {
            // Each world vertex is projected to screen coordinates and its Z is zeroed, so the
            // strip is drawn flat in screen space over the scene.
            var vector = new List<Point3D>();

            foreach (var vertex3d in points)
            {
                var vertexScalingCoeff = _viewportLayout.WorldToScreen(vertex3d);
                vertexScalingCoeff.Z = 0;
                vector.Add(vertexScalingCoeff);
            }

            _viewportLayout.renderContext.DrawLineStrip(vector.ToArray());
        }

        // Наложение вершин на трубопровод
        public override void DrawOverlay(Point3D mouseLocation)
        {
            if (!_is_draw_overlay || _viewportLayout == null) return;
            CrossDrawing(mouseLocation);
            // Overlay lines are drawn 5 units wide.
            const float pipelineWidth = 5.0f;
            _viewportLayout.renderContext.SetLineSize(pipelineWidth, true, false);

            // Fixed segments need at least two vertices; the segment from the last vertex to the
            // cursor needs one, so with no vertices only the cross and length label are drawn.
            if (_vertices.Count > 1)
                DrawLineStrip(_vertices);

            if (_vertices.Count > 0)
                DrawLineStrip(new List<Point3D> { _vertices[_vertices.Count - 1], mouseLocation });

            DrawLabelLength(mouseLocation, _vertices, false);
        }
        
        // Левая кнопка мыши добавляет вершину либо завершает трубопровод на аппарате или станции,
        //  правая кнопка завершает создание трубопровода
        public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
        {
            if (!_is_draw_overlay || _viewportLayout == null) return;

            if (ChangedButton == MouseButton.Left)
            {
                // Получение позиции курсора мыши
                var mousePos = _viewportLayout.GetMousePosition(mouseArgs).ConvertPoint();
                
                // A negative index means no entity is under the cursor.
                var selectedEntityNum = _viewportLayout.GetEntityUnderMouseCursor(mousePos, true);
                // Snapping to an entity needs an existing start vertex. A click on an entity that
                // is neither a suitable apparatus nor a station adds nothing, because the
                // free-point branch below is skipped.
                if (selectedEntityNum >= 0 && _vertices.Count > 0)
                {
                    var selectedEntity = _viewportLayout.Entities[selectedEntityNum];

                    var techApparate = selectedEntity.EntityData as ITechApparateLiquid;
                    // Flexible connections cannot end a pipeline.
                    if (techApparate != null && !(techApparate is IFlexibleConnection))
                    {
                        var point = selectedEntity.EntityData as IPointObject;
                        // The apparatus must not be the pipeline's own start, so a pipeline cannot
                        // loop back to its source.
                        if (point != null && point != castToParent(_parent_object))
                        {
                            _vertices.Add(point.Location.Clone() as Point3D);

                            // The end vertex is snapped to the apparatus location before creation;
                            // the first created pipeline then becomes the apparatus's parent and
                            // passes it its substance.
                            var objects = CreateObjects();
                            if (objects.FirstOrDefault() is IPipelineLiquid pipeline)
                            {
                                techApparate.Substance = pipeline.Substance;
                                techApparate.setParent(pipeline);
                            }

                            // The created objects are recorded in the model only when it supports
                            // transactions.
                            if (_model is ITransactionModel model) model.SetMemento(objects);

                            IsRepeatInstrument = true;
                            Deactivate();
                            MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                            return;
                        }
                    }

                    // A station under the cursor ends the pipeline at its location and takes the
                    // created pipeline through AcceptPipeline.
                    var stationUnderCoursor = selectedEntity.EntityData as ILiquidStation;
                    if (stationUnderCoursor != null)
                    {
                        _vertices.Add(stationUnderCoursor.Location.Clone() as Point3D);

                        var objects = CreateObjects();
                        if (objects.Count > 0 && objects[0] is IPipelineLiquid pipeline)
                        {
                            stationUnderCoursor.AcceptPipeline(pipeline);
                        }

                        if (_model is ITransactionModel model) model.SetMemento(objects);

                        IsRepeatInstrument = true;
                        Deactivate();
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                        return;
                    }
                }
                else if (_vertices.Count == 0 || Point3D.Distance(_vertices.Last(),mouseLocation) > 0.01)
                {
                    // A free click adds a vertex unless it lies within 0.01 of the last one; with
                    // the last vertex at (0,0,0), a click at (0.005,0,0) is ignored, which avoids
                    // zero-length segments.
                    _vertices.Add(mouseLocation);
                }
            }
            else if (ChangedButton == MouseButton.Right)
            {
                // A right click creates objects only when there are at least two vertices and the
                // start still passes castToParent; in every case the tool then stops without
                // repeating.
                if (_vertices.Count > 1)
                {
                    var parent = castToParent(_parent_object);
                    if (parent != null)
                    {
                        var objects = CreateObjects();
                        // Objects finished by a right click are parented to the start object, not
                        // to anything under the cursor.
                        objects.ForEach(x => x.setParent(parent));
                        (_model as ITransactionModel)?.SetMemento(objects);
                    }
                }

                IsRepeatInstrument = false;
                Deactivate();
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
            }
        }

        public override void OnMouseMove(MouseEventArgs mouseArgs, Point3D mouseLocation)
        {
            var mousePos = _viewportLayout.GetMousePosition(mouseArgs).ConvertPoint();

            // The viewport is invalidated only when the cursor is over empty space.
            var entitiesUnderCursor = _viewportLayout.GetAllEntitiesUnderMouseCursor(mousePos, true);
            if (entitiesUnderCursor.Length == 0)
                _viewportLayout.Invalidate();
        }

        /// <summary>
        /// The start object captured in Activate.
        /// </summary>
        private IObject _parent_object;

        /// <summary>
        /// Vertices of the pipeline being drawn, in world coordinates; the first one is normally
        /// the start object's location.
        /// </summary>
        private List<Point3D> _vertices = new List<Point3D>();
    }
}
