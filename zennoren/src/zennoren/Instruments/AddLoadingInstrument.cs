/*
 * Shared base for tools that add apparates, stations and connections. Activate creates the objects
 * and tries to join the new one to the previously selected pipeline or tank, or to its new parent
 * pipeline or flexible connection. If none of these applies, it enters a drag mode: OnMouseMove
 * moves the entity, kept inside the parent polygon when there is one, and OnMouseUp places the
 * object or deletes it. Deactivate passes the created objects to SetMemento and empties the list;
 * Cancel deletes them.
 */
using telrara.Buses;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Zones;
using zennoren.Instruments;
using zennoren.Model;
using zennoren.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace zennoren.Instruments
{
	public abstract class AddLoadingInstrument : CZennoRenDrawableCreateObjectInstrument
	{
		/// <summary>
		/// Outline of the parent polygon in world coordinates, or null when placement is
		/// unconstrained.
		/// </summary>
		protected List<devDept.Geometry.Point3D> Vertices;
		/// <summary>
		/// Last point known to lie inside Vertices; the object lands here when the mouse leaves the
		/// polygon.
		/// </summary>
		protected devDept.Geometry.Point3D _lastCorrectPoint;

		/// <summary>
		/// Objects returned by CreateObjects in Activate; Deactivate empties the list and Cancel
		/// deletes them.
		/// </summary>
		private List<telrara.Objects.IObject> _created_objects;

		public override void initialize()
		{
			base.initialize();
		}

		public override bool isCreatable()
		{
			return true;
		}

		protected override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
		{
			// "Empty" means the object has no IObjectWithSubstance children. Example: class name
			// CTankFixedCoverLiquid with an empty liquid pipeline current returns that pipeline.
			// Every other case gives the apparates manager, or null without a factory.
			if (!obj.getChildsCast<IObjectWithSubstance>().Any())
			{
				if (_classNames.Exists(name => name.Contains("Liquid")))
				{
					if (obj is IPipelineLiquid || obj is IFlexibleConnectionLiquid)
						return obj;
				}
				else if (_classNames.Exists(name => name.Contains("Gas")))
				{
					if (obj is IPipelineGas || obj is IFlexibleConnectionGas)
						return obj;
				}
			}

			return _model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>();
		}

		protected override telrara.Objects.IObject findParent()
		{
			return castToParent(getCurrentObject());
		}

		public override void select()
		{
			base.select();
		}

		protected override void Activate()
		{
			base.Activate();
			// The object selected before creation; it is compared below with the current object
			// after creation.
			var apparate = getCurrentObject();

			_created_objects = CreateObjects();

			if (_CreatingCancelled)
				return;

			var cur_obj = getCurrentObject();
			IFuelStation station = cur_obj as IFuelStation;
			if (station != null)
			{
				IPipeline pipeline = apparate as IPipeline;
				if (pipeline != null)
					if (!pipeline.getChildsCast<IObjectWithSubstance>().Any())
					{
						// A same-phase station moves to the pipeline's last vertex and accepts the
						// pipeline. On a liquid/gas mismatch nothing is joined, but the method
						// still returns here.
						if ((station is ILiquidStation && pipeline is IPipelineLiquid) || (station is IGasStation && pipeline is IPipelineGas))
						{
							MoveTo(cur_obj, pipeline.Vertices[pipeline.Vertices.Count - 1]);
							station.AcceptPipeline(pipeline);
							Deactivate();
						}

						MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED);
						return;
					}
			}

			ITank tank = apparate as ITank;
			// A tank still directly under the apparates manager gets wrapped by the new same-phase
			// flexible connection. The connection moves to the tank, takes its substance and
			// becomes the tank's parent.
			if (tank != null && tank.getParent() is IApparatesManager)
			{
				ITechApparateLiquid tankLiquid = tank as ITechApparateLiquid;
				if (tankLiquid != null)
				{
					IFlexibleConnectionLiquid lConn = cur_obj as IFlexibleConnectionLiquid;
					if (lConn != null)
					{
						MoveTo(cur_obj, tank.Location);
						// Change notifications stay off while the substance and parent are set,
						// and are switched back on after UpdateEntities.
						cur_obj.IsChangeNotificationEnabled = false;
						lConn.Substance = tankLiquid.Substance;
						tank.setParent(cur_obj);
						lConn.UpdateEntities();
						cur_obj.IsChangeNotificationEnabled = true;
						Deactivate();
						MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED);
						return;
					}
				}
			}

			// Same steps as the liquid case, for gas tanks and gas flexible connections.
			ITank tankGas = apparate as ITank;
			if (tankGas != null && tankGas.getParent() is IApparatesManager)
			{
				ITechApparateGas tankGass = tankGas as ITechApparateGas;
				if (tankGass != null)
				{
					IFlexibleConnectionGas fConn = cur_obj as IFlexibleConnectionGas;
					if (fConn != null)
					{
						MoveTo(cur_obj, tankGas.Location);
						cur_obj.IsChangeNotificationEnabled = false;
						fConn.Substance = tankGass.Substance;
						tankGas.setParent(cur_obj);
						fConn.UpdateEntities();
						cur_obj.IsChangeNotificationEnabled = true;
						Deactivate();
						MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED);
						return;
					}
				}
			}

			IPipeline pipe = cur_obj?.getParent() as IPipeline;
			if (pipe != null)
			{
				// With no inlet, the object goes to the first vertex and is spliced in between the
				// pipeline and its former parent, so the pipeline becomes its child. Otherwise the
				// object goes to the last vertex.
				if (pipe.Inlet == null)
				{
					MoveTo(cur_obj, pipe.Vertices[0]);
					cur_obj.setParent(pipe.getParent());
					pipe.setParent(cur_obj);
				}
				else
					MoveTo(cur_obj, pipe.Vertices[pipe.Vertices.Count - 1]);

				var obj = cur_obj as IObjectWithSetSubstance;
				if (obj != null)
				{
					cur_obj.IsChangeNotificationEnabled = false;
					obj.Substance = pipe.Substance;
					if (pipe is IPipelineGas && cur_obj is ITechApparateGas)
						(cur_obj as ITechApparateGas).GasState = pipe.Inlet.getObjectCast<ITechApparateGas>().GasState;
					cur_obj.IsChangeNotificationEnabled = true;
				}

				// This path does not return early, so the final line sends CALCULATION_FINISHED.
				Deactivate();
			}
			else
			{
				IFlexibleConnection fConn = cur_obj?.getParent() as IFlexibleConnection;
				// Only same-phase pairs qualify, such as a liquid apparate under a liquid flexible
				// connection.
				if (fConn != null &&
				    ((cur_obj is ITechApparateLiquid && fConn is IFlexibleConnectionLiquid) || (cur_obj is ITechApparateGas && fConn is IFlexibleConnectionGas)))
				{
					MoveTo(cur_obj, fConn.Location);
					cur_obj.IsChangeNotificationEnabled = false;
					var obj = cur_obj as IObjectWithSetSubstance;
					if (obj != null)
					{
						obj.Substance = fConn.Substance;
					}

					cur_obj.IsChangeNotificationEnabled = true;
					Deactivate();
					MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED);
					return;
				}

				IGraphicObject graphicObject = cur_obj as IGraphicObject;

				// An object without geometry cannot be dragged, so creation is cancelled.
				if (graphicObject == null)
					Cancel();
				else
				{
					// Starts drag mode. With a polygon parent, movement is limited to that outline
					// and starts from its centroid.
					_entity = graphicObject.GetEntity();
					_is_draw_overlay = true;
					Vertices = null;

					IPolygonObject polygonParent = cur_obj.getParent() as IPolygonObject;
					if (polygonParent != null)
					{
						Vertices = polygonParent.Vertices;
						_lastCorrectPoint = new AreaProperties(Vertices).Centroid;
					}
				}
			}

			MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.CALCULATION_FINISHED);
		}

		protected void MoveTo(telrara.Objects.IObject obj, Point3D point3D)
		{
			// Only point objects are moved; any other object is left unchanged.
			var apparate = obj as IPointObject;
			if (apparate != null)
			{
				// When the point is equal, the entities are refreshed instead of Location being
				// reassigned.
				if (point3D.Equals(apparate.Location))
				{
					apparate.UpdateEntities();
					return;
				}

				// A clone is assigned, so the object never shares a Point3D instance with a
				// pipeline vertex or with _lastCorrectPoint.
				apparate.Location = point3D.Clone() as Point3D;
			}
		}

		public override void OnMouseUp(MouseEventArgs mouseArgs, MouseButton ChangedButton, Point3D mouseLocation)
		{
			if (!_is_draw_overlay || _viewportLayout == null)
				return;

			// Only the first created point object is placed.
			var apparate = _created_objects.FindAll(o => o is IPointObject).FirstOrDefault();
			if (apparate is IPointObject)
			{
				if (ChangedButton == MouseButton.Left)
				{
					// With the left button, constrained placement uses the last in-polygon point
					// instead of the raw mouse location. Any other button deletes the object.
					if (Vertices != null)
						MoveTo(apparate, _lastCorrectPoint);
					else
						MoveTo(apparate, mouseLocation);
					IsRepeatInstrument = true;
				}
				else
				{
					_created_objects.Remove(apparate);
					DeleteObject(apparate);
				}
			}

			Deactivate();
		}

		protected override void Deactivate()
		{
			base.Deactivate();

			_lastCorrectPoint = null;
			_is_draw_overlay = false;
			_entity = null;

			// The created objects are checked, passed to SetMemento when the model is
			// transactional, and then cleared, so a later Cancel deletes nothing.
			if (_created_objects != null)
			{
				CheckNewObjectCorrect(_created_objects);
				(_model as telrara.Model.ITransactionModel)?.SetMemento(_created_objects);
				_created_objects.Clear();
			}

			RepeatInstrument();
		}

		public override void Cancel()
		{
			if (_created_objects != null)
			{
				// Non-tank objects are deleted first, iterating over a copy because the loop
				// changes the list. RemoveAll then deletes the remaining tanks, so every created
				// object ends up deleted.
				foreach (var obj in new List<telrara.Objects.IObject>(_created_objects.Where(o => !(o is ITank))))
				{
					_created_objects.Remove(obj);
					DeleteObject(obj);
				}

				_created_objects.RemoveAll(obj =>
				                           {
					                           DeleteObject(obj);
					                           return true;
				                           });
			}

			base.Cancel();
		}

		public override void OnMouseMove(MouseEventArgs mouseArgs, Point3D mouseLocation)
		{
			if (!_is_draw_overlay || _viewportLayout == null || _entity == null)
				return;

			Point3D correctPoint = CheckPolygon(mouseLocation);

			// The entity's current position is its bounding-box centre with Z set to 0, or the
			// origin when the box is unset.
			Point3D entityCurPoint = _entity.BoxMax == null ? new Point3D() : (_entity.BoxMax + _entity.BoxMin) / 2;
			entityCurPoint.Z = 0;

			if (_lastCorrectPoint == null)
				_lastCorrectPoint = entityCurPoint;

			var vector = Vector3D.Subtract(correctPoint, entityCurPoint);
			// Moves shorter than 0.1 units are ignored. Example: centre (10,10,0) and target
			// (10.05,10,0) give a length of 0.05, so no translation or regeneration happens.
			if (vector.Length > 0.1)
			{
				_entity.Translate(vector);
				_lastCorrectPoint = correctPoint;
				_viewportLayout.Entities.Regen();
				_viewportLayout.Invalidate();
			}
		}

		/// <summary>
		/// Draws nothing, because the preview is the entity translated in OnMouseMove.
		/// </summary>
		public override void DrawOverlay(Point3D mouseLocation)
		{
		}

		protected Point3D CheckPolygon(Point3D mouseLocation)
		{
			Point3D correctPoint = mouseLocation;

			if (Vertices != null)
			{
				// The inside test runs in screen space: the outline is projected, and the mouse
				// point is projected with Z cleared.
				List<Point3D> screenVertices = Utils.WorldToScreen(_viewportLayout, Vertices);
				Point3D screenPoint = _viewportLayout.WorldToScreen(mouseLocation);
				screenPoint.Z = 0;
				// Outside the polygon, the last inside point keeps being returned, so the preview
				// stops short of the edge. Inside, the mouse point is recorded and returned.
				if (!Region.CreatePolygon(screenVertices.ToArray()).IsPointInside(screenPoint))
					correctPoint = _lastCorrectPoint;
				else
					_lastCorrectPoint = correctPoint;
			}

			return correctPoint;
		}
	}
}
