/*
 * Base tool for drawing a pipeline as a polyline. Left clicks collect vertices, the overlay
 * previews the path and the segment to the cursor, and a right click creates the object once there
 * are at least two vertices. Activate resets the vertex list and, when findParent yields a point
 * or polyline object, seeds the list with that object's location or last vertex. After creation
 * the collected vertices are assigned to the new object, and an IMagistral nested in another
 * IMagistral takes its properties from the parent. Deactivate clears the state, then calls
 * RepeatInstrument.
 */
using System.Collections.Generic;
using System.Linq;
using telrara.Instruments;
using telrara.Buses;
using telrara.Model;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;

namespace zennoren.Instruments
{
	/// <summary>Добавить магистраль.</summary>
	public abstract class AddMagistralBaseInstrument : CZennoRenDrawableCreateObjectInstrument
	{
		/// <summary>Всегда чертим </summary>
		public override bool isCreatable() => true;

		/// <summary>пусть apparatesmanager будет родителем</summary>
		protected override IObject castToParent(IObject obj) => _model.getFirstObject<IFactory>()
			?.getDirectChildCast<IApparatesManager>();
		/// <summary>пусть apparatesmanager будет родителем</summary>
		protected override IObject findParent() => castToParent(getCurrentObject());
		

		/// <summary>
		/// После создания объекта
		/// </summary>
		protected override void afterObjectCreate(IObject obj)
		{
			// Vertices are applied only when at least two were collected and creation was not
			// cancelled; otherwise the object is left unchanged.
			if (_vertices.Count > 1 && !_CreatingCancelled)
			{
				if (obj is IPolylineObject po)
					po.Vertices = _vertices;
				if(obj is IMagistral && obj.getParent() is IMagistral parent)
				{ // если мы чертим внутри родительской магистрали, то все параметры берутся оттуда
					((IMagistral)obj).AcceptPropertiesFromParent();
				}
			}
		}

		/// <summary>
		/// World-space vertices in click order for the object being drawn.
		/// </summary>
		private List<Point3D> _vertices = new List<Point3D>();


		#region Дополнительные функции

		protected override void Activate()
		{
			base.Activate();
			_vertices.Clear();
			_is_draw_overlay = true;// рисовать выделения
			// The overlay colour comes from the EditVertexWireframeColor setting, stored as an
			// ARGB integer, with orange as the fallback.
			_wireframeColor = System.Drawing.Color.FromArgb(ConfigBus.getParameter("EditVertexWireframeColor",System.Drawing.Color.Orange.ToArgb()));

			IObject reObj = findParent();//если установлена привязка к объекту, то мы не принимаем клики мыши для его создания

			// The first vertex is the point's location or the polyline's last vertex, so a new
			// pipeline continues from that object.
			if (reObj is IPointObject point)
				_vertices.Add((point.Location as Point2D).Clone() as Point3D);
			else if (reObj is IPolylineObject line)
				_vertices.Add(line.Vertices[line.Vertices.Count - 1]);
		}

		protected override void Deactivate()
		{
			base.Deactivate();
			_vertices = new List<Point3D>();
			_is_draw_overlay = false;
			// The viewport's action mode is reset to None, and RepeatInstrument runs last, after
			// the vertices and overlay flag are cleared.
			_viewportLayout.ActionMode = actionType.None;
			RepeatInstrument();
		}

		/// <summary>
		/// Converts world points to screen coordinates with Z forced to 0, because the render
		/// context draws the overlay in screen space.
		/// </summary>
		private void DrawLineStrip(List<Point3D> points)
		{
			List<Point3D> ngcpoints = new List<Point3D>();
			foreach (Point3D w in points)
			{
				Point3D n = _viewportLayout.WorldToScreen(w);
				n.Z = 0;
				ngcpoints.Add(n);
			}
			_viewportLayout.renderContext.DrawLineStrip(ngcpoints.ToArray());
		}

		public override void DrawOverlay(Point3D mouseLocation)
		{
			if (!_is_draw_overlay || _viewportLayout == null)
				return;

			// Draws in this order: cursor cross, the committed path when it has two or more
			// vertices, a rubber-band segment from the last vertex to the cursor, then the length
			// label.
			CrossDrawing(mouseLocation);
			_viewportLayout.renderContext.SetLineSize(5, true, false);
			if (_vertices.Count > 1)
				DrawLineStrip(_vertices);
			if (_vertices.Count > 0)
				DrawLineStrip(new List<Point3D> { _vertices[_vertices.Count - 1], mouseLocation });

			DrawLabelLength(mouseLocation, _vertices);
		}



		public override void OnMouseUp(System.Windows.Input.MouseEventArgs mouseArgs, System.Windows.Input.MouseButton ChangedButton, Point3D mouseLocation)
		{
			if (!_is_draw_overlay || _viewportLayout == null)
				return;

			if (ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				// A click within 0.01 of the last vertex is ignored, so repeated clicks on one
				// spot add no duplicates. Example: with a last vertex at (0,0,0), a click at
				// (0.005,0,0) is dropped and a click at (0.02,0,0) is added.
				if (_vertices.Count == 0 || Point3D.Distance(_vertices[_vertices.Count - 1], mouseLocation) > .01)
					_vertices.Add(mouseLocation);
			}
			else if (ChangedButton == System.Windows.Input.MouseButton.Right)
			{
				if (_vertices.Count > 1)  //Магистраль должно состоять как минимум из двух вершин
				{
					// The created objects are checked, then recorded with SetMemento only when the
					// model is an ITransactionModel; no transaction scope is opened here.
					List<IObject> lst = CreateObjects();
					CheckNewObjectCorrect(lst);
					if (_model is ITransactionModel model)
						model.SetMemento(lst);
				}
				// The tool repeats whenever at least one vertex was placed, even if a single
				// vertex means nothing was created; a right click with no vertices ends without
				// repeating.
				IsRepeatInstrument = _vertices.Count > 0;
				Deactivate();
				// ObjectListChanged is sent after every right click, whether or not an object was
				// created.
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, null);
			}
		}
		#endregion
	}
}
