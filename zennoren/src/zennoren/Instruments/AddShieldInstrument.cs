/*
 * Draws a CShield as a polyline. Left clicks add vertices, the overlay previews the path, and a
 * right click creates the shield when at least two vertices exist. The parent is always the
 * IZonesManager under the first IFactory. The created objects are recorded with SetMemento when
 * the model supports transactions, and ObjectListChanged is sent on every right click.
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
	/// <summary>Добавить экран.</summary>
	public class AddShieldInstrument : CZennoRenDrawableCreateObjectInstrument
	{
		public override void initialize()
		{
			base.initialize();

			addClassName("CShield");
			addComponentName("btnAddShield");
			addComponentName("mnuAddShield");
			setToolTip("AddShield");
		}

		public override bool isCreatable() => true;

		/// <summary>
		/// obj is ignored, so the current object that findParent passes in does not change the
		/// parent.
		/// </summary>
		protected override IObject castToParent(IObject obj) => _model.getFirstObject<IFactory>()?.getDirectChildCast<IZonesManager>();

		protected override IObject findParent() => castToParent(getCurrentObject());
	

		/// <summary>
		/// После создания объекта
		/// </summary>
		protected override void afterObjectCreate(IObject obj)
		{
			// Vertices are applied only with two or more vertices and no cancellation.
			if (_vertices.Count > 1 && !_CreatingCancelled)
			{
				if (obj is IPolylineObject po)
					po.Vertices = _vertices;
			}
		}

		#region "Для совместимости с AddShieldInstrument и т.п."

		/// <summary>
		/// World-space vertices in click order for the shield being drawn.
		/// </summary>
		private List<Point3D> _vertices = new List<Point3D>();

		protected override void Activate()
		{
			base.Activate();
			_vertices.Clear();
			_is_draw_overlay = true;
			// The overlay colour comes from the EditVertexWireframeColor setting, with orange as
			// the fallback.
			_wireframeColor = System.Drawing.Color.FromArgb(ConfigBus.getParameter("EditVertexWireframeColor", System.Drawing.Color.Orange.ToArgb()));
		}

		protected override void Deactivate()
		{
			base.Deactivate();
			_vertices = new List<Point3D>();
			_is_draw_overlay = false;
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

			// Draws in this order: cursor cross, the committed path, a segment to the cursor, then
			// the length label.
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
				// Every left click is kept with no minimum distance from the previous vertex, so
				// repeated clicks on one spot give duplicate vertices.
				_vertices.Add(mouseLocation);
			}
			else if (ChangedButton == System.Windows.Input.MouseButton.Right)
			{ // полилиния
				// Example: a right click after one vertex creates no shield but the tool repeats;
				// after no vertices, nothing is created and the tool does not repeat.
				IsRepeatInstrument = _vertices.Count > 0;
				if (_vertices.Count > 1)
				{
					// CreateObjects runs even when the model is not an ITransactionModel; only the
					// SetMemento step depends on it, and no transaction scope is opened.
					var lstObjs = CreateObjects();
					if (_model is ITransactionModel transModel)
						transModel.SetMemento(lstObjs);
				}
				Deactivate();
				// ObjectListChanged is sent whether or not a shield was created.
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, null);
			}
		}
		#endregion
	}
}
