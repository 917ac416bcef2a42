/*
 * Base for instruments that act in the Eyeshot viewport and mirror their active state on a WPF
 * ToggleButton. linkWithControl keeps the first Model it receives as the viewport, hands every
 * other control to the base class, and caches the base's linked button as a ToggleButton. select
 * reads that toggle: when it is unchecked the instrument deactivates, otherwise
 * OnSelectInstrument(true) is raised and Activate runs, and Escape leads to Cancel. The draw
 * helpers project world points to the screen and draw on the viewport's render context. Static
 * helpers set the visibility of entities tied to an object and collect objects under a screen
 * rectangle or point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using telrara.Buses;
using telrara.Executors;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;

namespace zennoren.Instruments
{
	public abstract class CGraphicPushButtonInstrument : CPushButtonInstrument, IGraphicObjectInstrument
	{
		public static Point3D UnsnappedPoint;

		public event SelectInstrumentHandler OnSelectInstrument;
		public event GetSelectedInstrumentHandler GetSelectedInstrumentEvent;
		public bool IsClickSelectionAppend { get; set; }
        /// <summary>
        /// Set only by linkWithControl; the draw helpers and the instance GetObjectsInRect use it
        /// without a null check, so the viewport must be linked before they are called.
        /// </summary>
        protected devDept.Eyeshot.Model _viewportLayout;
        /// <summary>
        /// Null when the linked button is not a ToggleButton; then select always activates and
        /// Cancel always deactivates.
        /// </summary>
        protected ToggleButton _linkedToggleButton;
        #region Initialization

        public override void initialize()
        {
            base.initialize();
            setCheckCursor(true);

            addComponentName("viewportLayout1");
        }

        public override void linkWithControl(object control)
        {
            // Only the first Model is kept, and the early return stops it from reaching the base
            // class; after that every control, including another Model, goes to
            // base.linkWithControl.
            if (_viewportLayout == null)
            {
                var viewport = control as devDept.Eyeshot.Model;
				if (viewport != null)
				{
					_viewportLayout = viewport;
					return;
				}
			}

            base.linkWithControl(control);

            // Re-read after each base link; the as cast leaves null for a plain button.
            _linkedToggleButton = _linkedButton as ToggleButton;

        }
        #endregion
        public override bool isCreatable()
        {
            return true;
        }
        public override void select()
        {
            // An unchecked toggle, with null counted as unchecked, turns the instrument off here
            // and returns before the true event is raised.
            if (_linkedToggleButton != null)
            {
                var isChecked = _linkedToggleButton.IsChecked;
                if (!isChecked.GetValueOrDefault(false))
                {
                    Deactivate();
                    return;
                }
            }

            OnSelectInstrument?.Invoke(this, true);
            Activate();
        }
        protected virtual void Activate()
        {
            if (_linkedToggleButton != null)
            {
                var isChecked = _linkedToggleButton.IsChecked;
                // Writes IsChecked only when it is not already true, so a checked button is left
                // untouched.
                if (!isChecked.GetValueOrDefault(false))
                {
					_linkedToggleButton.IsChecked = (bool?)true;
				}
			}
        }
        public bool IsToggleButtonChecked()
        {
            if (_linkedToggleButton != null)
			{
				return _linkedToggleButton.IsChecked.GetValueOrDefault(false);
			}
			return false;
        }
        protected virtual void Deactivate()
        {
            // The order is: uncheck the button, raise OnSelectInstrument with false, then
            // broadcast INSTRUMENT_DEACTIVATED with no payload.
            if (_linkedToggleButton != null)
            {
                var isChecked = _linkedToggleButton.IsChecked;
                if (isChecked.GetValueOrDefault(false))
                {
					_linkedToggleButton.IsChecked = (bool?)false;
                }
            }

            OnSelectInstrument?.Invoke(this, false);
			MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.INSTRUMENT_DEACTIVATED, null);
        }
        public virtual void Cancel()
        {
            // With a toggle, only a checked one is deactivated, so pressing Escape again on an
            // unchecked button does nothing; without a toggle, Deactivate always runs.
            if (_linkedToggleButton == null || _linkedToggleButton.IsChecked.GetValueOrDefault(false))
            {
				Deactivate();
			}
        }
        public virtual bool IsDefaultInstrument
        {
            get { return false; }
        }
        /// <summary>
        /// Отобразить маркеры (точки) на определенных локациях
        /// </summary>
        /// <param name="points">координаты точек</param>
        /// <param name="R">толщина точек</param>
        public void DrawMarker(List<Point3D> points, double R)
		{
			//переводим конкретные точки из мировых 3д координат в экранный 2д (будет работать в 3д)
			var pts = Utils.WorldToScreen(_viewportLayout, points);
            var rc = _viewportLayout.renderContext;
            rc.SetPointSize((float)R, true, false);
            rc.DrawPoints(pts.ToArray());
        }
        public void DrawColorMarker(List<Point3D> points, System.Drawing.Color color, double R)
        {
            var pts = Utils.WorldToScreen(_viewportLayout, points);
            var rc = _viewportLayout.renderContext;
            rc.SetPointSize((float)R, true, false);
            // The wireframe color is set before DrawPoints so that the markers are drawn in this
            // color.
            rc.SetColorWireframe(color, false);
            rc.DrawPoints(pts.ToArray());
        }
        public void DrawLineLoop(List<Point3D> points)
        {
            var pts = Utils.WorldToScreen(_viewportLayout, points);
            _viewportLayout.renderContext.DrawLineLoop(pts.ToArray());
        }
        public void DrawLineStripWorld(List<Point3D> world_points)
        {
            // Projects once and delegates, so DrawLineStripScreen must receive points that are
            // already in screen coordinates.
            var pts = Utils.WorldToScreen(_viewportLayout, world_points);
            DrawLineStripScreen(pts);
        }
        public void DrawLineStripScreen(List<Point3D> screen_points)
        {
            _viewportLayout.renderContext.DrawLineStrip(screen_points.ToArray());
        }
        #region mouse events handler
        public virtual void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancel();

                e.Handled = true;
            }
        }
        public virtual void OnMouseUp(System.Windows.Input.MouseEventArgs mouseArgs, System.Windows.Input.MouseButton ChangedButton, Point3D mouseLocation)
        { }
        public virtual void OnDoubleClick(System.Windows.Input.MouseButton button, Point3D mouseLocation)
        { }
        public virtual void OnMouseDown(System.Windows.Input.MouseEventArgs mouseArgs, System.Windows.Input.MouseButton ChangedButton, Point3D mouseLocation)
        { }
        public virtual void OnMouseMove(System.Windows.Input.MouseEventArgs mouseArgs, Point3D mouseLocation)
        { }
        #endregion

		public virtual void DrawOverlay(Point3D mouseLocation)
        { }
        public static void SetVisibleEntities(devDept.Eyeshot.Model viewportLayout, Object obj, bool visible)
        {
			if (obj == null)
            {
                return;
            }
            foreach (devDept.Eyeshot.Entities.Entity block in viewportLayout.Entities)
            {
                // The match is by reference, because both sides are typed as object.
                if (block.EntityData == obj)
                {
					// For a block reference whose block the helper resolves, the inner entities
					// change visibility while the reference keeps its own Visible value; any other
					// matching entity is switched directly.
					if (block is devDept.Eyeshot.Entities.BlockReference && EyeShotEntityHelper.TryGetValue((devDept.Eyeshot.Entities.BlockReference)block, out var bl))
					{
						foreach (devDept.Eyeshot.Entities.Entity ent in bl.Entities)
						{
							// Inner entities whose data equals the string 3DMODEL keep their
							// current visibility.
							if (ent.EntityData == null || !ent.EntityData.Equals("3DMODEL"))
							{
								ent.Visible = visible;
							}
						}
					}
					else
						block.Visible = visible;
                }
            }
        }
        public List<IObject> GetObjectsInRect(Point screen_rect_point1, Point screen_rect_point2, bool is_crossing)
        {
            return GetObjectsInRect(_viewportLayout, screen_rect_point1, screen_rect_point2, is_crossing);
        }
        public static List<IObject> GetObjectsInRect(devDept.Eyeshot.Model viewportLayout, Point screen_rect_point1, Point screen_rect_point2, bool is_crossing)
        {
            var result = new List<IObject>();
            // The rectangle pick runs only when both spans exceed one pixel; for example, (10,10)
            // and (11,40) span 1 in X, so only the point pick below is tried.
            if (Math.Abs(screen_rect_point1.X - screen_rect_point2.X) > 1 && Math.Abs(screen_rect_point1.Y - screen_rect_point2.Y) > 1)
            {
                // Coordinates are truncated to int and normalized, so drag direction does not
                // matter: (50,80) and (20,30) give x 20, y 30, width 30, height 50.
                int minX = (int)Math.Min(screen_rect_point1.X, screen_rect_point2.X);
                int maxX = (int)Math.Max(screen_rect_point1.X, screen_rect_point2.X);
                int minY = (int)Math.Min(screen_rect_point1.Y, screen_rect_point2.Y);
                int maxY = (int)Math.Max(screen_rect_point1.Y, screen_rect_point2.Y);
                var rect = new System.Drawing.Rectangle(minX, minY, maxX - minX, maxY - minY);
                int[] entIdxs;
                // Crossing mode takes entities that touch the rectangle; otherwise only those
                // fully inside it are taken.
                if (is_crossing)
                    entIdxs = viewportLayout.GetAllCrossingEntities(rect, true);
                else
                    entIdxs = viewportLayout.GetAllEnclosedEntities(rect);
                foreach (int entIdx in entIdxs)
                {
					var ent = viewportLayout.Entities[entIdx];
                    // Entities without IObject data are skipped, and an object shared by several
                    // entities is added once for each of them.
                    if (ent != null && ent.EntityData != null)
                    {
                        var obj = ent.EntityData as IObject;
                        if (obj != null)
						{
							result.Add(obj);
						}
					}
                }
            }
			// Fallback for a click or an empty rectangle result: only the entity under the first
			// point is picked, so at most one object is returned.
			if (result.Count == 0)
            {
                var ent_idx = viewportLayout.GetEntityUnderMouseCursor(new System.Drawing.Point((int)screen_rect_point1.X, (int)screen_rect_point1.Y), true);
                // A negative index means nothing is under the point, and the list stays empty.
                if (ent_idx >= 0)
                {
                    var ent = viewportLayout.Entities[ent_idx];
                    if (ent != null && ent.EntityData != null)
                    {
                        var obj = ent.EntityData as IObject;
						if (obj != null)
						{
							result.Add(obj);
						}
                    }
                }
            }

            return result;
        }
    }
}
