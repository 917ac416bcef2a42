/*
 * Rotates the selected objects about the centre of their combined footprint while the left mouse
 * button is dragged. On press it resets the accumulated angle and takes the centre from the base
 * class's GetCenter. Each drag step rotates by the screen-space angle swept around that centre,
 * and the base class applies that rotation to geometry while this class adds it to the running
 * total _angle. On release that total is added to the stored orientation values, and 3D model
 * locations are rotated once by the whole sweep from the drag start. A click with no drag instead
 * selects the object under the cursor.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Zones;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace zennoren.Instruments.Graphic.Editing
{
	public class CRotationInstrument : CTransformationInstrument
	{
		/// <summary>
		/// Total rotation in radians of the current drag, summed over DoCursorMoved steps; zeroed
		/// on every mouse press.
		/// </summary>
		private double _angle;

		private Point3D _first_click_point;

		/// <summary>
		/// Pivot of the current drag, fixed at mouse press; while it is null, MakeTransformation
		/// yields the identity and DoCursorMoved does nothing.
		/// </summary>
		private Point3D _center;

		public override void initialize()
		{
			base.initialize();
			this.addComponentName("btnRotation");
			this.setToolTip("Rotate");
			this.setHotKeyToolTip("Alt + левая клавиша мыши");
		}

		protected override Transformation MakeTransformation(Point3D p1, Point3D p2)
		{
			// Without a pivot there is no meaningful rotation, so the identity is returned and
			// callers can still multiply by the result.
			bool flag = this._center == null;
			Transformation result;
			if (flag)
			{
				result = new Identity();
			}
			else
			{
				result = new Rotation(this.GetAngle(this._center, p1, p2), Vector3D.AxisZ, this._center);
			}
			return result;
		}

		/// <summary>
		/// Measures the angle in screen space rather than world space, so the sweep follows the
		/// cursor as the user sees it in the current view. All three points are projected,
		/// flattened to Z = 0, and turned into unit vectors from the centre; the signed angle
		/// between them gives the direction. For example, with the centre at (0,0), start at (1,0)
		/// and current at (0,1), the vectors are perpendicular and the result has magnitude π/2.
		/// </summary>
		private double GetAngle(Point3D center, Point3D start, Point3D current)
		{
			Point3D point3D = Utils.WorldToScreen(this._viewportLayout, start);
			Point3D point3D2 = Utils.WorldToScreen(this._viewportLayout, current);
			Point3D point3D3 = Utils.WorldToScreen(this._viewportLayout, center);
			point3D.Z = 0.0;
			point3D2.Z = 0.0;
			point3D3.Z = 0.0;
			Vector2D vector2D = new Vector2D(point3D3, point3D);
			Vector2D vector2D2 = new Vector2D(point3D3, point3D2);
			vector2D.Normalize();
			vector2D2.Normalize();
			return Vector2D.SignedAngleBetween(vector2D, vector2D2);
		}

		public override void OnMouseDown(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
		{
			base.OnMouseDown(mouseArgs, ChangedButton, mouseLocation);
			// The base press handler has already recorded _start_point and may have changed the
			// selection, so the pivot must be computed afterwards from the new selection.
			this._angle = 0.0;
			bool flag = this._start_point != null;
			if (flag)
			{
				this._first_click_point = (this._start_point.Clone() as Point3D);
			}
			this._center = this.GetCenter();
		}

		public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
		{
			// Orientation is only committed on release, using the angle summed during the drag;
			// while dragging, only positions and entities are transformed.
			this.UpdateOrientation();
			foreach (IObject item in this.GetCurrentObjects())
			{
				IZone zone = item as IZone;
				IOutdoorInstallationSolid outdoorInstallationSolid = item as IOutdoorInstallationSolid;
				bool flag = zone != null || outdoorInstallationSolid != null;
				if (flag)
				{
					System.Drawing.Point pt = RenderContextUtility.ConvertPoint(this._viewportLayout.GetMousePosition(mouseArgs));
					Point3D pt2;
					this._viewportLayout.ScreenToPlane(pt, Plane.XY, out pt2);
					// Zones and outdoor installations carry a separate 3D model pose, which is
					// rotated once by the full sweep from the drag's first point to the release
					// point, instead of step by step.
					Transformation tr = this.MakeTransformation(this._first_start_point, pt2);
					bool flag2 = zone != null;
					if (flag2)
					{
						zone.Orientation3DModel = Utils.AngleNormalize(zone.Orientation3DModel + this._angle);
						zone.Location3DModel = tr * zone.Location3DModel;
					}
					else
					{
						bool flag3 = outdoorInstallationSolid != null;
						if (flag3)
						{
							outdoorInstallationSolid.Orientation3DModel = Utils.AngleNormalize(outdoorInstallationSolid.Orientation3DModel + this._angle);
							outdoorInstallationSolid.Location3DModel = tr * outdoorInstallationSolid.Location3DModel;
						}
					}
				}
			}
			bool has_value = this._first_start_point_Point.HasValue;
			if (has_value)
			{
				Point value = this._first_start_point_Point.Value;
				Point point = this._viewportLayout.GetMousePosition(mouseArgs);
				// An exact zero screen distance between press and release means a click, not a
				// drag, so the topmost object at that pixel becomes the selection.
				bool flag4 = (value - point).Length == 0.0;
				if (flag4)
				{
					List<IObject> objectsInRect = CGraphicPushButtonInstrument.GetObjectsInRect(this._viewportLayout, value, point, false);
					bool flag5 = objectsInRect.Count > 0;
					if (flag5)
					{
						CQuery cQuery = new CQuery((int)telrara.Data.CQueryType.SELECT_OBJECT);
						cQuery.setParameter("Object", objectsInRect[0]);
						MessageBus.sendQuery(cQuery);
					}
				}
			}
			// Called last, so the base class commits the edits (ApplyChanges or Deactivate) only
			// after all orientation values above are updated.
			base.OnMouseUp(mouseArgs, ChangedButton, mouseLocation);
		}

		private void UpdateOrientation()
		{
			// Sweeps of 0.001 rad or less are treated as no rotation, so tiny jitter does not
			// rewrite orientation properties.
			bool flag = Math.Abs(this._angle) > 0.001;
			if (flag)
			{
				foreach (IObject item in this.GetCurrentObjects())
				{
					IPointObject pointObject = item as IPointObject;
					bool flag2 = pointObject != null;
					if (flag2)
					{
						pointObject.Orientation = Utils.AngleNormalize(pointObject.Orientation + this._angle);
					}
				}
			}
		}

		protected override IObject castToParent(IObject obj)
		{
			// Flexible connections are excluded from what this tool acts on; every other object
			// goes through the base rule.
			bool flag = obj is IFlexibleConnection;
			IObject result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = base.castToParent(obj);
			}
			return result;
		}

		/// <summary>
		/// Before a press has set the pivot, cursor movement is ignored entirely.
		/// </summary>
		protected override void DoCursorMoved(Point3D current)
		{
			bool flag = this._center == null;
			if (!flag)
			{
				var transformation = this.MakeTransformation(this._start_point, current);
				// Rotating the X unit vector and reading its XY angle recovers this step's angle
				// from the matrix. It is accumulated before the base call, which rebuilds the same
				// transformation and advances _start_point.
				this._angle += (transformation * new Vector3D(1.0, 0.0, 0.0)).AngleInXY;
				base.DoCursorMoved(current);
			}
		}
	}
}
