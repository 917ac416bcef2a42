/*
 * Draws a CRoad as a polyline. Left clicks collect vertices, the overlay previews the path, and a
 * right click creates the road from two or more vertices inside a model transaction. The parent is
 * always the IZonesManager under the first IFactory, whatever object is current. After creation
 * the vertices are assigned, and if the new object is an IZone, a validation query for
 * people-distribution objects is sent.
 */
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Zones;

namespace zennoren.Instruments
{
	/// <summary>Добавить автамобильную дорогу.</summary>
	public class AddRoadInstrument : CZennoRenDrawableCreateObjectInstrument	
	{
		public override void initialize()
		{
			base.initialize();

			addClassName("CRoad");
			addComponentName("btnAddRoad");
			addComponentName("mnuAddRoad");
			setToolTip("AddRoad");
		}

		public override bool isCreatable() => true;

		/// <summary>
		/// obj is ignored, so the current object that findParent passes in has no effect on the
		/// result.
		/// </summary>
		protected override IObject castToParent(IObject obj) => _model.getFirstObject<IFactory>()?.getDirectChildCast<IZonesManager>();

		protected override IObject findParent() => castToParent(getCurrentObject());
		

		/// <summary>
		/// После создания объекта
		/// </summary>
		protected override void afterObjectCreate(IObject obj)
		{
			// Vertices are applied only when at least two were collected and creation was not
			// cancelled.
			if (_vertices.Count > 1 && !_CreatingCancelled)
			{
				if (obj is IPolylineObject po)
				{
					po.Vertices = _vertices;
					// The validation query is sent only when the road is also an IZone.
					if (obj is IZone)
						MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS);
				}
			}
		}

		#region "Для совместимости с AddShieldInstrument и т.п."

		/// <summary>
		/// World-space vertices in click order for the road being drawn.
		/// </summary>
		private List<Point3D> _vertices = new List<Point3D>();

		protected override void Activate()
		{
			base.Activate();
			_vertices.Clear();
			_is_draw_overlay = true;
			// The overlay colour comes from the EditVertexWireframeColor setting, with orange as
			// the ARGB fallback.
			_wireframeColor = System.Drawing.Color.FromArgb(ConfigBus.getParameter("EditVertexWireframeColor", System.Drawing.Color.Orange.ToArgb()));
		}

		protected override void Deactivate()
		{
			base.Deactivate();
			_vertices = new List<Point3D>();
			_is_draw_overlay = false;
			// RepeatInstrument runs after the vertices and the overlay flag are reset.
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

			// Draws in this order: cursor cross, the committed path, a segment from the last
			// vertex to the cursor, then the length label.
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
				// Clicks within 0.01 of the last vertex are dropped. Example: with a last vertex
				// at (5,5,0), a click at (5,5.005,0) is ignored and a click at (5,5.02,0) is
				// added.
				if (_vertices.Count == 0 || Point3D.Distance(_vertices[_vertices.Count - 1], mouseLocation) > .01)
					_vertices.Add(mouseLocation);
			}
			else if (ChangedButton == System.Windows.Input.MouseButton.Right)
			{ // полилиния
				// The tool repeats if any vertex was placed; with exactly one vertex nothing is
				// created.
				IsRepeatInstrument = _vertices.Count > 0;
				if (_vertices.Count > 1)
				{
					// CreateObjects and SetMemento run in one transaction scope; if the model is
					// not an ITransactionModel, no road is created at all.
					if (_model is ITransactionModel transModel)
					using (CStartTransactionModel.Transaction(transModel))
					{
						var lstObjs = CreateObjects();
						transModel.SetMemento(lstObjs);
					}
				}
				// Unlike the other drawing tools, no ObjectListChanged is sent after finishing.
				Deactivate();
			}
		}
		#endregion
	}
}
