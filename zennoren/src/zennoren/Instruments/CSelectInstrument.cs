/*
 * Default viewport tool that selects objects with a rubber-band rectangle. A left press stores the
 * screen start point, moves update the current point and repaint, DrawOverlay outlines the
 * rectangle, and the left release collects the objects inside it and makes them the cursor
 * selection: one object switches the map to it, several go into a group object. The two nullable
 * points are the only drag state, and clearing _start_point ends the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using telrara.Objects;
using devDept.Geometry;
using zennoren.BaseClasses.Graphic;
using System.Windows.Input;
using System.Windows.Forms;
using telrara.Buses;
using telrara.Instruments;
using telrara.Data;
using System.Drawing;
using System.Windows;
using telrara.Executors;
using zennoren.BaseClasses;
using devDept.Eyeshot;

namespace zennoren.Instruments
{
    public class CSelectInstrument : CGraphicPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            // Stays enabled: setEnabled below ignores every request, so cursor checks never
            // disable this tool.
            _isEnabled = true;
            setToolTip("SelectObject");
        }

        /// <summary>
        /// Screen positions in the viewport; both must be set for the overlay to draw, and
        /// _start_point alone marks a drag in progress.
        /// </summary>
        private System.Windows.Point? _start_point = null, _current_point = null;

        protected override void Deactivate()
        {
            _start_point = null;
            base.Deactivate();
        }

        public override void setEnabled(bool isEnabled)
        { }

        public override bool IsDefaultInstrument => true;

        public override void OnMouseUp(System.Windows.Input.MouseEventArgs mouseArgs, System.Windows.Input.MouseButton ChangedButton, Point3D mouseLocation)
        {
            if (_start_point.HasValue && ChangedButton == MouseButton.Left)
            {
                var result = GetObjectsInRect(_start_point.Value, _viewportLayout.GetMousePosition(mouseArgs), false);
                // With exactly Ctrl held and no other modifier, the result becomes the symmetric
                // difference with the current selection: a rectangle hitting A and B while the
                // group holds B and C gives A and C.
                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    var currents = new List<IObject>();
                    var groupObject = getCurrentObject() as CGroupObject;
                    if (groupObject != null)
                    {
                        currents.AddRange(groupObject.getObjects());
                    }
                    else
                    {
                        if (getCurrentObject() != null)
                            currents.Add(getCurrentObject());
                    }
                    foreach (var current in currents)
                    {
                        if (result.Contains(current))
                        {
                            result.Remove(current);
                        }
                        else
                        {
                            result.Add(current);
                        }
                    }
                }

                // An empty result leaves the selection as it was.
                if (result.Count != 0)
                {
                    if (result.Count == 1)
                    {
                        // A single object is handed over by query rather than wrapped in a group.
                        var switchQuery = new CQuery((int)CQueryType.SWITCH_MAP_TO_SINGLE_MAP);
                        switchQuery.setParameter("Object", result[0]);
                        MessageBus.sendQuery(switchQuery);
                    }
                    else
                    {
                        var tmpCurrentObject = getCurrentObject();

                        CGroupObject groupObject = null;
                        if (tmpCurrentObject is CGroupObject)
                        {
                            groupObject = tmpCurrentObject as CGroupObject;
                        }

                        // An existing group is refilled in place; only a new group has to be
                        // installed as the cursor object.
                        var needUpdateCursor = false;
                        if (groupObject == null)
                        {
                            groupObject = new CGroupObject();
                            needUpdateCursor = true;
                        }
                        groupObject.clear();
                        foreach (var r in result)
                        {
                            groupObject.addObject(r, false);
                        }

                        groupObject.Update();

                        if (needUpdateCursor)
                            _model.Cursor.Object = groupObject;
                    }
                }
            }

            // Any release ends the drag and repaints, which removes the rectangle from the
            // overlay.
            _start_point = null;
            _viewportLayout.Invalidate();
        }

        public override void OnDoubleClick(MouseButton button, Point3D mouseLocation)
        {
            // A double click cancels a pending rectangle.
            _start_point = null;
        }

        protected void SnapToGrid(Point3D point)
        {
            // Passes the point to grid snapping with the viewport grid step only when snapping is
            // on in the graphic settings.
            if (CGraphicSettings.SnapToGrid)
                zennoren.Utils.SnapToGrid(point, _viewportLayout.GetGrid().Step);
        }

        public override void DrawOverlay(Point3D mouseLocation)
        {
            if (!_start_point.HasValue || !_current_point.HasValue) return;

            var drawingEnd = _current_point.Value;

            devDept.Eyeshot.EnvironmentBase eb = _viewportLayout;

            // Screen Y grows downward while the render context's grows upward, so Y is flipped:
            // with ActualHeight 600, a mouse Y of 100 becomes 500.
            Point3D start_point = new Point3D(_start_point.Value.X, _viewportLayout.ActualHeight - _start_point.Value.Y, 0);
            Point3D end_point = new Point3D(drawingEnd.X, _viewportLayout.ActualHeight - drawingEnd.Y, 0);

            eb.renderContext.SetLineSize(1f, true, false);
            // Five points close the outline by returning to the start corner.
            DrawLineStripScreen(new List<Point3D> {start_point, new Point3D(start_point.X, end_point.Y, 0), end_point ,
	            new Point3D(end_point.X, start_point.Y, 0), start_point });
        }

        public override void OnMouseDown(
            System.Windows.Input.MouseEventArgs mouseArgs,
            MouseButton ChangedButton, Point3D mouseLocation)
        {
            if (ChangedButton == MouseButton.Left)
            {
                _start_point = _viewportLayout.GetMousePosition(mouseArgs);
                _current_point = _start_point;
            }
        }

        public override void OnMouseMove(
            System.Windows.Input.MouseEventArgs mouseArgs,
            Point3D mouseLocation)
        {
            if (_start_point.HasValue)
            {
                _current_point = _viewportLayout.GetMousePosition(mouseArgs);
                _viewportLayout.Invalidate();
            }
        }
    }
}
