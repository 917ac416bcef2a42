/*
 * Models a gas pumping unit as an outdoor installation: it registers its editable properties,
 * keeps a 3D scene entity in step with its position, and builds a default tree of leak and
 * destruction incidents. initialize swaps the inherited volume, level and fill properties for
 * productivity, outlet diameter, operating share and switch-off settings.
 * UpdatePropertiesCondition recomputes their visibility and read-only flags whenever the
 * switch-off method or the child list changes. Child pipelines set the outlet diameter, and that
 * diameter decides which standard leak sizes SetStandardEventsTree creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using telrara.Objects;
using telrara.Executors;
using telrara.Buses;
using telrara.Common;

using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Geometry;

using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Incidents;

using zennoren.Objects.Properties;
using zennoren.Objects.Incidents;

namespace zennoren.Objects
{
	class CPumperGas : COutdoorInstallationGas, IPumperGas
	{
		protected Point3D _Location;
		protected double _Orientation;
		protected double _Q;
		protected double _OutletDiameter;
		protected double _QLive;
		protected double _hoursInDay;	/* Количество часов в день в течение которых работает данный аппарат 24-hoursInYear/daysInYear */
		protected double _daysInYear;                                       /* Количество дней в году в течение которых работает данный аппарат 365<=daysInYear */
		protected double _hoursInYear;	/* Количество часов в год в течение которых работает данный аппарат =QLive*8760<=hoursInYear */
		protected KeyValuePair<string, int> _SwitchOffMethod; /*способ расчета_отключения как у насоса*/
		protected double _SwitchOffTime;                                    /* Время срабатывания =Табл.108 */
		protected CloneableDictionary<double, double> _SwitchOffTimeDict;

		/// <summary>
		/// Leak frequencies keyed by hole diameter in mm (5, 12.5, 25, 50).
		/// IsIncidentsQrateModified and SetStandardEventsTree both rebuild the same table from
		/// these constants, so a freshly built default tree is not reported as modified.
		/// </summary>
		private const double StandardQrate_5 = 0.011;
		private const double StandardQrate_12_5 = 0.0013;
		private const double StandardQrate_25 = 0.00039;
		private const double StandardQrate_50 = 0.00013;
		private const double StandardQrateDestruction = 1e-4;

		public override void initialize()
		{
			base.initialize();
			// Drops the inherited volume, liquid-level and fill-rate properties from this object's
			// property set.
			removeProperty("V");
			removeProperty("Hliquid");
			removeProperty("FillRate");
			// Location and Orientation are hidden from the editor, and any change to them rebuilds
			// the scene entity through UpdateEntities.
			addProperty(new CPoint3DProperty("Location", this, "_Location")
			{
				IsVisible = false,
				isAffectsTheResult = true,
				OnChange = _ => UpdateEntities()
			});
			addProperty(new CDoubleProperty("Orientation", this, "_Orientation") // Ориентация, рад.
			{
				IsVisible = false,
				OnChange = _ => UpdateEntities()
			});

			// Points the 3D model chooser at the "Other" subfolder of the model library. The
			// ConfigBus lookup is given ParameterBus's value for the same key as its default.
			getProperty<CComboBoxFileListProperty>().Path = Path.Combine(ConfigBus.getParameter("Library3DModelsFolder", ParameterBus.getParameter<string>("Library3DModelsFolder")), "Other");

			// Each property below adds 10 to order, so Q, OutletDiameter and QLive get 10, 20 and
			// 30.
			int order = 0;
			addProperty(new CDoubleProperty("Q", this, "_Q")
			{
				DisplayName = zennoren.Properties.Resources.Productivity,
				Category = "10_Calc",
				Format = "0.#",
				MeasureUnit = telrara.Properties.Resources.muM3PerHour,
				MinValue = 0.1,
				isAffectsTheResult = true,
				isInReport = true,
				Order = order += 10
			});

			// At the 12.5 mm minimum, SetStandardEventsTree creates only the 5 mm leak.
			addProperty(new CDoubleProperty("OutletDiameter", this, "_OutletDiameter")
			{
				DisplayName = zennoren.Properties.Resources.OutletDiameter,
				Category = "10_Calc",
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muMM,
				MinValue = 12.5,
				isAffectsTheResult = true,
				isInReport = true,
				Order = order += 10,
			});

			// Only a user edit of the operating share recomputes the hidden hour fields;
			// assignments from code leave them as they were.
			addProperty(new CDoubleProperty("QLive", this, "_QLive")
			{
				DisplayName = zennoren.Properties.Resources.QLive,
				Category = "10_Calc",
				EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PIndustryValuePropertyEditor",
				isInReport = true,
				Format = "0.#####",
				MinValue = (double)1e-7,
				isAffectsTheResult = true,
				Order = order += 10,
				OnChangedByUser = _ => OnQLiveChange()
			});
			// Hidden fields kept consistent by OnQLiveChange and the constructor; they are stored
			// but never shown.
			addProperty(new CDoubleProperty("HoursInDay", this, "_hoursInDay") { Format = "0.#####", IsVisible = false });
			addProperty(new CDoubleProperty("DaysInYear", this, "_daysInYear") { IsVisible = false });
			addProperty(new CDoubleProperty("HoursInYear", this, "_hoursInYear") { IsVisible = false });

			var coSwitchOffMethod = new CComboBoxProperty("SwitchOffMethod", this, "_SwitchOffMethod")
			{
				DisplayName = zennoren.Properties.Resources.SwitchOffMethod,
				Category = "20_Calc",
				isAffectsTheResult= true
			};
			coSwitchOffMethod.Items.Add(ESwitchOffMethod.soManual.ToLocalizedString(), (int)ESwitchOffMethod.soManual);
			coSwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomatic120.ToLocalizedString(), (int)ESwitchOffMethod.soAutomatic120);
			coSwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomaticX.ToLocalizedString(), (int)ESwitchOffMethod.soAutomaticX);
			coSwitchOffMethod.Items.Add(ESwitchOffMethod.soByExpense.ToLocalizedString(), (int)ESwitchOffMethod.soByExpense);
			// Fixed-time methods copy their preset time into SwitchOffTime. By-expense and
			// not-defined leave the current value alone, because by-expense reads times from the
			// dictionary instead.
			coSwitchOffMethod.OnChange = obj =>
			{
				var eSwitchOffMethod = (ESwitchOffMethod)(obj as CComboBoxProperty).getValue().Value;
				if (eSwitchOffMethod != ESwitchOffMethod.soByExpense && eSwitchOffMethod != ESwitchOffMethod.soNotDefined)
				{
					getProperty("SwitchOffTime")
						.setValue(eSwitchOffMethod.SwitchOffTime());
				}
				UpdatePropertiesCondition();
			};
			addProperty(coSwitchOffMethod);

			// Read-only by default; UpdatePropertiesCondition unlocks it only for soAutomaticX.
			addProperty(new CDoubleProperty("SwitchOffTime", this, "_SwitchOffTime")
			{
				DisplayName = zennoren.Properties.Resources.SwitchOffTime,
				IsReadOnly = true,
				Category = "20_Calc",
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muSeconds,
				MinValue = 0,
				MaxValue = 3600,
				isAffectsTheResult = true,
				isInReport = true
			});

			// Table of flow Q in kg/s against time t in s, visible only for the by-expense method.
			// The constructor seeds it with a single 0 → 300 entry.
			var swithOffDictProp = new CDictionaryDoublesProperty("SwitchOffTimeDict", this, "_SwitchOffTimeDict",
				"Время отключения в зависимости от расхода", "Q, кг/с", "t, с", SwitchOffTimeDict)
			{
				DisplayName = zennoren.Properties.Resources.SwitchOffTimeDict,
				Category = "20_Calc",
				MeasureUnit = telrara.Properties.Resources.muSeconds,
				isAffectsTheResult = true,
				IsVisible = false
			};
			addProperty(swithOffDictProp);
		}
		public override string getDefaultName() => telrara.Properties.Resources.PumperGas;

		public override string ImageName => "PumperGas.png";

		#region IPoint_Object
		public Point3D Location { get => _Location; set => setPropertyValue("Location", value); }

		#endregion
		public double Orientation { get => _Orientation; set => setPropertyValue("Orientation", value); }

		#region IPumper

		/// <summary>
		/// Unlike Location and Orientation, these setters write the field directly rather than
		/// going through setPropertyValue.
		/// </summary>
		public double Q { get => _Q; set => _Q = value; }

		#endregion                                                                      /* производительность, м3/ч */
		public double OutletDiameter { get => _OutletDiameter; set => _OutletDiameter = value; }               /* диаметр трубопровода, мм */

		#region Controlling children

		/// <summary>
		/// Adding or removing a child can add or remove a pipeline, so the outlet diameter lock and
		/// value are recomputed.
		/// </summary>
		protected override void afterAddChild(IObject child)
		{
			base.afterAddChild(child);
			UpdatePropertiesCondition();
		}

		public override void afterRemoveChild()
		{
			base.afterRemoveChild();
			UpdatePropertiesCondition();
		}
		#endregion

		#region ITechApparateGas

		public double QLive => _QLive;

		/// <summary>
		/// Example: QLive 0.5 gives 4380 h/year, and with 365 days that is 12 h/day. With QLive 1
		/// and 300 days, 8760/300 = 29.2 exceeds 24, so days become ceil(8760/24) = 365 and hours
		/// 24. If daysInYear is not positive, hoursInDay stays 0.
		/// </summary>
		protected void OnQLiveChange()
		{
			_hoursInYear = _QLive * 8760;
			_hoursInDay = 0d;
			if (_daysInYear > 0)
			{
				_hoursInDay = _hoursInYear / _daysInYear;
				if (_hoursInDay > 24)
				{
					_daysInYear = Math.Ceiling(_hoursInYear / 24d);
					_hoursInDay = _hoursInYear / _daysInYear;
				}
			}
		}
		#endregion
		#region IHasSwitchOffTime
		/// <summary>
		/// Stored as localized text plus an int. The getter uses only the int, so the text serves
		/// display only.
		/// </summary>
		public ESwitchOffMethod SwitchOffMethod
		{
			get { return ((ESwitchOffMethod)_SwitchOffMethod.Value); }
			set { _SwitchOffMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value); }
		}
		public double SwitchOffTime => _SwitchOffTime;
		public CloneableDictionary<double, double> SwitchOffTimeDict => _SwitchOffTimeDict;


		#endregion

		public override void UpdatePropertiesCondition(bool bWithChilds = false)
		{
			base.UpdatePropertiesCondition(bWithChilds);
			IProperty outletProp = getProperty("OutletDiameter");
			if (!(outletProp is null))
			{
				// With pipelines present the diameter is locked to the largest child d; children
				// of 80 and 150 give 150. Without pipelines the field becomes editable and keeps
				// its last value.
				var pipelines = getChildsCast<IPipeline>();
				outletProp.IsReadOnly = pipelines.Any();
				if (pipelines.Any()) _OutletDiameter = pipelines.Max(p => p.d);
			}

			// Manual and automatic-120 show a locked time, automatic-X shows an editable one, and
			// by-expense hides the time and shows the dictionary instead.
			getProperty("SwitchOffTime").IsReadOnly = !(SwitchOffMethod == ESwitchOffMethod.soAutomaticX);
			getProperty("SwitchOffTime").IsVisible = !(SwitchOffMethod == ESwitchOffMethod.soByExpense);
			getProperty("SwitchOffTimeDict").IsVisible = SwitchOffMethod == ESwitchOffMethod.soByExpense;

			if (IsChangeNotificationEnabled) MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
		}

		#region ISelectedEntityObject
		/// <summary>
		/// Always reports 1 and 1, whatever model is drawn.
		/// </summary>
		public override void GetRH(out double R, out double H)
		{
			R = 1; H = 1;
		}

		/// <summary>
		/// Box-driven geometry changes are ignored; geometry comes only from Location and
		/// Orientation.
		/// </summary>
		protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
		{
		}

		public override void UpdateEntities() => RecreateEntity();

		void RecreateEntity()
		{
			// Selection is captured before ClearEntity drops the old entity, and reapplied to the
			// new one before it goes into the scene.
			bool bSelect = _entity != null && _entity.Selected;

			ClearEntity();
			CreateEntity();
			if (bSelect) SetSelectedEntity(true);
			AddToScene();
		}

		const double entityBoxWidth = 1, entityBoxDepth = 2, entityBoxHeight = 1;
		/// <summary>
		/// Z is fixed at 0, so Location.Z never affects placement. The box is shifted to span X
		/// −0.5..0.5, Y −1..1, Z 0..1, so the rotation about the Z axis turns it in place before it
		/// moves to Location.
		/// </summary>
		void CreateEntity()
		{
			double Z = 0;
			// The block reference, named by this object's id, is used only when override drawing
			// is on and CreateOverride3DModel succeeds; otherwise a plain box is drawn.
			if (IsDrawOverride3DModel && CreateOverride3DModel())
			{
				var block = new BlockReference(getId());
				_entity = block;
			}
			else
			{
				var box = Mesh.CreateBox(entityBoxWidth, entityBoxDepth, entityBoxHeight);
				box.Translate(-0.5, -entityBoxDepth / 2, 0);
				box.LightWeight = true;
				box.LineWeight = float.NaN;
				_entity = box;
			}
			_entity.Rotate(_Orientation, Vector3D.AxisZ);
			_entity.Translate(_Location.X, _Location.Y, Z);
			// Links the entity back to this object so picking in the scene can find it.
			_entity.EntityData = this;
		}

		public override void SetSelectedEntity(bool selected)
		{
			if (_entity is null) return;
			_entity.Selected = selected;
			// A disabled unit is hidden unless it is selected.
			_entity.Visible = selected || IsEnabled;
			base.SetSelectedEntity(selected);
		}
		#endregion

		#region ICalculatingObject

		/// <summary>
		/// Returns true when any depressurization child has a diameter outside the table or a rate
		/// not approximately equal to its table value, or when a direct destruction child deviates.
		/// Missing incidents do not count as modified.
		/// </summary>
		public override bool IsIncidentsQrateModified
		{
			get
			{
				var StandardQrates = new Dictionary<double, double>
				{
					{ 5, StandardQrate_5 },
					{ 12.5, StandardQrate_12_5 },
					{ 25, StandardQrate_25 },
					{ 50, StandardQrate_50 }
				};
				foreach (CDepressurizationIncident inchild in getChildsCast<CDepressurizationIncident>())
				{
					if (!StandardQrates.TryGetValue(inchild.d, out double sQrate) ||
						!CCommonFunctions.EqualsApproximately(inchild.Qrate, sQrate))
						return true;
				}

				var desinchild = getDirectChildCast<CDestructionIncident>();
				if (!(desinchild is null) && !CCommonFunctions.EqualsApproximately(desinchild.Qrate, StandardQrateDestruction))
					return true;
				return false;
			}
		}

		/// <summary>
		/// Расходы утечки из трубопровода подбираем по таблице №11 Перечня № 404.
        /// (пример расчета утечек из оборудования)
		/// </summary>
		public override void SetStandardEventsTree()
		{
			// The tree is cleared before the IsUsingStandardEventsTree check, so clearing happens
			// even when no standard tree is then built.
			IObjectWithSubstanceExtentions.ClearEventsTree(this);

			if (!IsUsingStandardEventsTree) return;

			var leakIncidents = new Dictionary<double, double>();
			leakIncidents.Add(5, StandardQrate_5);
			leakIncidents.Add(12.5, StandardQrate_12_5);
			leakIncidents.Add(25, StandardQrate_25);
			leakIncidents.Add(50, StandardQrate_50);

			var propOnWhichDepends = getProperty("QLive") as CDoubleProperty;
			foreach (var item in leakIncidents)
			{
				// Keys are added in ascending order and the loop stops at the first size not
				// smaller than the outlet diameter: 100 mm creates all four leaks, 25 mm only 5
				// and 12.5.
				if (item.Key >= _OutletDiameter) break;
				var leakIncedent = zennoren.Utils.CreateObject("CDepressurizationIncident", this, null) as CDepressurizationIncident;
				if (!(leakIncedent is null))
				{
					leakIncedent.d = item.Key;
					leakIncedent.SetCorrespondingName();
					leakIncedent.Qrate = item.Value;
					// Ties the incident's quantity to QLive, recomputes it, then asks the bus to
					// add the incident's event tree.
					leakIncedent.PropertyOnWhichDepends = propOnWhichDepends;
					leakIncedent.UpdateQ();
					var queryUpdateIncidentWithSubstances = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
					queryUpdateIncidentWithSubstances.setParameter("Incident", leakIncedent);
					MessageBus.sendQuery(queryUpdateIncidentWithSubstances);
				}
			}

			// The destruction incident is created for every outlet diameter.
			var desIncedent = zennoren.Utils.CreateObject("CDestructionIncident", this, null) as CDestructionIncident;
			if (!(desIncedent is null))
			{
				desIncedent.Qrate = StandardQrateDestruction;
				desIncedent.PropertyOnWhichDepends = propOnWhichDepends;
				desIncedent.UpdateQ();
				var queryUpdateIncidentWithSubstances = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				queryUpdateIncidentWithSubstances.setParameter("Incident", desIncedent);
				MessageBus.sendQuery(queryUpdateIncidentWithSubstances);
			}
		}
		#endregion

		#region Initialize

		public CPumperGas() : base()
		{
			// Defaults are mutually consistent: QLive 1 gives 8760 h/year, matching 24 h over 365
			// days, and manual switch-off starts at 300 s.
			_Location = zennoren.Utils.UndefinedLocation;
			_Q = 180;
			_OutletDiameter = 100;
			_QLive = 1;
			_hoursInDay = 24; _daysInYear = 365; _hoursInYear = _QLive * 8760;
			_SwitchOffMethod = new KeyValuePair<string, int>(ESwitchOffMethod.soManual.ToLocalizedString(), (int)ESwitchOffMethod.soManual);
			_SwitchOffTime = 300;
			_SwitchOffTimeDict = new CloneableDictionary<double, double>() { { 0, 300 } };
		}
		#endregion
	}
}
