/*
 * Moves a map by a picked offset: the first click sets the start, the second the end, and the
 * map's Translate grows by the vector between them inside a transaction before its entities are
 * rebuilt. A non-left button cancels and the tool ends after the second pick.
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
	public class CMapTranslateInstrument : CGraphicPushButtonInstrument
	{
		private int _count;
		private Point3D[] _points = new Point3D[2];

		public override void initialize()
		{
			base.initialize();
			addComponentName("btnMapTranslate");
			setToolTip("MapTranslate");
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

			// A finished pair resets the counter, so clicks always fill slots 0 then 1.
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
					var model = _model as ITransactionModel;
					if (model != null)
					{
						// The previous Translate value is stored as a memento in the same
						// transaction as the change; without a transaction model the offset is not
						// applied, though entities are still rebuilt. Example: picks (10,5) and
						// (13,9) add (3,4,0).
						using (CStartTransactionModel.Transaction(model))
						{
							getCurrentObject().getProperty("Translate").SetMemento();
							map.Translate += new Vector3D(_points[0], _points[1]);
						}
					}

					var graph = map as IGraphicObject;
					if (graph != null)
						graph.UpdateEntities();

				}
				Deactivate();
			}
		}

		public override void OnMouseMove(MouseEventArgs mouseArgs, Point3D a)
		{
			// Repaints on each move so the rubber-band line follows the cursor.
			_viewportLayout.Invalidate();
		}

		public override void DrawOverlay(Point3D mouseLocation)
		{
			if (_count < 3)
			{
				string text;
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

			if (_count == 1)
			{
				_points[1] = mouseLocation;
				_points[1].Z = 0;
			}

			_viewportLayout.renderContext.SetLineSize(5, true, false);
			DrawLineStripWorld(new List<Point3D>(_points));
		}

		protected override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
		{
			var graph = obj as IMapInterface;
			// Accepts only graphic objects whose map exists.
			if (graph != null && graph.IsMapExist())
				return obj as IGraphicObject;
			return null;
		}
	}
}
