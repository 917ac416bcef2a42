/*
 * Models a liquid tank with a floating cover as a vertical cylinder of diameter D and height H. It
 * is drawn as a cylinder mesh or, when an override 3D model is enabled and builds, as a block
 * reference. Editing H rebuilds the geometry, redraws the scene and lowers the liquid level to H
 * if it was above. The standard events tree adds two depressurization sizes, a destruction, a gap
 * fire and an all-square fire incident, each tied to QLive. IsIncidentsQrateModified reports
 * whether any of them now has a non-default frequency.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Objects;
using telrara.Properties;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Incidents;
using zennoren.Objects.Incidents;
using System;
using System.Linq;
using CPZennorenResources = zennoren.Properties.Resources;

namespace zennoren.Objects
{
	class CTankFloatCoverLiquid : CTankLiquid, ITankFloatCover
	{
		/// <summary>
		/// Tank height in metres, bound to the H property; the constructor default of 18 matches
		/// the initial liquid level.
		/// </summary>
		protected double _H;

        public CTankFloatCoverLiquid()
		{
			// Defaults give a 28.5 m diameter, 18 m high tank whose liquid level starts level with
			// the top.
			_V = 10000;
			_H = 18;
			_D = 28.5;
			_Hliquid = _H;
		}

		public override string getDefaultName()
		{
			return CPZennorenResources.TankFloatCover;
		}


		public override void initialize()
		{
			base.initialize();

			var h = new CDoubleProperty("H", this, "_H");
			h.DisplayName = CPZennorenResources.Height;
			h.Category = "10_Calc";
			h.isInReport = true;
			h.Format = "0.##";
			h.MeasureUnit = Resources.muMeter;
			h.MinValue = 1;
			h.MaxValue = 30;
			h.isAffectsTheResult = true;

			// Only user edits run this. After the geometry rebuild, a liquid level above the new
			// height is clamped: lowering H from 18 to 12 sets Hliquid to 12. The property-changed
			// message then announces the new level.
			h.OnChangedByUser = _ =>
			{
				OnGeometryChange();
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene);

				if (_H < _Hliquid)
				{
					Hliquid = _H;

					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
				}
			};
			addProperty(h);

			// Refreshes property conditions for this object only, without children, once the H
			// property is registered.
			UpdatePropertiesCondition(false);
		}

        public override void Destroy()
        {
            base.Destroy();

			// The scene entity and the override block are each disposed, removed and nulled, so
			// later calls such as SetSelectedEntity see no entity.
			if (_entity != null)
				EyeShotEntityHelper.DisposeAndRemove(_entity);
			_entity = null;

			if (_block_3DModel != null)
				EyeShotEntityHelper.DisposeAndRemove(_block_3DModel);
			_block_3DModel = null;
		}

        public override void GetRH(out double R, out double H)
		{
			// Radius and height of the cylinder; D = 28.5 gives R = 14.25.
			R = D / 2;
			H = this.H;
		}

		public override string ImageName => "TankFloatCover.png";

        public double H { get => _H; 
			set => _H = value; }

		void RecreateEntity()
		{
			// Selection is read before ClearEntity discards the old entity, so the rebuilt one can
			// be reselected.
			bool selected = (_entity != null && _entity.Selected);

			ClearEntity();
			CreateEntity();

			if (selected)
				SetSelectedEntity(selected);

			AddToScene();
		}
		void CreateEntity()
		{
			// CreateOverride3DModel is only tried when the override flag is set; if it returns
			// false the plain cylinder is built instead.
			if (IsDrawOverride3DModel && CreateOverride3DModel())
			{
				_entity = new BlockReference(getId());
			}
			else
			{
				// Cylinder of radius D/2 and height H with 30 segments around.
				Mesh m = Mesh.CreateCylinder(D / 2, H, 30);
                m.LightWeight = true;
                m.LineWeight = Single.NaN;

                _entity = m;
			}

			// Only X and Y of the location are applied, so the tank stands on z = 0; EntityData
			// points back to this object from the scene entity.
			_entity.Translate(_Location.X, _Location.Y, 0);
			_entity.EntityData = this;
		}


		public override void UpdateEntities()
		{
			RecreateEntity();

			// A parent that is a flexible connection has its entities rebuilt too, after the
			// tank's entity has changed.
			if (_parent is IFlexibleConnection fc)
				fc.UpdateEntities();

			UpdateVisible();
		}



		public override void SetSelectedEntity(bool selected)
		{
			if (_entity == null)
				return;

			_entity.Selected = selected;
			// A selected entity stays visible even when the object is disabled.
			_entity.Visible = selected || IsEnabled;
			base.SetSelectedEntity(selected);
		}



		/// <summary>
		/// Default incident frequencies, written by SetStandardEventsTree and compared by
		/// IsIncidentsQrateModified.
		/// </summary>
		double StandardQrateOfDepressurizationIncident_25 => 88E-6;

		double StandardQrateOfDepressurizationIncident_100 => 12E-6;

		double StandardQrateOfDestructionIncident => 5E-6;

		double StandardQrateOfGapFireIncident => 4.6E-3;

		double StandardQrateOfAllSquareFireIncident => 0.93E-3;


		public override void SetStandardEventsTree()
		{
			// The old tree is cleared before the check, so with the standard tree switched off the
			// method only clears it.
			this.ClearEventsTree();

			if (!IsUsingStandardEventsTree)
				return;


			// Each incident is tied to QLive through PropertyOnWhichDepends, and UpdateQ runs only
			// after Qrate and that link are set.
			var propOnWhichDepend = getProperty("QLive") as CDoubleProperty;


			if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident i25)
            {
				i25.d = 25;
				i25.SetCorrespondingName();
				i25.Qrate = StandardQrateOfDepressurizationIncident_25;
				i25.PropertyOnWhichDepends = propOnWhichDepend;
				i25.UpdateQ();

				// Depressurization and destruction incidents are registered through the
				// ADDINCIDENTEVENTSTREE query; the fire incidents below instead get their event
				// object created directly under them.
				var q25 = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				q25.setParameter("Incident", i25);
				MessageBus.sendQuery(q25);
			}


			if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident i100)
            {
				i100.d = 100;
				i100.SetCorrespondingName();
				i100.Qrate = StandardQrateOfDepressurizationIncident_100;
				i100.PropertyOnWhichDepends = propOnWhichDepend;
				i100.UpdateQ();

				var q100 = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				q100.setParameter("Incident", i100);
				MessageBus.sendQuery(q100);
			}


			if (Utils.CreateObject("CDestructionIncident", this) is CDestructionIncident ii)
            {
				ii.Qrate = StandardQrateOfDestructionIncident;             
				ii.PropertyOnWhichDepends = propOnWhichDepend;
				ii.UpdateQ();

				var qi = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				qi.setParameter("Incident", ii);
				MessageBus.sendQuery(qi);
			}


			if (Utils.CreateObject("CGapFireIncident", this) is CGapFireIncident gfi)
            {
				gfi.Qrate = StandardQrateOfGapFireIncident;            
				gfi.PropertyOnWhichDepends = propOnWhichDepend;
				gfi.UpdateQ();

				Utils.CreateObject("CGapFireEvent", gfi);
			}
			

			if (Utils.CreateObject("CAllSquareFireIncident", this) is CAllSquareFireIncident afi)
            {
				afi.Qrate = StandardQrateOfAllSquareFireIncident;            
				afi.PropertyOnWhichDepends = propOnWhichDepend;
				afi.UpdateQ();

				Utils.CreateObject("CAllSquareFireEvent", afi);
			}

		}


		
		public override bool IsIncidentsQrateModified
		{
			get
			{
				// Depressurization incidents are matched by diameter d. A missing incident counts
				// as unmodified, and the first Qrate that differs beyond EqualsApproximately
				// returns true.
				var ichilds = getChildsCast<CDepressurizationIncident>();

				(double diameter, double q)[] values =
				{				
					(25, StandardQrateOfDepressurizationIncident_25),
					(100, StandardQrateOfDepressurizationIncident_100)
				};

				foreach (var value in values)
				{
					var idep = ichilds.FirstOrDefault(i => i.d == value.diameter);

					if (idep != null)
					{
						if (!CCommonFunctions.EqualsApproximately(idep.Qrate, value.q))
							return true;
					}
				}


				// The remaining incident kinds are looked up as direct children only.
				var iin = getDirectChildCast<CDestructionIncident>();

				if (iin != null)
				{
					if (!CCommonFunctions.EqualsApproximately(iin.Qrate, StandardQrateOfDestructionIncident))
						return true;
				}



				var igf = getDirectChildCast<CGapFireIncident>();

				if (igf != null)
				{
					if (!CCommonFunctions.EqualsApproximately(igf.Qrate, StandardQrateOfGapFireIncident))
						return true;
				}



				var iaf = getDirectChildCast<CAllSquareFireIncident>();

				if (iaf != null)
				{
					if (!CCommonFunctions.EqualsApproximately(iaf.Qrate, StandardQrateOfAllSquareFireIncident))
						return true;
				}


				return false;
			}
		}
	}
}
