/*
 * Tools that create objects by drawing in an Eyeshot viewport. The abstract base drives selection:
 * through its events it asks whether the tool may be picked, and it cancels the tool on Escape.
 * The drawable layer links the viewport, gives created objects a default substance and selects
 * their entities. It also draws a cross cursor and length labels, and decides whether the tool
 * repeats. The loop tool collects left-clicked vertices, draws them as a closed outline and
 * finishes on a right click. Deactivate then creates the objects in one transaction, and the
 * afterObjectCreate hook writes the vertices into a created polyline.
 */
using System.Windows.Input;
using telrara.Instruments;
using zennoren.BaseClasses;
using telrara.Buses;
using telrara.Objects;
using telrara.Model;
using telrara.Executors;
using System.Linq;
using System.Collections.Generic;
using zennoren.Objects;
using telrara.Helpers;
using zennoren.Objects.Properties;
using System.Windows;
using System;
using zennoren.BaseClasses.Graphic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using System.Drawing;

namespace zennoren.Instruments
{
    public abstract class CGraphicCreateObjectInstrument : CCreateObjectInstrument, IGraphicObjectInstrument
    {
        public abstract void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation);
        public abstract void DrawOverlay(Point3D mouseLocation);
        public bool IsClickSelectionAppend {
            get; set;} 
            = false;

        public event SelectInstrumentHandler OnSelectInstrument;
        public event GetSelectedInstrumentHandler GetSelectedInstrumentEvent;

        /// <summary>
        /// With a subscriber, selection is announced first and withdrawn if findParent finds no
        /// parent, and Activate is then skipped. With no subscriber, Activate always runs.
        /// </summary>
        public override void select()
        {
            if (OnSelectInstrument != null)
            {
                OnSelectInstrument(this, true);
                if (findParent() == null)
                {
                    OnSelectInstrument(this, false);
                    return;
                }
            }
            Activate();
        }

        /// <summary>
        /// Checks the linked toggle button, turns the config flag "IsRiskVisible" off and asks the
        /// viewport to update its selected entity.
        /// </summary>
        protected virtual void Activate()
        {
            var tbutton = _linkedButton as System.Windows.Controls.Primitives.ToggleButton;
            if(tbutton != null) tbutton.IsChecked = true;
            ConfigBus.setParameter("IsRiskVisible", false);
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, null);
        }

        protected virtual void Deactivate()
        {
            var tbutton = _linkedButton as System.Windows.Controls.Primitives.ToggleButton;
            if(tbutton != null) tbutton.IsChecked = false;
            // Raises OnSelectInstrument only when it has a subscriber, as select does.
            if (OnSelectInstrument != null)
                OnSelectInstrument(this, false);
        }

        public bool IsDefaultInstrument => false;

        /// <summary>
        /// Subclasses extend this, and the loop tool's Deactivate override is reached through here.
        /// </summary>
        public virtual void Cancel()
        {
            Deactivate();
        }
        /// <summary>
        /// After cancelling, the viewport is invalidated so the overlay left by the tool is redrawn
        /// away.
        /// </summary>
        public virtual void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancel();
                e.Handled = true;
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE);
            }
        }

        public virtual void OnDoubleClick(MouseButton button, Point3D mouseLocaton)
        {
        }

        public virtual void OnMouseDown(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
        {
        }

        public virtual void OnMouseMove(MouseEventArgs mouseArgs, Point3D mouseLocation)
        {
        }

        /// <summary>
        /// Returns null when nobody handles GetSelectedInstrumentEvent.
        /// </summary>
        protected IGraphicObjectInstrument GetSelectedGraphicInstrument()
        {
            if (GetSelectedInstrumentEvent != null) return GetSelectedInstrumentEvent();
            return null;
        }
    }

    /// <summary>
    /// Vertices are world points added by left clicks. A right click finishes the outline, and an
    /// object is created only from three or more vertices.
    /// </summary>
    public abstract class CZennoRenLoopCCWCreateObjectInstrument : CZennoRenDrawableCreateObjectInstrument
    {
        protected List<Point3D> _vertices = new List<Point3D>();

        /// <summary>
        /// Sums (x1 − x0)·(y1 + y0) over every edge, closing back to the first point. For the
        /// square (0,0),(1,0),(1,1),(0,1) only the edge (1,1)→(0,1) counts, giving −2, so the
        /// result is true. An empty list sums to 0 and gives false.
        /// </summary>
        private static bool IsPolygonWindingCCW(List<Point3D> Points)//ccw - counter-clock wise
        {
            double sum = 0.0;
            int cnt = Points.Count;
            for (var i = 0; i < cnt; i++)
            {
                var point0 = Points[i];
                var point1 = Points[(i + 1) % cnt];
                sum += (point1.X - point0.X) * (point1.Y + point0.Y);
            }
            return sum < 0;
        }

        /// <summary>
        /// Clears vertices left from an earlier run, turns the overlay on and reads the outline
        /// colour from "EditVertexWireframeColor", with orange as the default.
        /// </summary>
        protected override void Activate()
        {
            base.Activate();
            _vertices.Clear();
            _is_draw_overlay = true;
            _wireframeColor =
                Color.FromArgb(ConfigBus.getParameter<int>("EditVertexWireframeColor",
                    Color.Orange.ToArgb()));
        }

        /// <summary>
        /// Objects are built only when there are at least three vertices and the model supports
        /// transactions. RepeatInstrument runs in every case.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();
            _is_draw_overlay = false;
            if (_vertices.Count > 2)
            {
                var model = _model as telrara.Model.ITransactionModel;
                if (model != null)
                {
                    using (CStartTransactionModel.Transaction(model))
                    {
                        var objects = CreateObjects();
                        // A created zone triggers DELETE_TEMP_ENTITY. Any other non-empty result
                        // only invalidates the viewport.
                        var zone = objects.Find(obj => obj is zennoren.BaseClasses.Zones.IZone) as zennoren.BaseClasses.Zones.IZone;
                        if (zone != null)
                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.DELETE_TEMP_ENTITY);
                        else if (objects.Count > 0)
                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE);

                        // This must come before _vertices.Clear, since it reads the vertices to
                        // find the centre.
                        Move3DModelToCenter(objects);
                        
                        _vertices.Clear();
                        model.SetMemento(objects);
                        CheckNewObjectCorrect(objects);
                    }
                }
            }
            RepeatInstrument();
        }

        /// <summary>
        /// Takes the XY bounding box of the vertices and writes its centre, with Z set to 0, into
        /// each object's "Location3DModel" when that property is a CPoint3DProperty. For example,
        /// (0,0),(4,0),(4,2) gives (2,1,0). It needs at least one vertex.
        /// </summary>
        private void Move3DModelToCenter(List<IObject> objects)
        {
            double minX = _vertices[0].X, maxX = _vertices[0].X;
            double minY = _vertices[0].Y, maxY = _vertices[0].Y;
            foreach (var point in _vertices)
            {
                minX = Math.Min(minX, point.X);
                maxX = Math.Max(maxX, point.X);
                minY = Math.Min(minY, point.Y);
                maxY = Math.Max(maxY, point.Y);
            }
            var currentCenter3D = new Point3D((minX + maxX) / 2, (minY + maxY) / 2, 0);
            foreach (var obj in objects)
            {
                if (obj.getProperty("Location3DModel") is zennoren.Objects.Properties.CPoint3DProperty property)
                {
                    property.setValue(currentCenter3D);
                }
            }
        }

        /// <summary>
        /// Clearing first means the Deactivate reached through base.Cancel finds fewer than three
        /// vertices and creates nothing.
        /// </summary>
        public override void Cancel()
        {
            _vertices.Clear();
            base.Cancel();
        }

        /// <summary>
        /// Points are converted to screen coordinates before drawing a closed loop in the current
        /// wireframe colour.
        /// </summary>
        private void DrawLineLoop(List<Point3D> points)
        {
            var pts = Utils.WorldToScreen(_viewportLayout, points);
            _viewportLayout.renderContext.SetColorWireframe(_wireframeColor, false);
            _viewportLayout.renderContext.DrawLineLoop(pts.ToArray()); 
        }

        /// <summary>
        /// Draws the cross, then the closed outline once there are two vertices, then a rubber-band
        /// segment from the last vertex to the cursor, then the length label.
        /// </summary>
        public override void DrawOverlay(Point3D mouseLocation)
        {
            if (!_is_draw_overlay || _viewportLayout == null) return;
            CrossDrawing(mouseLocation);
            var renderContext = _viewportLayout.renderContext;
            renderContext.SetLineSize(5, true, false);
            if (_vertices.Count > 1) DrawLineLoop(_vertices);
            if (_vertices.Count > 0) DrawLineLoop(new List<Point3D> { _vertices[_vertices.Count - 1], mouseLocation });
            DrawLabelLength(mouseLocation, _vertices, true);
        }

        /// <summary>
        /// Does nothing unless the tool is active and linked to a viewport.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
        {
            if (!_is_draw_overlay || _viewportLayout == null) return;
            if (ChangedButton == MouseButton.Left) {
                // A click within 0.01 of the last vertex is ignored, so repeated clicks on one
                // spot add no duplicate point.
                if (_vertices.Count == 0 || Point3D.Distance(_vertices[_vertices.Count - 1], mouseLocation) > 0.01)
                    _vertices.Add(mouseLocation);
            } else if (ChangedButton == MouseButton.Right) {
                // The tool repeats only if drawing had started. RepeatInstrument and
                // CheckNewObjectCorrect both read this flag.
                IsRepeatInstrument = _vertices.Count > 0;
                Deactivate(); 
            }
            
        }

        /// <summary>
        /// Does not call the base version, so loop objects are not moved to the mouse position.
        /// </summary>
        protected override void afterObjectCreate(IObject obj)
        {
            if (!_CreatingCancelled)
            {
                if (obj is IPolylineObject polyline)
                {
                    // Vertices are oriented by their screen positions and reversed in place when
                    // not counter-clockwise. Z is zeroed, and a copy is assigned with
                    // notifications off so UpdateEntities rebuilds the entities just once.
                    if (!IsPolygonWindingCCW(Utils.WorldToScreen(_viewportLayout, _vertices))) _vertices.Reverse();
                    _vertices.ForEach(p => p.Z = 0);
                    polyline.IsChangeNotificationEnabled = false;
                    polyline.Vertices = new List<Point3D>(_vertices);
                    polyline.IsChangeNotificationEnabled = true;
                    polyline.UpdateEntities();
                }
            }
        }
    }

    /// <summary>
    /// Adds the Eyeshot viewport, overlay state, a default substance for created objects and repeat
    /// handling for creation tools.
    /// </summary>
    public abstract class CZennoRenDrawableCreateObjectInstrument : CGraphicCreateObjectInstrument
    {
        protected Entity _entity = null;
        protected devDept.Eyeshot.Model _viewportLayout = null;
        protected bool _is_draw_overlay = false;
        protected Color _wireframeColor = Color.Black;

        /// <summary>
        /// Read by RepeatInstrument and CheckNewObjectCorrect, and reset by Cancel.
        /// </summary>
        private bool _repeat_instrument = false;
        /// <summary>
        /// Повторять инструмент после прерывания создания объекта
        /// </summary>
        public bool IsRepeatInstrument
        {
            get => _repeat_instrument;
            set => _repeat_instrument = value;
        }

        /// <summary>
        /// Adds "viewportLayout1" to the requested components; linkWithControl keeps it when it
        /// arrives as an Eyeshot Model.
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            addComponentName("viewportLayout1");
        }

        /// <summary>
        /// Any other control is passed on to the base class.
        /// </summary>
        public override void linkWithControl(object control)
        {
            if (control is devDept.Eyeshot.Model)
            {
                _viewportLayout = control as devDept.Eyeshot.Model;
            }
            else
            {
                base.linkWithControl(control);
            }
        }

        /// <summary>
        /// Expects linkWithControl to have set _viewportLayout. The repeat flag is cleared before
        /// base.Cancel, so a RepeatInstrument reached from Deactivate takes its TEMP_ENTITY_DELETED
        /// branch.
        /// </summary>
        public override void Cancel()
        {
            _viewportLayout.ActionMode = devDept.Eyeshot.actionType.None;
            _repeat_instrument = false;
            base.Cancel();
        }

        /// <summary>
        /// Deletes without a dialog, with undo locked, and then invalidates the viewport.
        /// </summary>
        protected void DeleteObject(IObject obj)
        {
            CQuery query = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT, "Object", obj);
            query.setParameter("IsShowQueryDialog", false);
            query.setParameter("IsChangeCursorAfterDeleting", true);
            query.setParameter("IsLockUndo", true);
            MessageBus.sendQuery(query);

            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE);
        }
        /// <summary>
        /// Добавляем объектам вещество по умолчанию
        /// </summary>
        protected override List<IObject> CreateObjects()
        {
            var objects = base.CreateObjects();
            foreach (IObject obj in new List<IObject>(objects))
            {
                if (obj is IObjectWithSetSubstance objectWithSetSubstance)
                {
                    objectWithSetSubstance.CreateDefaultSubstance();
                }
            }
            
            foreach (IObject obj in objects)
            {
                if (obj is IGraphicObject)
                {
                    ((IGraphicObject)obj).UpdateEntities();

                    devDept.Eyeshot.Entities.Entity entity = ((IGraphicObject)obj).GetEntity();
                    if (entity != null)
                    {
                        entity.Selected = true;
                        _viewportLayout.Invalidate();
                    }
                }
            }
            return objects;
        }
        
        /// <summary>
        /// Projects the mouse position onto the XY plane. The success flag from ScreenToPlane is
        /// not checked, and the point is returned either way.
        /// </summary>
        protected Point3D GetMouseCurrentPosition()
        {
            var mousePosition = Mouse.GetPosition(_viewportLayout);
            bool flag =_viewportLayout.ScreenToPlane(new System.Drawing.Point((int)mousePosition.X, (int)mousePosition.Y),
             Plane.XY, 
             out Point3D point);
            return point;
        }
        
        /// <summary>
        /// Snaps the point in place to the grid step when grid snapping is on.
        /// </summary>
        protected Point3D GetMouseCurrentPositionSnapped()
        {
            var pt = GetMouseCurrentPosition();
            if (pt != null)
            {
                if (CGraphicSettings.SnapToGrid) Utils.SnapToGrid(pt, _viewportLayout.GetGrid().Step);
            }
            return pt;
        }

        /// <summary>
        /// Only X and Y of a point object follow the mouse. The viewport is invalidated for every
        /// object, graphic or not.
        /// </summary>
        protected void LocateObjectToMousePosition(IObject obj)
        {
            if (obj is IPointObject point_object)
            {
                var pt = GetMouseCurrentPositionSnapped();
                if (pt != null)
                {
                    point_object.Location.X = pt.X;
                    point_object.Location.Y = pt.Y;
                }
            }
            if (obj is IGraphicObject graphic_obj) graphic_obj.UpdateEntities();
                _viewportLayout.Invalidate();
        }
        
        /// <summary>
        /// The default hook places a newly created object at the snapped mouse position.
        /// </summary>
        protected override void afterObjectCreate(IObject obj)
        {
            LocateObjectToMousePosition(obj);
        }

        /// <summary>
        /// Skipped in pick-selection mode. Each arm is found by projecting a world offset of 80/20
        /// = 4 units, along X and then along Y, only to get a screen direction. The arm then
        /// reaches 16 pixels to either side of the cursor, so the cross is 32 pixels wide on screen
        /// whatever the zoom.
        /// </summary>
        protected void CrossDrawing(Point3D current)
        {
            if (_viewportLayout.ActionMode == devDept.Eyeshot.actionType.SelectVisibleByPick) return;
            // Размеры рисуемого символа
            Point3D delta_x = new Point3D(0, 0, 0);
            Point3D delta_y = new Point3D(80, 0, 0);
            Point3D delta_z = new Point3D(0, 80, 0);

            var renderContext = _viewportLayout.renderContext;
            renderContext.SetLineSize(3, true, false);

            List<Point3D> pts = new List<Point3D>();

            // Стрелки X
            Point3D coordx1 = _viewportLayout.WorldToScreen(current);
            Point3D coordx2 =
                _viewportLayout.WorldToScreen(current.X - (delta_y.X - delta_x.X) / 20.0, current.Y,
                    current.Z);
            Vector3D vector_x_1 = new Vector3D(coordx2, coordx1);
            vector_x_1.Normalize();
            coordx2 = coordx1 + vector_x_1 * 16;
            Point3D coordx3 = coordx1 - vector_x_1 * 16;

            pts.Add(coordx2);
            pts.Add(coordx3);

            // Стрелки Y
            Point3D coordy2 = _viewportLayout.WorldToScreen(current.X,current.Y - (delta_z.Y - delta_x.Y) / 20.0, current.Z - (delta_z.Z - delta_x.Z) / 20.0);
            Vector3D vector_y_1 = new Vector3D(coordy2, coordx1);
            vector_y_1.Normalize();
            coordy2 = coordx1 + vector_y_1 * 16;
            Point3D coordy3 = coordx1 - vector_y_1 * 16;

            pts.Add(coordy2);
            pts.Add(coordy3);

            //Обнуление координат для нормальной отрисовки в 2D
            for (int i = 0; i < pts.Count; i++)
            {
                pts[i].Z = 0;
            }
            
            renderContext.SetColorWireframe(_wireframeColor, false);
            renderContext.DrawLines(pts.ToArray());
            
        }

        /// <summary>
        /// "Длина" is the distance from the last vertex to the cursor. For a strip of three or more
        /// vertices, the perimeter is the closed outline without the cursor segment:
        /// (0,0),(3,0),(3,4) with the cursor at (3,5) gives 1.00 / 12.00. Otherwise the total adds
        /// the segment to the chain: (0,0),(3,0) with the cursor at (3,4) gives 4.00 / 7.00.
        /// </summary>
        protected void DrawLabelLength(Point3D mouseLocation, List<Point3D> vertices, bool strip = false)
        {
            var renderContext = _viewportLayout.renderContext;
            if (vertices.Count > 0)
            {
                double length = new Vector3D(vertices[vertices.Count - 1], mouseLocation).Length;
                double perimetr = length;
                List<Point3D> pts = new List<Point3D>(vertices);
                if (strip && vertices.Count > 2) //периметр
                {
                    perimetr = 0;
                    pts.Add(pts[0]);
                }
                for (int i = 1; i < pts.Count; i++)
                    perimetr += new Vector3D(pts[i - 1], pts[i]).Length;
                string text = strip && vertices.Count > 2 ? 
                    $"Длина {length:F2} / Периметр {perimetr:F2}" : 
                    $"Длина {length:F2} / Общая длина {perimetr:F2}";
                Font font = new Font(System.Drawing.SystemFonts.CaptionFont.Name, 16, System.Drawing.FontStyle.Regular);
                System.Drawing.Point text_location = new System.Drawing.Point(10, 10);
                
                _viewportLayout.DrawTextOutlined(text_location.X, text_location.Y, text, font, Color.Black, Color.White, 1, System.Drawing.ContentAlignment.BottomLeft);
                EyeShotTextHelper.MarkLines(_viewportLayout, pts);
                EyeShotTextHelper.MarkLines(_viewportLayout, new List<Point3D> { vertices[vertices.Count - 1], mouseLocation });
            }
        }
        
        /// <summary>
        /// Invalidates on every move so the overlay follows the cursor.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs mouseArgs, Point3D mouseLocation)
        {
            _viewportLayout.Invalidate();
            base.OnMouseMove(mouseArgs, mouseLocation);
        }

        /// <summary>
        /// When "IsDisabledIntrumentByEscape" is set and the repeat flag is on, the flag is cleared
        /// and INSTRUMENT_DESELECT is sent with the tool's type name, provided the linked button is
        /// enabled. Otherwise only TEMP_ENTITY_DELETED is sent.
        /// </summary>
        protected void RepeatInstrument()
        {
            if (ConfigBus.getParameter("IsDisabledIntrumentByEscape", false) && IsRepeatInstrument)
            {
                IsRepeatInstrument = false;
                if (_linkedButton is System.Windows.UIElement button && button.IsEnabled)
                {
                    var instrumentName = GetType().Name;
                    MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.INSTRUMENT_DESELECT,instrumentName);
                }
            }
            else
            {
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.TEMP_ENTITY_DELETED);
            }
        }


        /// <summary>
        /// Only the first created object is checked, and only when the tool repeats.
        /// </summary>
        protected void CheckNewObjectCorrect(List<IObject> objects)
        {
            if (IsRepeatInstrument && objects.Count >0)
            {
                CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.CHECK_IS_NEW_OBJECT_CORRECT);
                query.setParameter("Object",objects[0]);
                query.setParameter("MainObject", GetMainObjectCheckCorrect());
                    
                MessageBus.sendQuery(query);
            }
        }

        /// <summary>
        /// Follows factory, then zones manager, then factory zone, and returns null if any step is
        /// missing.
        /// </summary>
        protected virtual IObject GetMainObjectCheckCorrect()
        {
            return _model.getFirstObject<IFactory>()?.getDirectChildCast<zennoren.BaseClasses.Zones.IZonesManager>()?.getDirectChildCast<zennoren.BaseClasses.Zones.IFactoryZone>();
        }
    }
}
