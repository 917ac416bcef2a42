/*
 * Interactive editor for the vertices of the current polyline object that works on a flattened
 * copy of its points and writes them back to the object. Activate hides the object's entities and
 * copies its vertices with Z set to 0; DrawOverlay redraws the copy and highlights what the cursor
 * would do. DeterminateState chooses the mode: near a vertex a double-click deletes it, elsewhere
 * a click on an edge inserts a point, and a press-and-drag on a vertex moves it, committed on
 * mouse-up. OnMouseMove keeps _current on the XY plane and may hand the tool to another polyline
 * under the cursor; right-click commits and deactivates.
 */
using telrara;
using telrara.Buses;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Graphic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using telrara.Helpers;
using telrara.Objects;
using telrara.Model;
using devDept.Eyeshot;
using Environment = devDept.Eyeshot.Environment;

namespace zennoren.Instruments.Graphic.Editing
{
	public class CEditVertexInstrument : CGraphicPushButtonInstrument
	{
		private enum State { DELETE, ADD, EDIT }

		/// <summary>
		/// Pick radius in screen coordinates, used for both vertex hits and edge hits.
		/// </summary>
		private readonly double _R = 10;
	    /// <summary>
	    /// World distance the cursor must move from the press point before a held vertex starts to
	    /// move, so a plain click leaves it in place.
	    /// </summary>
	    private readonly double _EDIT_SENSIVITY = 0.01;
		/// <summary>
		/// Index of the vertex pressed in OnMouseDown, or -1; while it is set, DeterminateState
		/// keeps the current mode.
		/// </summary>
		private int _edit_vertex_index = -1;
		private Point3D last_mouseLocation = new Point3D();

	    private IPolylineObject _object;
		private List<Point3D> _vertices;
		private bool _isLoop;
		private Color _wireframeColor = Color.Black;

		private State _state = State.EDIT;

		private bool _last_click_is_double = false;

		/// <summary>
		/// Set after the first drag commit and cleared only by Deactivate, so later drag commits
		/// skip the memento until then.
		/// </summary>
		private bool _is_need_UpdateEntities = false;
		/// <summary>
		/// Cursor on the XY plane from the last OnMouseMove; every hit test uses it instead of the
		/// handler's own location.
		/// </summary>
		private Point3D _current;

		public override void initialize()
		{
			base.initialize();

			addComponentName("btnDeleteVertex");
			setToolTip("EditVertices");
		}

		public override void onCursorChanged()
		{
			base.onCursorChanged();
			if (_object != null)
				Activate();
		}

		protected override void Activate()
		{
			base.Activate();

			// Restores the previous object's entities first, since Activate is re-entered from
			// onCursorChanged and OnMouseMove without a Deactivate.
			if (_object != null)
				SetVisibleEntities(_viewportLayout, _object, true);

			_object = getCurrentObject() as IPolylineObject;
			if (_object == null || _object is ITank)
			{
				Deactivate();
				return;
			}

			_wireframeColor = Color.FromArgb(ConfigBus.getParameter<int>("EditVertexWireframeColor", Color.Orange.ToArgb()));

			_edit_vertex_index = -1;
			_vertices = new List<Point3D>();
			_isLoop = _object.IsVertexLoop;
			SetVisibleEntities(_viewportLayout, _object, false);

			foreach (var item in _object.Vertices)
			{
				// Cloned so drags change only the working copy until mouse-up writes back.
				var p = item.Clone() as Point3D;
                p.Z = 0;
				_vertices.Add(p);
			}
		}

		protected override void Deactivate()
		{
			// Rebuilds the object's entities; the right-click path nulls _object first so this
			// does not run twice.
			if (_object != null) _object.UpdateEntities();

			_object = null;
			_vertices = null;
			_edit_vertex_index = -1;
			_is_need_UpdateEntities = false;

			base.Deactivate();
		}

		/// <summary>
		/// Returns the index of the point nearest mouseLocation in screen space among those
		/// strictly within R, or -1. Example: distances 12, 4 and 7 with R = 10 keep indices 1 and
		/// 2, and the sort returns 1.
		/// </summary>
		public int GetNearestPoint(List<Point3D> points, Point3D mouseLocation, double R)
		{
			int result = -1;

			List<Point3D> screenPoints = Utils.WorldToScreen(_viewportLayout, points);
			Point3D screen_mouseLocation = Utils.WorldToScreen(_viewportLayout, new List<Point3D>() { mouseLocation }).First();
			List<KeyValuePair<int, double>> distances = new List<KeyValuePair<int, double>>();

			for (int i = 0; i < screenPoints.Count; i++)
			{
				Vector3D v = new Vector3D(screenPoints[i], screen_mouseLocation);
				if (v.Length < R)
				{
					distances.Add(new KeyValuePair<int, double>(i, v.Length));
				}
			}

			distances.Sort(delegate (KeyValuePair<int, double> x, KeyValuePair<int, double> y)
			{
				return x.Value.CompareTo(y.Value);
			});

			if (distances.Count > 0)
				result = distances.First().Key;

			return result;
		}

		public override void DrawOverlay(Point3D mouseLocation)
		{
			if (_vertices == null) 
				return;

			RenderContextBase view = _viewportLayout.renderContext;
			view.SetLineSize(5, true, false);
			view.SetColorWireframe(_wireframeColor);

			if (_vertices.Count > 1)
			{
				if (_isLoop)
				{
					DrawLineLoop(_vertices);
				}
				else
				{
					DrawLineStripWorld(_vertices);
				}
			}

			DrawMarker(_vertices, _R);

            if (_current == null)
			{
				_current = mouseLocation;
			}

			// Recomputed on each draw so the highlight follows the cursor: red for the vertex a
			// double-click would delete, blue for the insertion point, yellow for the dragged
			// vertex.
			_state = DeterminateState(_current);

			if (_state == State.DELETE)
			{
				int index = GetNearestPoint(_vertices, _current, _R);

				if (index >= 0)
				{
					DrawColorMarker(new List<Point3D>() { _vertices[index] }, Color.Red, _R);
				}
			}
			else if (_state == State.ADD)
			{
				Point3D new_point = GetNewPoint(_vertices, _current, out int index);
				if (new_point != null)
				{
					DrawColorMarker(new List<Point3D>() { new_point }, Color.Blue, _R);
				}
			}
			else if (_state == State.EDIT)
			{
				if (_edit_vertex_index >= 0)
				{
					DrawColorMarker(new List<Point3D>() { _vertices[_edit_vertex_index] }, Color.Yellow, _R);
				}
			}

			if (_vertices.Count > 1)
			{
				var list = new List<Point3D>(_vertices);
				// The closing vertex is appended for loops so the last-to-first edge is marked
				// too.
				if (_isLoop) list.Add(_vertices[0]);

				EyeShotTextHelper.MarkLines(_viewportLayout, list);
			}
		}

		/// <summary>
		/// Ищет на рёбрах ближайшую к курсору точку для вставки новой вершины
		/// </summary>
		private Point3D GetNewPoint(List<Point3D> vertices, Point3D current, out int index)
		{
			Point3D new_point = null;
			index = -1;
			if (vertices.Count > 1)
			{
				double curr_dist = double.MaxValue;
				int count = vertices.Count;
				// An open polyline has one edge fewer than vertices; for a loop the modulo makes
				// the last edge end at vertex 0.
				if (!_isLoop) count--;

				for (int i = 0; i < count; i++)
				{
					Point3D p1 = vertices[i];
					Point3D p2 = vertices[(i + 1) % vertices.Count];

					// Vertical plane through the edge; projecting the XY-plane cursor onto it
					// gives the perpendicular foot on the edge's line.
					Plane plane = new Plane(p1, p2, p2 + new Point3D(0, 0, 1));

					var point2D = plane.Project(current);
					var point3D = plane.PointAt(point2D);

					var screen = Utils.WorldToScreen(_viewportLayout, new List<Point3D>() { current, point3D });
					var length = new Vector3D(screen[0], screen[1]).Length;

					if (length <= _R)
					{
						var vector = new Vector3D(p1, p2);
						var vector_1 = new Vector3D(p1, point3D);
						var vector_2 = new Vector3D(p2, point3D);

						// Keeps the foot only if it lies strictly between the ends. Example: edge
						// (0,0)-(10,0) and foot (12,0) give distance 12 from p1, longer than the
						// edge, so it is rejected.
						if (vector.Length > vector_1.Length && vector.Length > vector_2.Length)
						{
							if (curr_dist > length)
							{
								curr_dist = length;
								new_point = point3D;
								// index is the edge's start vertex, so callers insert at index +
								// 1.
								index = i;
							}
						}
					}
				}
			}
			return new_point;
		}

		/// <summary>
		/// Stores the Vertices property as a memento in a transaction; called before the object's
		/// vertices change, and skipped when the model is not an ITransactionModel.
		/// </summary>
		private void MementoVertices()
		{
			var transmodel = _model as ITransactionModel;
			if (transmodel != null)
			{
				using (CStartTransactionModel.Transaction(transmodel))
				{
					_object.getProperty("Vertices").SetMemento();
				}
			}
		}

		public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
		{
			if (_vertices == null)
			{
				_edit_vertex_index = -1;
				return;
			}

			if (ChangedButton == MouseButton.Left)
			{
				// Редактирование вершны
				if (_state == State.EDIT)
				{
					if (_object != null)
					{
						int index = _edit_vertex_index;
						if (index != -1)
						{
							// A drop onto a point object snaps the vertex to that object's
							// location.
							int id = _viewportLayout.GetEntityUnderMouseCursor(_viewportLayout.GetMousePosition(mouseArgs).ConvertPoint(), true);
							if (!_is_need_UpdateEntities)
							{
								MementoVertices();
							}

							bool snapped = false;
							if (id >= 0)
							{
								var entity = _viewportLayout.Entities[id];
								if (entity != null)
								{
									var c = entity.EntityData as IPointObject;
									if (c != null)
									{
										_vertices[index] = c.Location.Clone() as Point3D;
										_object.Vertices[index] = c.Location.Clone() as Point3D;
										snapped = true;
									}
								}
							}

							if (!snapped)
							{
								_object.Vertices[index] = _vertices[index].Clone() as Point3D;
							}

							MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.RENAME_CHILDREN, "Object", _object);

							if (_object != null)
							{
								_is_need_UpdateEntities = true;
								_object.GetEntity().Selected = true;
							}
						}
					}
				}
				else
				{
					// Добавление вершины
					if (DeterminateState(_current) == State.ADD)
					{
						// The mouse-up after a deleting double-click only clears the flag instead
						// of inserting.
						if (!_last_click_is_double)
						{
							var new_point = GetNewPoint(_vertices, _current, out int index);
							if (new_point != null && index >= 0)
							{
								_vertices.Insert(index + 1, new_point);
							}

							MementoVertices();
							_object.Vertices = new List<Point3D>(_vertices);
						}
						else
						{
							_last_click_is_double = false;
						}
					}
					_state = State.ADD;
				}
			}
			else if (ChangedButton == MouseButton.Right)
			{
				_object.Vertices = new List<Point3D>(_vertices);
				_object.UpdateEntities();
				_object = null;
				Deactivate();
			}

			_edit_vertex_index = -1;
			MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE);
		}

		public override void OnDoubleClick(MouseButton button, Point3D a)
		{
			_edit_vertex_index = -1;

			if (_vertices == null)
			{
				return;
			}

			if (button == MouseButton.Left)
			{
				if (DeterminateState(_current) == State.DELETE)
				{
					int index = GetNearestPoint(_vertices, _current, _R);
					if (index >= 0)
					{
						_last_click_is_double = true;
						_vertices.RemoveAt(index);
						MementoVertices();
						_object.Vertices = new List<Point3D>(_vertices);
					}
				}
			}
		}

		/// <summary>
		/// While a vertex is held the mode is kept; otherwise a vertex hit gives DELETE and a miss
		/// ADD. DELETE is refused at 2 vertices for open lines or 3 for loops, keeping the previous
		/// mode.
		/// </summary>
		private State DeterminateState(Point3D current)
		{
			State result = _state;

			if (_edit_vertex_index < 0)
			{
				result = GetNearestPoint(_vertices, current, _R) >= 0 ? State.DELETE : State.ADD;

				int count = _isLoop ? 3 : 2;
				if (result == State.DELETE && _vertices.Count <= count)
				{
					result = _state;
				}
			}
			return result;
		}

		public override void OnMouseDown(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
		{
			_edit_vertex_index = -1;

			if (ChangedButton == MouseButton.Left)
			{
				last_mouseLocation = mouseLocation;

				// Uses _current, the last move position, not mouseLocation.
				_edit_vertex_index = GetNearestPoint(_vertices, _current, _R);
			}
		}

		public override void OnMouseMove(MouseEventArgs mouseArgs, Point3D mouseLocation)
		{
			if (_edit_vertex_index >= 0)
			{
				// Once in EDIT, moves follow the cursor with no distance check.
				if (_state == State.EDIT || Point3D.Distance(last_mouseLocation, mouseLocation) > _EDIT_SENSIVITY)
				{
					_state = State.EDIT;

                    if (CGraphicSettings.SnapToGrid)
                        Utils.SnapToGrid(mouseLocation, _viewportLayout.GetGrid().Step);

					_vertices[_edit_vertex_index] = mouseLocation;
				}
			}

			var pos = _viewportLayout.GetMousePosition(mouseArgs);
			var p = new System.Drawing.Point((int)pos.X, (int)pos.Y);
			// The object's entities are shown only for this 1x1-pixel hit test; while dragging
			// none is done.
			SetVisibleEntities(_viewportLayout, _object, true);
			var r = _state == State.EDIT ? new int[0] : _viewportLayout.GetAllCrossingEntities(new System.Drawing.Rectangle(p, new System.Drawing.Size(1, 1)), true);
			SetVisibleEntities(_viewportLayout, _object, false);

			if (r.Length > 0)
			{
				List<Entity> entities = new List<Entity>();

				List<IObject> parents = new List<IObject>();
				List<IObject> parents_visible = new List<IObject>();

				foreach (int item in r)
				{
					var entity = _viewportLayout.Entities[item];
					entities.Add(entity);

					var parent = entity.EntityData as IPolylineObject;
					if (parent != null)
					{
						parents.Add(parent);
						if(entity.Visible)
							parents_visible.Add(parent);
					}
				}

				foreach (var item in entities)
				{
					var parent = item.EntityData as IObject;
					if (parent != null)
					{
						if (parent == _object)
						{
							entities.Clear();
							break;
						}
					}
				}

				bool s = false;
				foreach (var parent in parents)
				{
					if (getCurrentObject() == parent)
					{
						s = true;
					}
				}

				// Switches only when the current object is not under the cursor, to the first
				// visible polyline there that is not a point object.
				if (!s)
				{
					foreach (var parent in parents_visible)
					{
						if (getCurrentObject() != parent && !(parent is IPointObject))
						{
							_object?.UpdateEntities();
							setCurrentObject(parent);
							Activate();
							break;
						}
					}
				}
			}

			System.Drawing.Point point = _viewportLayout.GetMousePosition(mouseArgs).ConvertPoint();
			// Updated last, so the next mouse-down and draw use this move's position.
			_viewportLayout.ScreenToPlane(point, Plane.XY, out _current);

			_viewportLayout.Invalidate();
		}

		protected override IObject castToParent(IObject obj)
		{
			// Point objects are rejected before the polyline cast.
			if (obj is IPointObject)
				return null;

			return obj as IPolylineObject;
		}
	}
}
