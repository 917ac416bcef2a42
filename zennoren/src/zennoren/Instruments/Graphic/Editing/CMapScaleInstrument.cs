/*
 * Rescales a map bitmap from a measured segment: the user picks two XY-plane points, enters the
 * real length in a dialog, and the map is scaled by entered length over picked length. A non-left
 * button cancels; the tool ends after the dialog whether confirmed or not.
 */
using telrara.Model;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.Controls.SetScale;
using zennoren.Maps;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace zennoren.Instruments.Graphic.Editing
{
	public class CMapScaleInstrument: CGraphicPushButtonInstrument
	{
		private int _count;
		private Point3D[] _points = new Point3D[2];

		public override void initialize()
		{
			base.initialize();
			addComponentName("btnMapScale");
		}

		protected override void Activate()
		{
			_count = 0;
			base.Activate();
		}

		public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
		{
			if (ChangedButton != MouseButton.Left)
			{
				Cancel();
				return;
			}

			if (_count >= 2)
				_count = 0;

			_points[_count] = mouseLocation;
			_points[_count].Z = 0;
			_count++;

			if (_count == 2)
			{
				var setscale = new SetScaleDialog(null);

				if (setscale.ShowDialog().Value)
				{
					Vector3D v = new Vector3D(_points[0], _points[1]);
					double length = v.Length;

					var graph = getCurrentObject() as CMapBitmap;
					// Zero length is skipped to avoid dividing by zero. Example: points 200 units
					// apart and an entered Scale of 50 give k = 50 / 200 = 0.25 for ChangeScale.
					if (graph != null && length > 0)
					{
						double k = setscale.Scale / length;
						graph.ChangeScale(k);
					}
				}
				Deactivate();
			}
		}

		public override void OnMouseMove(MouseEventArgs mouseArgs, Point3D a)
		{
			// Forces a repaint on every move so the overlay's line and label follow the cursor.
			_viewportLayout.Invalidate();
		}

		public override void DrawOverlay(Point3D mouseLocation)
		{
			string text;
			if (_count < 3)
			{
				var position = Utils.WorldToScreen(_viewportLayout, mouseLocation);
				if (_count < 2)
				{
					text = "Укажите точку №" + (_count + 1).ToString();
				}
				else
				{
					text = "Задайте масштаб в метрах";
				}
				_viewportLayout.DrawTextOutlined((int)position.X, (int)position.Y, text, new System.Drawing.Font("Tahoma", 12), System.Drawing.Color.Red, System.Drawing.Color.White, 2F, System.Drawing.ContentAlignment.BottomLeft);
			}

			if (_count == 0)
				return;

			// While only one point is set the second follows the cursor, and the label at the
			// segment midpoint shows its current length.
			if (_count == 1)
			{
				_points[1] = mouseLocation;
				_points[1].Z = 0;
			}

			_viewportLayout.renderContext.SetLineSize(5, true, false);
			DrawLineStripWorld(new List<Point3D>(_points));

			Vector3D v = new Vector3D(_points[0], _points[1]);
			var position2 = Utils.WorldToScreen(_viewportLayout, _points[0] + v * 0.5);
			text = v.Length.ToString("F2") + "unit (" + v.Length.ToString("F2") + "m)";
			_viewportLayout.DrawTextOutlined((int)position2.X, (int)position2.Y, text, new System.Drawing.Font("Tahoma", 12), System.Drawing.Color.Red, System.Drawing.Color.White, 2F, System.Drawing.ContentAlignment.BottomLeft);
		}

		protected override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
		{
			// Only graphic objects with an existing map are accepted, though OnMouseUp further
			// needs a CMapBitmap to apply the scale.
			var graph = obj as IMapInterface;
			if (graph != null && graph.IsMapExist())
				return obj as IGraphicObject;
			return null;
		}
	}
}
