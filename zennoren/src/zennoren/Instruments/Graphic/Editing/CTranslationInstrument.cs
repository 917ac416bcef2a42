/*
 * Moves the selected objects across the XY plane by the cursor displacement, with the start point
 * snapped to the grid when snapping is on. The base class applies each step; on release this class
 * fixes up point locations, shifts 3D model locations by the whole drag, or turns a plain click
 * into a selection before the base commits.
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
	public class CTranslationInstrument : CTransformationInstrument
	{
		public override void initialize()
		{
			base.initialize();
			this.addComponentName("btnTranslate");
			this.setToolTip("Translate");
			this.setHotKeyToolTip("Shift + левая клавиша мыши");
		}

		private Vector3D MakeTranslationVector(Point3D p1, Point3D p2)
		{
			return new Vector3D(p1, p2);
		}

		/// <summary>
		/// Snaps a copy of the start point and flattens both points to Z = 0, which also modifies
		/// the caller's p2. Example without snapping: start (1,2,5) and current (4,6,3) give the
		/// translation vector (3,4,0).
		/// </summary>
		protected override Transformation MakeTransformation(Point3D p1, Point3D p2)
		{
			Point3D point3D = (Point3D)p1.Clone();
			this.SnapToGrid(point3D);
			point3D.Z = 0.0;
			p2.Z = 0.0;
			return new Translation(this.MakeTranslationVector(point3D, p2));
		}

		public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
		{
			bool has_object_transform = this._has_object_transform;
			if (has_object_transform)
			{
				foreach (IObject current in this.GetCurrentObjects())
				{
					IPointObject pointObject = current as IPointObject;
					bool flag = pointObject != null;
					if (flag)
					{
						// During the drag Location was only changed in place. Assigning a copy
						// here sends the final value through the property setter.
						pointObject.Location = (pointObject.Location.Clone() as Point3D);
					}
					IZone zone = current as IZone;
					bool flag2 = zone != null;
					if (flag2)
					{
						Point3D pt = new Point3D(mouseLocation.X, mouseLocation.Y, 0.0);
						// The 3D model location is moved once by the full displacement from the
						// drag's first point to the release point, rather than step by step.
						Transformation tr = this.MakeTransformation(this._first_start_point, pt);
						zone.Location3DModel = tr * zone.Location3DModel;
						zone.SetSelectedEntity(true);
					}
					else
					{
						IOutdoorInstallationSolid outdoorInstallationSolid = current as IOutdoorInstallationSolid;
						bool flag3 = outdoorInstallationSolid != null;
						if (flag3)
						{
							Point3D pt2 = new Point3D(mouseLocation.X, mouseLocation.Y, 0.0);
							Transformation tr2 = this.MakeTransformation(this._first_start_point, pt2);
							outdoorInstallationSolid.Location3DModel = tr2 * outdoorInstallationSolid.Location3DModel;
							outdoorInstallationSolid.SetSelectedEntity(true);
						}
					}
				}
			}
			else
			{
				// Without any transform, an exact zero screen distance between press and release
				// is a click, which selects the topmost object under the cursor.
				bool has_value = this._first_start_point_Point.HasValue;
				if (has_value)
				{
					Point value = this._first_start_point_Point.Value;
					Point point = this._viewportLayout.GetMousePosition(mouseArgs);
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
			}
			base.OnMouseUp(mouseArgs, ChangedButton, mouseLocation);
		}
	}
}
