/*
 * Lets the user set a map's north direction by picking two points; the second pick sets the map's
 * Rotation from the first-to-second direction and ends the tool. Any other mouse button cancels.
 */
using telrara.Model;
using telrara.Objects;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.Controls.SetScale;
using zennoren.Maps;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace zennoren.Instruments.Graphic.Editing
{
	public class CMapOrientationNorthInstrument: CGraphicPushButtonInstrument
	{
		private int _count;
		private Point3D[] _points = new Point3D[2];

		public override void initialize()
		{
			base.initialize();
			addComponentName("btnMapOrientationNorth");
			setToolTip("MapOrientationNorth");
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

			// After a completed pair the counter restarts, so the next click begins a new first
			// point.
			if (_count >= 2)
				_count = 0;

			_points[_count] = mouseLocation;
			_points[_count].Z = 0;
			_count++;

			if (_count == 2)
			{
				var map = getCurrentObject() as IMapInterface;
				if (map != null)
				{
					// Example: a second point straight above the first (along +Y) gives an angle
					// of 0, so Rotation becomes 0.
					var vVectorOrigin = new Vector2D(_points[0], _points[1]);
					vVectorOrigin.Normalize();
					// Rotation is the negated signed angle between +Y and the picked direction, in
					// radians.
					map.Rotation = -Vector2D.SignedAngleBetween(Vector2D.AxisY, vVectorOrigin);
				}
				Deactivate();
			}
		}

		public override void DrawOverlay(Point3D mouseLocation)
		{
			if (_count < 3)
			{
				string text;
				var position = Utils.WorldToScreen(_viewportLayout, mouseLocation);

				text = "Задайте направление Севера двумя точками" + (_count + 1).ToString();
				_viewportLayout.DrawTextOutlined((int)position.X, (int)position.Y, text, new System.Drawing.Font("Tahoma", 12), System.Drawing.Color.Red, System.Drawing.Color.White, 2F, System.Drawing.ContentAlignment.BottomLeft);
			}

			// With one point placed, the second slot tracks the cursor so a rubber-band line is
			// drawn from the first pick.
			if (_count == 0)
				return;

			if (_count == 1)
			{
				_points[1] = mouseLocation;
				_points[1].Z = 0;
			}

			_viewportLayout.renderContext.SetLineSize(5, true, false);
			DrawLineStripWorld(new List<Point3D>(_points));
		}

		protected override IObject castToParent(IObject obj)
		{
			// Only graphic objects whose map actually exists are accepted.
			var graph = obj as IMapInterface;
			if (graph != null && graph.IsMapExist())
				return obj as IGraphicObject;
			return null;
		}
	}
}
