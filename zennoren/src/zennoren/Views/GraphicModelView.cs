/*
 * Draws the model's graphic objects in an Eyeshot viewport and keeps it in step with message-bus
 * notifications. initialize subscribes all handlers, and each of them uses _viewport, so
 * linkWithControl must supply the viewport before any message arrives. A full rebuild through
 * update2 clears the viewport and every object's cached entity, then recreates entities with
 * buildings last, reapplies selection highlighting and then the 2D or 3D camera mode. On project
 * save the camera and the Is2DView flag are written to a single model-held view object, and on
 * project load they are read back from it. Selection highlighting follows the current object or
 * the members of a current group, moving to the incident master object when one resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using telrara.Buses;
using telrara.Executors;
using telrara.Helpers;
using telrara.Objects;
using telrara.Views;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;

namespace zennoren.Views
{
	public class GraphicModelView : CCursorView
	{
		/// <summary>
		/// Assigned only in linkWithControl when the control is an Eyeshot Model, and null until
		/// then.
		/// </summary>
		protected devDept.Eyeshot.Model _viewport;

		public override bool isCreatable()
		{
			return true;
		}

		public override void initialize()
		{
			base.initialize();
			addComponentName("viewportLayout1");
			// ModelChanged only repaints; entities are rebuilt only by the recreate message below.
			MessageBus.subscribeToMessage(MessageDefinitions.ModelChanged, o => {
				_viewport.Invalidate();
			});
			MessageBus.subscribeToMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_INVALIDATE, o => {
				_viewport.Invalidate();
			});
			MessageBus.subscribeToMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES, OnMessage);

			// The code right after RECREATE_ALL_ENTITIES regenerates field-point entities in
			// place, without clearing the viewport.
			MessageBus.subscribeToMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES + 1, OnRegenFieldpoints);

			MessageBus.subscribeToMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_2D3D_VIEW, o => {
				Update2D3DView();
			});

			MessageBus.subscribeToMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, o => {
				onCursorChanged();
			});

			MessageBus.subscribeToMessage(MessageDefinitions.ProjectSaving, o =>
			{
				StoreCameraView(o);
			});

			MessageBus.subscribeToMessage(MessageDefinitions.ProjectLoaded, o =>
			{
				RestoreCameraView(o);
			});

			MessageBus.subscribeToMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_LOOK_AT_ENTITY, o => LookAtEntity(o));
		}


		/// <summary>
		/// Non-Entity payloads are ignored. In 2D mode the first argument to OrientCamera keeps the
		/// entity's X and Y with the camera's current Z. For example, camera Z 100 and entity at
		/// (10,20,0) give (10,20,100). In 3D the camera keeps its location and is aimed at the
		/// entity.
		/// </summary>
		private void LookAtEntity(object o)
		{
			Entity entity = o as Entity;
			if (entity != null)
			{
				Point3D point = Utils.GetEntityLocation(entity);
				_viewport.AnimateCamera = true;

				if (ConfigBus.getParameter<bool>("Is2DView", false))
				{
					Point3D new_location = point.Clone() as Point3D;
					new_location.Z = _viewport.Camera.Location.Z;
					_viewport.OrientCamera(new_location, point);
				}
				else
				{
					_viewport.OrientCamera(_viewport.Camera.Location, point);
				}

				_viewport.Invalidate();
				// Pumps pending UI work so the animated move is processed while AnimateCamera is
				// still true; animation is switched off again afterwards.
				ThreadHelper.DoEvents();

				_viewport.AnimateCamera = false;
			}
		}

		/// <summary>
		/// Finds field-point sets by reflection: a FieldPoints property holds one set, and a
		/// FieldPointsByWind property holds one set per wind state. The HashSet keeps an instance
		/// shared by several objects or wind states from being regenerated twice. Objects with
		/// neither property, or with null values, add nothing.
		/// </summary>
		private void OnRegenFieldpoints(object obj)
		{
			HashSet<CFieldPoints> field_points = new HashSet<CFieldPoints>();

			foreach (var o in _model.getAllObjects())
			{
				var fp_property = o.GetType().GetProperty("FieldPoints");
				if (fp_property != null)
				{

					CFieldPoints fp = fp_property.GetValue(o, null) as CFieldPoints;
					if (fp != null)
					{
						field_points.Add(fp);
					}
				}


				fp_property = o.GetType().GetProperty("FieldPointsByWind");
				if (fp_property != null)
				{
					var fp_dict = fp_property.GetValue(o, null) as Dictionary<EWindState, CFieldPoints>;
					if (fp_dict != null)
					{
						foreach (CFieldPoints fp in fp_dict.Values)
						{
							field_points.Add(fp);
						}
					}
				}


			}

			// One RegenParams instance is shared by every entity regenerated below.
			RegenParams param = new RegenParams(0, null);

			foreach (CFieldPoints fps in field_points)
			{
				Entity entity = fps.GetEntity();
				// The legend is updated even when the set has no entity yet.
				fps.UpdateLegend();

				if (entity != null)
				{
					entity.Regen(param);
				}
			}

			// After the individual regenerations, the viewport's whole entity list is regenerated
			// once and repainted.
			_viewport.Entities.Regen();
			_viewport.Invalidate();
		}

		public override void linkWithControl(object control)
		{
			if (control is devDept.Eyeshot.Model)
			{
				_viewport = control as devDept.Eyeshot.Model;
			}
		}

		protected void OnMessage(object obj)
		{
			update2();
		}

		/// <summary>
		/// Does nothing; entities are rebuilt only through update2.
		/// </summary>
		public override void update()
		{
		}

		/// <summary>
		/// Switches off any interactive action, empties entities, blocks and materials, then drops
		/// every graphic object's cached entity so that Create builds fresh ones rather than
		/// reusing cleared ones.
		/// </summary>
		private void Reset()
		{

			_viewport.ActionMode = devDept.Eyeshot.actionType.None;
			_viewport.Clear();
			_viewport.Blocks.Clear();
			_viewport.Materials.Clear();

			foreach (IGraphicObject io in _model.getObjectsCast<IGraphicObject>())
			{
				io.ClearEntity();
			}
		}

		/// <summary>
		/// The current object is expanded into its members when it is a group, and is taken alone
		/// otherwise. Non-building objects update their entities in the first pass. Buildings are
		/// collected and updated only after all the others.
		/// </summary>
		private void Create()
		{
			IObject current_obj = getCurrentObject();
			List<IObject> cur_objs = new List<IObject>();
			CGroupObject cur_grp = current_obj as CGroupObject;
			if (cur_grp != null)
			{
				cur_objs.AddRange(cur_grp.getObjects());
			}
			else
			{
				cur_objs.Add(current_obj);
			}

			List<IBuilding> buildings = new List<IBuilding>();

			foreach (IGraphicObject io in _model.getObjectsCast<IGraphicObject>())
			{
				IBuilding bld = io as IBuilding;

				if (bld != null)
				{
					buildings.Add(bld);
				}
				else
				{
					io.UpdateEntities();
					// While underground apparatus is hidden, a selected non-building whose
					// substance owner is an underground cistern, pipeline or magistral gets its
					// owner rebuilt with the flag briefly off, so it still shows. The flag is then
					// set back to true, which is its value in this branch. Owners that are none of
					// these, or are not underground, are skipped.
					if (ConfigBus.getParameter<bool>("IsHideUnderGroundApparates", false))
					{
						IObjectWithSubstance iows = cur_objs.Contains(io) ? io.getObjectCast<IObjectWithSubstance>() : null;
						if (iows != null)
						{
							ICistern cist = iows as ICistern;
							if (cist == null || !cist.IsUnderGround)
							{
								IPipeline pipe = iows as IPipeline;
								if (pipe == null || !pipe.IsUnderGround)
								{
									IMagistral magist = iows as IMagistral;
									if (magist == null || !magist.IsUnderGround)
									{
										continue;
									}
								}
							}
							ConfigBus.setParameter("IsHideUnderGroundApparates", false);
							iows.UpdateEntities();
							ConfigBus.setParameter("IsHideUnderGroundApparates", true);
						}
					}
				}
			}

			foreach (IBuilding bld in buildings)
			{
				bld.UpdateEntities();
			}
		}

		/// <summary>
		/// Off the viewport's thread it reruns itself on the main thread and waits. The order
		/// matters: Reset must empty everything before Create, and selection and view mode are
		/// applied to the new entities.
		/// </summary>
		public void update2()
		{
			if (!_viewport.Dispatcher.CheckAccess())
			{
				ThreadHelper.RunInMainThreadWait(() => { update2(); });
				return;
			}

			Reset();
			Create();
			onCursorChanged();
			Update2D3DView();
		}

		/// <summary>
		/// Uses a synchronous Dispatcher.Invoke when called off the viewport's thread, so callers
		/// return only after the mode is applied.
		/// </summary>
		private void Update2D3DView()
		{
			if (!_viewport.Dispatcher.CheckAccess())
			{
				_viewport.Dispatcher.Invoke(() => { Update2D3DView(); });
				return;
			}

			// In 2D mode rotation is disabled, the view cube is hidden and projection becomes
			// orthographic before the planes are adjusted and the dimetric view is set. Any
			// exception from SetView is swallowed so the rest still applies. In 3D mode rotation
			// and the cube return and projection becomes perspective.
			if (ConfigBus.getParameter<bool>("Is2DView", false))
			{
				//disable movement
				_viewport.Rotate.Enabled = false;

				//remove the icon		
				_viewport.GetViewCubeIcon().Visible = false;

				//Get the camera from the viewport
				var camera = _viewport.Camera;
				if (camera.ProjectionMode != projectionType.Orthographic)
				{
					camera.ProjectionMode = projectionType.Orthographic;
				}

				//set the view for the camera
				_viewport.AdjustNearAndFarPlanes();
				try
				{
					_viewport.SetView(viewType.Dimetric, false, _viewport.AnimateCamera);
				}
				catch
				{

				}
			}
			else
			{
				//enable movement			 
				_viewport.Rotate.Enabled = true;

				_viewport.GetViewCubeIcon().Visible = true;

				//Reset the projection
				if (_viewport.Camera.ProjectionMode != projectionType.Perspective)
				{
					//Reset the projection
					_viewport.Camera.ProjectionMode = projectionType.Perspective;
				}
			}

			_viewport.Invalidate();
		}

		/// <summary>
		/// With no view object in the model, sends a CREATE_OBJECT query for a
		/// CGraphicModelViewObject and returns what it yields. With exactly one, returns it. With
		/// two or more, returns null, so storing and restoring then do nothing.
		/// </summary>
		private IGraphicModelViewObject GetGraphicModelViewObject()
		{
			IGraphicModelViewObject graphic_model_view_object = null;
			List<IGraphicModelViewObject> graphic_model_view_objects = Model.getObjectsCast<IGraphicModelViewObject>();
			if (!graphic_model_view_objects.Any())
			{
				CQuery query = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CGraphicModelViewObject");
				MessageBus.sendQuery(query);
				graphic_model_view_object = query.getParameter<IObject>("Object") as IGraphicModelViewObject;
			}
			else if (graphic_model_view_objects.Count == 1)
			{
				graphic_model_view_object = graphic_model_view_objects[0];
			}
			return graphic_model_view_object;
		}

		/// <summary>
		/// Uses the payload when it is a view object, otherwise the model's one. The saved camera
		/// is disposed as soon as SetCamera returns.
		/// </summary>
		private void StoreCameraView(object obj)
		{
			IGraphicModelViewObject graphic_model_view_object = obj as IGraphicModelViewObject;
			if (graphic_model_view_object == null)
			{
				graphic_model_view_object = GetGraphicModelViewObject();
			}

			if(graphic_model_view_object != null)
			{
				_viewport.SaveView(out Camera camera);
				using (camera)
				{
					graphic_model_view_object.Is2DView = ConfigBus.getParameter<bool>("Is2DView", false);
					graphic_model_view_object.SetCamera(camera);
				}
			}
		}

		/// <summary>
		/// Runs on the main thread and waits when called elsewhere. Is2DView is set from the stored
		/// object before the camera is restored. The Is2DViewInstrument is then run through the
		/// bus.
		/// </summary>
		private void RestoreCameraView(object obj)
		{
			if (!ThreadHelper.IsMainThread())
			{
				ThreadHelper.RunInMainThreadWait(() => { RestoreCameraView(obj); });
				return;
			}

			IGraphicModelViewObject graphic_model_view_object = obj as IGraphicModelViewObject;
			if (graphic_model_view_object == null)
			{
				graphic_model_view_object = GetGraphicModelViewObject();
			}

			if (graphic_model_view_object != null)
			{
				Camera camera = graphic_model_view_object.GetCamera();
				ConfigBus.setParameter("Is2DView", graphic_model_view_object.Is2DView);

				_viewport.RestoreView(camera);
				_viewport.AdjustNearAndFarPlanes();
				_viewport.Invalidate();

				MessageBus.sendMessage(MessageDefinitions.RunInstrument, "Is2DViewInstrument");
			}
		}

		/// <summary>
		/// When the current object has a different incident master, the master's objects are
		/// highlighted with IsRiskVisible forced false. The original object is kept as a ghost and
		/// highlighted after the flag is set back to its prior value. A group or substance has no
		/// master, so its own members are highlighted.
		/// </summary>
		public override void onCursorChanged()
		{
			base.onCursorChanged();
			IObject cur_obj = getCurrentObject();
			IObject mos_obj = rskIncidentsTreeView.GetCurrentMasterObject(cur_obj);
			bool risk_visible = ConfigBus.getParameter<bool>("IsRiskVisible", true);
			List<ISelectedEntityObject> ghost_objs = new List<ISelectedEntityObject>();

			if (mos_obj != null && cur_obj != mos_obj)
			{
				ISelectedEntityObject seo = cur_obj as ISelectedEntityObject;
				if (seo != null)
				{
					ghost_objs.Add(seo);
				}
				cur_obj = mos_obj;
				ConfigBus.setParameter("IsRiskVisible", false);
			}

			List<IObject> objects = new List<IObject>();
			CGroupObject cur_grp = cur_obj as CGroupObject;
			if (cur_grp != null)
			{
				objects.AddRange(cur_grp.getObjects());
			}
			else if(cur_obj != null)
			{
				objects.Add(cur_obj);
			}

			List<ISelectedEntityObject> selectedskItems = new List<ISelectedEntityObject>();

			// Every selectable-entity object outside the list is deselected first. The listed ones
			// are selected after the loop, once the others are cleared.
			foreach (ISelectedEntityObject io in _model.getObjectsCast<ISelectedEntityObject>())
			{
				if (objects.Contains(io as IObject))
				{
					selectedskItems.Add(io);
				}
				else
				{
					io.SetSelectedEntity(false);
				}
			}

			selectedskItems.ForEach((o) => { o.SetSelectedEntity(true); });
			ConfigBus.setParameter("IsRiskVisible", risk_visible);
			ghost_objs.ForEach((o) => { o.SetSelectedEntity(true); });
			_viewport.Invalidate();
		}
	}
}
