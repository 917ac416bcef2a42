/*
 * Draws a CPolylineResult as a two-point line. Left clicks collect vertices, and the object is
 * created as soon as the second vertex is placed; a right click finishes early. The parent is the
 * IResultsManager under the first IFactory, created on demand. The overlay previews the line to
 * the cursor, and afterObjectCreate passes the collected vertices to the new object.
 */
using System.Linq;
using System.Collections.Generic;
using telrara.Buses;
using devDept.Geometry;
using devDept.Eyeshot;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.Zones;
using zennoren.BaseClasses;
using telrara.Objects;
using System.Windows.Input;
using telrara.Model;

namespace zennoren.Instruments
{
	public class AddPolylineResultInstrument : CZennoRenDrawableCreateObjectInstrument
	{
		public override void initialize()
		{
			base.initialize();

			addClassName("CPolylineResult");
			addComponentName("btnAddPolylineResult");
			addComponentName("mnuAddPolylineResult");
			setToolTip("AddPolylineResult");
		}

		public override bool isCreatable() => true;

		#region Дополнительные функции для Wizzard
		protected override IObject castToParent(IObject obj)
		{
			// If the results manager is missing, a CResultsManager is created under the first
			// IFactory; findParent takes the same path, so merely resolving the parent can add it.
			IObject _parent = _model.getFirstObject<IFactory>()?.getDirectChildCast<IResultsManager>();
			if (_parent == null)
				_parent = Utils.CreateObject("CResultsManager", _model.getFirstObject<IFactory>());
			return _parent;
		}

		protected override IObject findParent()
		{
			return castToParent(null);
		}

		protected override void afterObjectCreate(IObject obj)
		{
			// Vertices are applied only with two vertices and no cancellation.
			if (_vertices.Count > 1 && !_CreatingCancelled)
			{
				if (obj is IPolylineObject po)
					po.Vertices = _vertices;
			}
		}

		#endregion

		#region Дополнительные функции

		/// <summary>
		/// World-space vertices clicked so far; the list never holds more than two, because the
		/// second one finishes the line.
		/// </summary>
		private List<Point3D> _vertices = new List<Point3D>();

		protected override void Activate()
		{
			base.Activate();
			_vertices.Clear();
			_is_draw_overlay = true; // рисовать выделения
		}

		protected override void Deactivate()
		{
			base.Deactivate();
			_vertices = new List<Point3D>();
			_is_draw_overlay = false;
			// The viewport action mode is left as it is, and RepeatInstrument runs after the state
			// is cleared.
			RepeatInstrument();
		}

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

			// Draws in this order: cursor cross, the committed line, a rubber-band segment from
			// the last vertex to the cursor, then the length label.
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

			// Left clicks are added with no minimum-distance check, so two clicks on the same spot
			// still finish the line.
			if (ChangedButton == System.Windows.Input.MouseButton.Left)
				_vertices.Add(mouseLocation);

			// Нужны только два клика (вершины)
			if (_vertices.Count == 2 || ChangedButton == MouseButton.Right)
			{
				// Example: one left click then a right click gives a count of 1, so the tool
				// repeats but nothing is created. Two left clicks give a count of 2, so an object
				// is created and the tool repeats.
				IsRepeatInstrument = _vertices.Count > 0;
				if (_vertices.Count > 1)
				{
					var lst = CreateObjects();
					if (_model is ITransactionModel model)
						model.SetMemento(lst);
				}
				Deactivate();
				// ObjectListChanged is sent each time the line is finished or abandoned.
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, null);
			}
		}
		#endregion
	}
}
