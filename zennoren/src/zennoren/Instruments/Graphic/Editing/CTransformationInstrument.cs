/*
 * Base behaviour for mouse-driven editing tools that move selected objects in the XY plane. A
 * press selects, under click rules, and records the start point. Moves past a small threshold open
 * a transaction that stores mementos of the affected properties, then apply the incremental
 * transformation that the subclass builds from the previous point to the current one. Release
 * either selects or commits: it notifies geometry change, requests pipeline correction, clears the
 * factory's calculation and redraws. It also deactivates the tool when its toggle button is not
 * checked. The selection is either one object or the members of a CGroupObject.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Helpers;
using telrara.Model;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using zennoren;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Zones;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace zennoren.Instruments.Graphic.Editing
{
	public abstract class CTransformationInstrument : CGraphicPushButtonInstrument
	{
		/// <summary>
		/// Screen position of the last press; click detection compares it with the release
		/// position.
		/// </summary>
		protected Point? _first_start_point_Point;

		/// <summary>
		/// World point of the last press on the XY plane, kept fixed for the whole drag so
		/// subclasses can compute the total displacement.
		/// </summary>
		protected Point3D _first_start_point;

		/// <summary>
		/// Previous cursor point during a drag; advanced after each incremental step and cleared on
		/// release so the next move reseeds it.
		/// </summary>
		protected Point3D _start_point;

		/// <summary>
		/// Set once a drag has changed geometry; it gates the commit work in ApplyChanges and the
		/// memento capture in OnMouseMove.
		/// </summary>
		protected bool _has_object_transform;

		private bool _is_moved;

		protected bool _is_left_mouse_button_pressed;

		protected abstract Transformation MakeTransformation(Point3D p1, Point3D p2);

		/// <summary>
		/// Computes the pivot as the XY midpoint of a bounding box that spans every entity box and
		/// every polyline vertex in the selection. Z is never set from the geometry. Example: one
		/// entity box spanning X 0..4 plus a polyline vertex at X 10 gives a centre X of 5. With
		/// nothing to measure, the origin is returned.
		/// </summary>
		protected Point3D GetCenter()
		{
			Point3D result = Point3D.Origin;
			List<Entity> list;
			Dictionary<IObject, List<Point3D>> dictionary;
			this.GetEntitiesAndVertices(out list, out dictionary);
			double num = 0.0;
			double num2 = 0.0;
			double num3 = 0.0;
			double num4 = 0.0;
			double num5 = 0.0;
			double num6 = 0.0;
			// Tracks whether any extent has been taken yet, so the first entity or vertex
			// initialises the box instead of being compared with zeros.
			bool flag = false;
			for (int i = 0; i < list.Count; i++)
			{
				Entity entity = list[i];
				bool flag2 = !flag;
				if (flag2)
				{
					num2 = entity.BoxMin.X;
					num3 = entity.BoxMin.Y;
					num4 = entity.BoxMin.Z;
					num5 = entity.BoxMax.X;
					num6 = entity.BoxMax.Y;
					num = entity.BoxMax.Z;
					flag = true;
				}
				else
				{
					num2 = Math.Min(num2, entity.BoxMin.X);
					num3 = Math.Min(num3, entity.BoxMin.Y);
					num4 = Math.Min(num4, entity.BoxMin.Z);
					num5 = Math.Max(num5, entity.BoxMax.X);
					num6 = Math.Max(num6, entity.BoxMax.Y);
					num = Math.Max(num, entity.BoxMax.Z);
				}
			}
			foreach (KeyValuePair<IObject, List<Point3D>> current in dictionary)
			{
				foreach (Point3D current2 in current.Value)
				{
					bool flag3 = !flag;
					if (flag3)
					{
						num2 = current2.X;
						num3 = current2.Y;
						num4 = current2.Z;
						num5 = current2.X;
						num6 = current2.Y;
						num = current2.Z;
						flag = true;
					}
					else
					{
						num2 = Math.Min(num2, current2.X);
						num3 = Math.Min(num3, current2.Y);
						num4 = Math.Min(num4, current2.Z);
						num5 = Math.Max(num5, current2.X);
						num6 = Math.Max(num6, current2.Y);
						num = Math.Max(num, current2.Z);
					}
				}
			}
			bool flag4 = flag;
			if (flag4)
			{
				result.X = (num2 + num5) / 2.0;
				result.Y = (num3 + num6) / 2.0;
			}
			return result;
		}

		protected override void Activate()
		{
			this._has_object_transform = false;
			base.Activate();
		}

		/// <summary>
		/// Splits the selection into polylines, measured by copies of their vertex lists, and other
		/// graphic objects, measured by their entities. Graphic objects without an entity are
		/// skipped.
		/// </summary>
		protected virtual void GetEntitiesAndVertices(out List<Entity> entities, out Dictionary<IObject, List<Point3D>> points)
		{
			int num = 0;
			entities = new List<Entity>();
			points = new Dictionary<IObject, List<Point3D>>();
			List<IObject> list = new List<IObject>();
			IObject currentObject = base.getCurrentObject();
			bool flag = currentObject is CGroupObject;
			if (flag)
			{
				CGroupObject cGroupObject = currentObject as CGroupObject;
				list.AddRange(cGroupObject.getObjects());
			}
			else
			{
				list.Add(currentObject);
			}
			foreach (IObject current in list)
			{
				IPolylineObject polylineObject = current as IPolylineObject;
				bool flag2 = polylineObject != null;
				if (flag2)
				{
					// Keyed by object, so an object that appears twice in the list would make Add
					// throw.
					points.Add(current, polylineObject.Vertices?.CloneListContent<Point3D>());
					num++;
				}
				else
				{
					IGraphicObject graphicObject = current as IGraphicObject;
					bool flag3 = graphicObject != null;
					if (flag3)
					{
						Entity entity = graphicObject.GetEntity();
						bool flag4 = entity != null;
						if (flag4)
						{
							entities.Add(entity);
							num++;
						}
					}
				}
			}
		}

		protected override void Deactivate()
		{
			base.Deactivate();
			// Pending edits are committed when the tool is switched off, then the drag state is
			// cleared so the next activation starts fresh.
			this.ApplyChanges();
			this._has_object_transform = false;
			this._first_start_point_Point = null;
		}

		/// <summary>
		/// Resets the click and drag flags on every call. The heavier work runs only if a drag
		/// actually transformed something, and it clears the flag again so a repeated call does
		/// nothing more.
		/// </summary>
		protected virtual void ApplyChanges()
		{
			this.IsClickSelectionAppend = false;
			this._is_moved = false;
			bool has_object_transform = this._has_object_transform;
			if (has_object_transform)
			{
				foreach (IObject current in this.GetCurrentObjects())
				{
					IGraphicObject graphicObject = current as IGraphicObject;
					bool flag = graphicObject != null;
					if (flag)
					{
						graphicObject.OnGeometryChange();
						MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.CORRECT_PIPELINES, "Object", graphicObject);
					}
				}
				// Calculation results depend on geometry, so the first factory's results are
				// cleared; when no factory exists, nothing is cleared.
				ICalculatingObject calculatingObject = (ICalculatingObject)(this._model.getFirstObject<IFactory>());
				calculatingObject?.Clear();
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene, null);
				MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, null);
				this._has_object_transform = false;
			}
		}

		/// <summary>
		/// Handles a click at the given control point. Without append mode, each object under the
		/// cursor is selected in turn. In append mode a clicked object already in the selection is
		/// removed from the group, and a group left with fewer than two members is dissolved into a
		/// single selection. A new object is added to a group, which is created around the current
		/// object if needed.
		/// </summary>
		protected void ObjectSelect(Point mouseLocationRelControl)
		{
			IObject currentObject = base.getCurrentObject();
			CGroupObject cGroupObject = null;
			List<IObject> list = new List<IObject>();
			bool flag = currentObject is CGroupObject;
			if (flag)
			{
				cGroupObject = (currentObject as CGroupObject);
				list.AddRange(cGroupObject.getObjects());
				bool flag2 = list.Count > 0;
				if (flag2)
				{
					currentObject = list.Last<IObject>();
				}
			}
			else
			{
				list.Add(currentObject);
			}
			foreach (IObject current in base.GetObjectsInRect(mouseLocationRelControl, mouseLocationRelControl, true))
			{
				IObject item = current;
				bool flag3 = list.Find((IObject o) => o == item) != null;
				bool isClickSelectionAppend = this.IsClickSelectionAppend;
				if (isClickSelectionAppend)
				{
					bool flag4 = flag3;
					if (flag4)
					{
						bool flag5 = cGroupObject != null;
						if (flag5)
						{
							cGroupObject.removeObject(item);
							bool flag6 = cGroupObject.getObjects().Length < 2;
							if (flag6)
							{
								CQuery cQuery = new CQuery((int)telrara.Data.CQueryType.SELECT_OBJECT);
								// An emptied group falls back to the removed item; otherwise the
								// sole remaining member is selected.
								bool flag7 = cGroupObject.getObjects().Length == 0;
								if (flag7)
								{
									cQuery.setParameter("Object", item);
								}
								else
								{
									cQuery.setParameter("Object", cGroupObject.getObjects()[0]);
								}
								// Dropping the reference stops the group from being reselected at
								// the end of the method.
								cGroupObject = null;
								MessageBus.sendQuery(cQuery);
								MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
							}
						}
						else
						{
							CQuery cQuery = new CQuery((int)telrara.Data.CQueryType.SELECT_OBJECT);
							cQuery.setParameter("Object", item);
							MessageBus.sendQuery(cQuery);
						}
					}
					else
					{
						bool flag8 = cGroupObject == null;
						if (flag8)
						{
							cGroupObject = new CGroupObject(new List<IObject>
							{
								currentObject
							});
						}
						cGroupObject.addObject(item, true);
						MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
					}
				}
				else
				{
					CQuery cQuery = new CQuery((int)telrara.Data.CQueryType.SELECT_OBJECT);
					cQuery.setParameter("Object", item);
					MessageBus.sendQuery(cQuery);
				}
			}
			// Any group still in play, new or modified, becomes the selection.
			bool flag9 = cGroupObject != null;
			if (flag9)
			{
				base.getCurrentObject();
				CQuery cQuery = new CQuery((int)telrara.Data.CQueryType.SELECT_OBJECT);
				cQuery.setParameter("Object", cGroupObject);
				MessageBus.sendQuery(cQuery);
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
			}
		}

		public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D a)
		{
			// Releasing the left button clears the flag first. So the select-on-release branch
			// runs only when another button is released while the left is still held and nothing
			// has moved.
			bool flag = ChangedButton == MouseButton.Left;
			if (flag)
			{
				this._is_left_mouse_button_pressed = false;
			}
			bool flag2 = !this._is_moved && this._is_left_mouse_button_pressed;
			if (flag2)
			{
				this.ObjectSelect(this._viewportLayout.GetMousePosition(mouseArgs));
			}
			// With the toggle button not checked, the tool is deactivated after one use, and
			// Deactivate also commits. Otherwise it stays active and just commits.
			bool flag3 = !this.IsToggleButtonChecked();
			if (flag3)
			{
				this.Deactivate();
			}
			else
			{
				this.ApplyChanges();
			}
			this._start_point = null;
		}

		/// <summary>
		/// The selection happens before the start point is recorded, so subclasses reading the
		/// selection in their own press handlers see the updated one.
		/// </summary>
		public override void OnMouseDown(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D a)
		{
			bool flag = ChangedButton == MouseButton.Left;
			if (flag)
			{
				this._is_left_mouse_button_pressed = true;
			}
			bool flag2 = !this._is_moved;
			if (flag2)
			{
				this.ObjectSelect(this._viewportLayout.GetMousePosition(mouseArgs));
			}
			System.Drawing.Point pt = RenderContextUtility.ConvertPoint(this._viewportLayout.GetMousePosition(mouseArgs));
			this._first_start_point_Point = new Point?(this._viewportLayout.GetMousePosition(mouseArgs));
			this._viewportLayout.ScreenToPlane(pt, Plane.XY, out this._start_point);
			// A copy, because _start_point is advanced during the drag and must not move the fixed
			// drag origin.
			this._first_start_point = (this._start_point.Clone() as Point3D);
		}

		/// <summary>
		/// Modifies the given point in place, and only when grid snapping is enabled in the
		/// settings.
		/// </summary>
		protected void SnapToGrid(Point3D point)
		{
			bool snapToGrid = CGraphicSettings.SnapToGrid;
			if (snapToGrid)
			{
				Utils.SnapToGrid(point, (double)this._viewportLayout.GetGrid().Step);
			}
		}

		/// <summary>
		/// Returns the group members when the selection is a group; otherwise a one-element list
		/// holding the current object as it is.
		/// </summary>
		protected List<IObject> GetCurrentObjects()
		{
			List<IObject> list = new List<IObject>();
			IObject currentObject = base.getCurrentObject();
			CGroupObject cGroupObject = currentObject as CGroupObject;
			bool flag = cGroupObject != null;
			if (flag)
			{
				list.AddRange(cGroupObject.getObjects());
			}
			else
			{
				list.Add(currentObject);
			}
			return list;
		}

		/// <summary>
		/// Movement counts only while the left button is held and the cursor has crossed the
		/// threshold in IsCursorMoved.
		/// </summary>
		public override void OnMouseMove(MouseEventArgs mouseArgs, Point3D a)
		{
			bool is_left_mouse_button_pressed = this._is_left_mouse_button_pressed;
			if (is_left_mouse_button_pressed)
			{
				Point3D point3D;
				bool flag = this.IsCursorMoved(mouseArgs, out point3D);
				if (flag)
				{
					// Prior property values are captured once per drag, before the first geometry
					// change, inside a single model transaction. Point objects store Orientation
					// and Location, polylines store Vertices, and zones or outdoor installations
					// also store their 3D model pose when they have one.
					bool flag2 = !this._has_object_transform;
					if (flag2)
					{
						ITransactionModel transactionModel = this._model as ITransactionModel;
						bool flag3 = transactionModel != null;
						if (flag3)
						{
							using (CStartTransactionModel.Transaction(transactionModel))
							{
								foreach (IObject current in this.GetCurrentObjects())
								{
									bool flag4 = current is IPointObject;
									if (flag4)
									{
										CPropertyHelper.SetMemento(current.getProperty("Orientation"));
										CPropertyHelper.SetMemento(current.getProperty("Location"));
									}
									else
									{
										bool flag5 = current is IPolylineObject;
										if (flag5)
										{
											CPropertyHelper.SetMemento(current.getProperty("Vertices"));
										}
									}
									bool flag6 = current is IZone || current is IOutdoorInstallationSolid;
									if (flag6)
									{
										IProperty property = current.getProperty("Location3DModel");
										bool flag7 = property != null;
										if (flag7)
										{
											CPropertyHelper.SetMemento(property);
											CPropertyHelper.SetMemento(current.getProperty("Orientation3DModel"));
										}
									}
								}
							}
						}
					}
					this.DoCursorMoved(point3D);
				}
			}
		}

		/// <summary>
		/// Applies only the step from the previous point to the current one, then advances
		/// _start_point, so the total equals the sum of the steps. Objects and their entities are
		/// edited in place, without property setters, and the viewport is regenerated for live
		/// feedback.
		/// </summary>
		protected virtual void DoCursorMoved(Point3D current)
		{
			this._is_moved = true;
			List<IObject> list = this.GetCurrentObjects();
			Transformation transf = this.MakeTransformation(this._start_point, current);
			// Zeroes the Z translation term of the matrix, so a step can never lift objects off
			// their elevation.
			transf.Matrix[2, 3] = 0.0;
			foreach (IObject obj in list)
			{
				this.ObjectTransform(obj, transf, false);
			}
			this._start_point = current;
			this._viewportLayout.Entities.Regen(null);
			this._viewportLayout.Invalidate();
			this._has_object_transform = true;
		}

		/// <summary>
		/// Projects the mouse onto the XY plane and seeds _start_point on the first move after a
		/// press or release. Both points are snapped before comparison, so with snapping on, motion
		/// inside one grid position does not count; the returned current point stays snapped. A
		/// move counts when the snapped distance exceeds 0.1.
		/// </summary>
		protected bool IsCursorMoved(MouseEventArgs mouseArgs, out Point3D current)
		{
			System.Drawing.Point pt = RenderContextUtility.ConvertPoint(this._viewportLayout.GetMousePosition(mouseArgs));
			this._viewportLayout.ScreenToPlane(pt, Plane.XY, out current);
			current.Z = 0.0;
			bool flag = this._start_point == null;
			if (flag)
			{
				this._start_point = (current.Clone() as Point3D);
			}
			Point3D point3D = this._start_point.Clone() as Point3D;
			this.SnapToGrid(current);
			this.SnapToGrid(point3D);
			return Vector3D.Subtract(current, point3D).Length > 0.1;
		}

		/// <summary>
		/// Transforms a point object's Location or a polyline's vertices. With is_set_property, new
		/// values go through setPropertyValue and the entity is left alone. Otherwise coordinates
		/// are overwritten in place and the entity is transformed too, to match.
		/// </summary>
		protected virtual void ObjectTransform(IObject obj, Transformation t, bool is_set_property)
		{
			IPointObject pointObject = obj as IPointObject;
			bool flag = pointObject != null;
			if (flag)
			{
				Point3D point3D = t * pointObject.Location;
				// Snapping applies only to pure translations, so a rotation keeps the exact
				// rotated position.
				bool flag2 = t.IsTranslation && CGraphicSettings.SnapToGrid;
				if (flag2)
				{
					Utils.SnapToGrid(point3D, (double)this._viewportLayout.GetGrid().Step);
				}
				bool flag3 = is_set_property;
				if (flag3)
				{
					pointObject.setPropertyValue<Point3D>("Location", point3D);
				}
				else
				{
					pointObject.Location.X = point3D.X;
					pointObject.Location.Y = point3D.Y;
					pointObject.Location.Z = point3D.Z;
				}
			}
			else
			{
				IPolylineObject polylineObject = obj as IPolylineObject;
				bool flag4 = polylineObject != null;
				if (flag4)
				{
					bool flag5 = is_set_property;
					if (flag5)
					{
						List<Point3D> list = new List<Point3D>(polylineObject.Vertices.Count);
						for (int i = 0; i < polylineObject.Vertices.Count; i++)
						{
							list.Add(t * polylineObject.Vertices[i]);
						}
						polylineObject.setPropertyValue<List<Point3D>>("Vertices", list);
					}
					else
					{
						for (int j = 0; j < polylineObject.Vertices.Count; j++)
						{
							polylineObject.Vertices[j] = t * polylineObject.Vertices[j];
						}
					}
				}
			}
			IGraphicObject graphicObject = obj as IGraphicObject;
			bool flag6 = graphicObject != null && !is_set_property;
			if (flag6)
			{
				graphicObject.GetEntity()?.TransformBy(t);
			}
		}

		/// <summary>
		/// Fuel station sections map to null and are excluded from editing; every other object is
		/// acted on as itself.
		/// </summary>
		protected override IObject castToParent(IObject obj)
		{
			bool flag = obj is IFuelStationSection;
			IObject result;
			if (flag)
			{
				result = null;
			}
			else
			{
				result = obj;
			}
			return result;
		}
	}
}
