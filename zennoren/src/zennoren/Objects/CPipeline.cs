/*
 * Models a pipeline on the plant model. It registers editable properties: diameter, length, yearly
 * operating fraction and switch-off method. A vertex polyline drives both the 3D picture and the
 * derived length and volume. When asked, it builds a standard set of depressurization and
 * destruction incidents, with frequencies interpolated from tables keyed by diameter. After the
 * child incidents are calculated, it sums their per-point risk values and shows them as field
 * points while the pipe is selected. _Vertices and _d are shared by the geometry and the volume
 * code, so any change to either re-runs OnGeometryChange.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Helpers;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.Objects.Incidents;
using zennoren.Objects.Properties;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Color = System.Drawing.Color;
using System;
using zennoren.Objects;

namespace zennoren.Objects
{
	internal abstract class CPipeline :
		CObject,
		IPipeline,
		ICalculatingObject,
		ISelectedEntityObject,
		IDeactivatableObject,
		ISwitchableByExpence
	{
		protected string _Description = null;
		protected bool _IsEnabled = true;
		/// <summary>
		/// Colour is kept as an ARGB integer; the Color property converts it to and from
		/// System.Drawing.Color.
		/// </summary>
		protected int _Color;
		/// <summary>
		/// Inner diameter in millimetres; geometry divides it by 2000 to get a radius in metres,
		/// and the volume formula scales it by 0.000001 to get square metres.
		/// </summary>
		protected double _d;
		protected double _L;
		/// <summary>
		/// Volume in cubic metres; it is written only by UpdateLength, and its property is
		/// read-only.
		/// </summary>
		protected double _V;
		protected double _QLive;
		/// <summary>
		/// Derived by OnQLiveChange from _QLive and _daysInYear; stored through hidden properties.
		/// </summary>
		protected double _hoursInDay;
		protected double _daysInYear;
		protected double _hoursInYear;
		/// <summary>
		/// Backing value for the combo box; it holds the localized caption and the integer value of
		/// ESwitchOffMethod.
		/// </summary>
		protected KeyValuePair<string, int> _SwitchOffMethod;
		protected double _SwitchOffTime;
		/// <summary>
		/// Maps flow to switch-off time; it is shown only when the method is soByExpense.
		/// </summary>
		protected CloneableDictionary<double, double> _SwitchOffTimeDict;
		protected bool _IsUsingStandardEventsTree;
		protected bool _IsUnderGround;
		/// <summary>
		/// Polyline points; CreateEntity overwrites the Z of each point with the pipe radius.
		/// </summary>
		protected List<Point3D> _Vertices;
		/// <summary>
		/// _linearPath, _block, _entity and _EntityComponents are disposed and rebuilt together by
		/// ClearEntity and CreateEntity.
		/// </summary>
		LinearPath _linearPath;
		protected double _linearPathWidth;
		protected List<Entity> _EntityComponents = new List<Entity>();
		Block _block;
		protected Entity _entity;
		protected int _order;

		#region Переопределенные методы

		public string Description
		{
			get => _Description;
			set => setPropertyValue(nameof(Description), value);
		}

		public bool IsEnabled
		{
			get => _IsEnabled;
			set {
				// Children are updated only on a real change, and they receive the stored
				// _IsEnabled after setPropertyValue has run.
				if (value != _IsEnabled) {
					setPropertyValue(nameof(IsEnabled), value);
					getChildsCast<IDeactivatableObject>().ForEach(o => {
						o.IsEnabled = _IsEnabled;
					});
				}
			}
		}

		public Color Color
		{
			get { return telrara.Helpers.ColorHelper.ToColorSDC(_Color); }
			set { setPropertyValue(nameof(Color), value.ToArgb()); }
		}

		/// <summary>
		/// Registers the properties in order; the running order counter gives 10_Calc items the
		/// values 10, 20, 30 and so on, in the order they are declared.
		/// </summary>
		public override void initialize() {
			base.initialize();
			CBoolProperty isEnabled = new CBoolProperty(nameof(IsEnabled), this, nameof(_IsEnabled)) {
				IsVisible = false,
				isAffectsTheResult = true
			};
			addProperty(isEnabled);
			CStringProperty description = new CStringProperty(nameof(Description), this, nameof(_Description)) {
				DisplayName = zennoren.Properties.Resources.Description,
				Category = "00_Identification",
				MinWidthEditField = 200,
				AcceptsReturn = true
			};
			addProperty(description);

			var orderProperty = new CIntProperty(nameof(Order), this, nameof(_order)) {
				Category = "Order",
				DisplayName = "Order",
				IsVisible = false
			};
			addProperty(orderProperty);

			int order = 0;
			CBoolProperty isUsingStandardEventsTree = new CBoolProperty(nameof(IsUsingStandardEventsTree), this, nameof(_IsUsingStandardEventsTree)) {
				DisplayName = zennoren.Properties.Resources.IsUsingStandardEventsTree,
				Category = "10_Calc",
				ToolTip = zennoren.Properties.Resources.IsUsingStandardEventsTreeToolTip,
				Order = order += 10,
				isInReport = true
			};
			addProperty(isUsingStandardEventsTree);
			CBoolProperty isUnderGround = new CBoolProperty(nameof(IsUnderGround), this, nameof(_IsUnderGround)) {
				DisplayName = zennoren.Properties.Resources.IsUnderGround,
				Category = "10_Calc",
				Order = order += 10,
				OnChangedByUser = delegate {
					// The event tree depends on the underground flag, so it is cleared and other
					// views are told the object changed.
					this.ClearEventsTree();
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
				}
			};
			addProperty(isUnderGround);
			// Diameter sets both the bar radius and the volume, so OnChange rebuilds the geometry;
			// a user edit also refreshes any pumper parent or child.
			CDoubleProperty d = new CDoubleProperty(nameof(d), this, nameof(_d)) {
				DisplayName = zennoren.Properties.Resources.InnerDiameter,
				Category = "10_Calc",
				Format = "0.###", // 1d, не 1.0000001
				MeasureUnit = telrara.Properties.Resources.muMM,
				MinValue = 12.5, MaxValue = 1200,
				isAffectsTheResult = true,
				isInReport = true,
				Order = order += 10,
				OnChange = delegate {
					OnGeometryChange();
				},
				OnChangedByUser = delegate {
					if (_parent is IPumper parent) {
						parent.UpdatePropertiesCondition(false);
					}
					// getChildCast may return null; the pattern binds the result so the null check
					// can follow it.
					if (getChildCast<IPumper>() is var child && child != null) {
						child.UpdatePropertiesCondition(false);
					}
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
					this.ClearEventsTree();
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
				}
			};
			addProperty(d);
			CDoubleProperty L = new CDoubleProperty(nameof(L), this, nameof(_L)) {
				DisplayName = zennoren.Properties.Resources.Length,
				Category = "10_Calc",
				Format = "0.#", // 2d, не 2.00
				MeasureUnit = telrara.Properties.Resources.muMeter,
				isAffectsTheResult = true,
				isInReport = true,
				MinValue = 0.1,
				Order = order += 10,
				OnChangedByUser = delegate {
					// Asks the handler to rearrange standard incidents, because their frequencies
					// depend on length.
					MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.REARRANGE_STANDARD_INCIDENTS, "Object", this);
				}
			};
			addProperty(L);
			CDoubleProperty V = new CDoubleProperty(nameof(V), this, nameof(_V)) {
				DisplayName = zennoren.Properties.Resources.Volume,
				Category = "10_Calc",
				Format = "0.###", // 3d, не 3.000
				MeasureUnit = telrara.Properties.Resources.muM3,
				IsReadOnly = true,
				Order = order += 10
			};
			addProperty(V);
			CDoubleProperty QLive = new CDoubleProperty(nameof(QLive), this, nameof(_QLive)) {
				DisplayName = zennoren.Properties.Resources.QLive,
				Category = "10_Calc",
				EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PIndustryValuePropertyEditor",
				isInReport = true,
				Format = "0.#####",
				MinValue = 0.0000001,
				isAffectsTheResult = true,
				Order = order += 10,
				OnChangedByUser = delegate {
					OnQLiveChange();
				}
			};
			addProperty(QLive);
			// Hidden properties whose only role is to persist the values derived in OnQLiveChange.
			addProperty(new CDoubleProperty("HoursInDay", this, nameof(_hoursInDay)) { IsVisible = false, Format = "0.#####" });
			addProperty(new CDoubleProperty("DaysInYear", this, nameof(_daysInYear)) { IsVisible = false });
			addProperty(new CDoubleProperty("HoursInYear", this, nameof(_hoursInYear)) { IsVisible = false });

			CComboBoxProperty SwitchOffMethod = new CComboBoxProperty(nameof(SwitchOffMethod), this, nameof(_SwitchOffMethod)) {
				DisplayName = zennoren.Properties.Resources.SwitchOffMethod,
				Category = "20_Calc",
				isAffectsTheResult = true
			};
			SwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomatic120.ToLocalizedString(), (int)ESwitchOffMethod.soAutomatic120);
			SwitchOffMethod.Items.Add(ESwitchOffMethod.soManual.ToLocalizedString(), (int)ESwitchOffMethod.soManual);
			SwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomaticX.ToLocalizedString(), (int)ESwitchOffMethod.soAutomaticX);
			SwitchOffMethod.Items.Add(ESwitchOffMethod.soByExpense.ToLocalizedString(), (int)ESwitchOffMethod.soByExpense);
			// Fixed-time methods copy their preset time into SwitchOffTime; soByExpense and
			// soNotDefined leave the time unchanged. UpdatePropertiesCondition then switches which
			// of the time and the dictionary editors is shown.
			SwitchOffMethod.OnChange = delegate (object obj) {
				var switchOffMethodProperty = obj as CComboBoxProperty;
				ESwitchOffMethod switchOffMethod = (ESwitchOffMethod)switchOffMethodProperty.getValue().Value;
				if (switchOffMethod != ESwitchOffMethod.soByExpense &&
					switchOffMethod != ESwitchOffMethod.soNotDefined) {
					getProperty("SwitchOffTime").setValue(switchOffMethod.SwitchOffTime());
				}

				UpdatePropertiesCondition(false);
			};
			addProperty(SwitchOffMethod);

			CDoubleProperty SwitchOffTime = new CDoubleProperty(nameof(SwitchOffTime), this, nameof(_SwitchOffTime)) {
				DisplayName = zennoren.Properties.Resources.SwitchOffTime,
				IsReadOnly = true,
				Category = "20_Calc",
				Format = "0.###",
				MeasureUnit = telrara.Properties.Resources.muSeconds,
				MinValue = 0.0,
				MaxValue = 3600.0,
				isAffectsTheResult = true,
				isInReport = true
			};
			addProperty(SwitchOffTime);
			CDictionaryDoublesProperty SwitchOffTimeDict = new CDictionaryDoublesProperty(nameof(SwitchOffTimeDict), this, nameof(_SwitchOffTimeDict),
				"Время отключения в зависимости от расхода", "Q, кг/с", "t, с", this.SwitchOffTimeDict) {
				DisplayName = zennoren.Properties.Resources.SwitchOffTimeDict,
				Category = "20_Calc",
				MeasureUnit = telrara.Properties.Resources.muSeconds,
				isAffectsTheResult = true,
				IsVisible = false
			};
			addProperty(SwitchOffTimeDict);
			// Vertex changes rebuild the entity and recompute length and volume.
			CPoints3DProperty Vertices = new CPoints3DProperty(nameof(Vertices), this, nameof(_Vertices)) {
				IsVisible = false,
				isAffectsTheResult = true,
				OnChange = delegate {
					OnGeometryChange();
				}
			};
			addProperty(Vertices);

			CColorProperty color = new CColorProperty(nameof(Color), this, nameof(_Color)) {
				DisplayName = telrara.Properties.Resources.Color,
				Category = "00_Identification",
				OnChange = delegate {
					UpdateEntities();
				}
			};
			addProperty(color);
			// Writes the default colour straight into the field, so no property-change path runs
			// during initialization.
			_Color = Utils.GetObjectColorARGB(this);
		}

		/// <summary>
		/// Loaded files carry vertices, so length and volume are recomputed from them.
		/// </summary>
		public override void afterLoad() {
			base.afterLoad();
			UpdateLength();
		}

		public override void afterSetParent() {
			base.afterSetParent();
			// A child added under a disabled parent starts disabled too.
			if (_parent is IDeactivatableObject parent && !parent.IsEnabled) {
				IsEnabled = false;
			}
		}

		public override object Clone() {
			object o = base.Clone();
			_Vertices = _Vertices.CloneListContent();
			return o;
		}

		public override string getDefaultName() {
			return zennoren.Properties.Resources.Pipeline;
		}

		public override bool isCreatable() {
			return true;
		}

		#endregion


		#region Геометрия и графика

		/// <summary>
		/// Length comes from the polyline; volume is pi·d²/4 with d in millimetres. Example: d=100
		/// and L=10 give 3.1416·100·100·1e-6·10/4 ≈ 0.0785 m³.
		/// </summary>
		private void UpdateLength() {
			// A null or empty vertex list leaves both L and V as they were.
			if (_Vertices == null || !_Vertices.Any()) {
				return;
			}
			using (LinearPath line = new LinearPath(_Vertices)) {
				// The value goes through the L setter, and the next line reads _L, so it relies on
				// setPropertyValue having stored it.
				L = line.Length();
				_V = 3.1416 * _d * _d * 0.000001 * _L / 4.0;
			}
		}

		/// <summary>
		/// The entity is rebuilt before the length is recomputed.
		/// </summary>
		public void OnGeometryChange() {
			UpdateEntities();
			UpdateLength();
		}

		/// <summary>
		/// Rebuilding loses the selection, so it is captured beforehand and re-applied to the new
		/// entity before it is added to the scene.
		/// </summary>
		void RecreateEntity() {
			bool selected = _entity != null && _entity.Selected;
			ClearEntity();
			CreateEntity();
			if (selected) {
				SetSelectedEntity(selected);
			}
			AddToScene();
		}

		/// <summary>
		/// Disposes every drawn piece and nulls the references, so CreateEntity can start from
		/// scratch.
		/// </summary>
		public void ClearEntity() {
			_linearPath?.DisposeAndRemove();
			_entity?.DisposeAndRemove();
			_block?.DisposeAndRemove();
			_EntityComponents.ForEach(e => {
				e.DisposeAndRemove();
			});
			_linearPath = null;
			_entity = null;
			_block = null;
			_EntityComponents.Clear();
		}

		/// <summary>
		/// Radius is in metres: d=200 mm gives R=0.1. Each stored vertex gets Z=R, so the polyline
		/// lies at the height of the bar axis.
		/// </summary>
		void CreateEntity() {
			if (_Vertices == null) {
				return;
			}
			double _R = _d / 2 / 1000;
			_Vertices.ForEach(v => {
				v.Z = _R;
			});

			_linearPath = new LinearPath(_Vertices) {
				LineWeight = (float)_linearPathWidth,
				LineWeightMethod = colorMethodType.byLayer,
				EntityData = this
			};
			// n vertices make n−1 bars, plus joints at the n−2 inner vertices. For example, 4
			// points give 3 bars and 2 joints; 1 point gives only the polyline.
			for (int i = 0; i < _Vertices.Count - 1; i++) {
				if (i > 0) {
					_EntityComponents.Add(new Joint(_Vertices[i], _R, 2) {
						ColorMethod = colorMethodType.byLayer,
						EntityData = this
					});
				}

				_EntityComponents.Add(new Bar(_Vertices[i], _Vertices[i + 1], _R, 16) {
					ColorMethod = colorMethodType.byLayer,
					EntityData = this
				});
			}

			// The block and its reference share getId(), which links the reference to the block's
			// contents.
			_block = new Block(getId());
			_linearPath.Color = Color;
			_block.Entities.Add(_linearPath);
			foreach (Entity o in _EntityComponents) {
				o.Color = Color;
				_block.Entities.Add(o);
			}

			_entity = new BlockReference(getId()) {
				EntityData = this
			};

			// Lifts the whole reference by R on Z.
			_entity.Translate(0, 0, _R);
		}

		public void UpdateEntities() {
			RecreateEntity();
		}

		void AddToScene() {
			// The block is added before the reference that points to it.
			_block?.AddToModel();
			_entity?.AddToModel();
		}

		public void SetSelectedEntity(bool selected) {
			if (_entity == null) {
				return;
			}
			_entity.Selected = selected;

			// A selected pipe is always visible. Otherwise it is visible only when enabled, and it
			// is hidden when it is underground and the IsHideUnderGroundApparates option is on.
			bool visible = selected || ((!_IsUnderGround || !ConfigBus.getParameter("IsHideUnderGroundApparates", false)) && IsEnabled);
			_entity.Visible = visible;
			_block.Entities.ForEach(o => {
				o.Visible = visible;
			});

			// Field points are built lazily the first time they are needed, and only while
			// selected with IsRiskVisible on and with calculated points available.
			bool isFieldPointsVisible = selected && ConfigBus.getParameter("IsRiskVisible", true);
			if (isFieldPointsVisible && FieldPoints.IsEmpty() && PointsForEntity.Any()) {
				CreateFieldPoints();
			}
			FieldPoints.Visible = isFieldPointsVisible;
		}
		#endregion


		#region Свойства

		public string ScreenshotCaption { get => getDefaultName(); }

		public double d
		{
			get { return _d; }
			set { setPropertyValue(nameof(d), value); }
		}

		public double L
		{
			get { return _L; }
			set { setPropertyValue(nameof(L), value); }
		}

		public double V => _V;

		/// <summary>
		/// Sums this pipe's volume, the volume of each ancestor up the chain until the first
		/// non-pipeline parent, and the volume of every descendant pipe found recursively. Sibling
		/// branches are not counted.
		/// </summary>
		public double GetVolumeOfAllLine() {
			double getVolumeOfChildPipes(List<IPipeline> pipelines) {
				double volume = 0;
				foreach (IPipeline pipe in pipelines) {
					volume += pipe.V;
					volume += getVolumeOfChildPipes(pipe.getChildsCast<IPipeline>());
				}
				return volume;
			};

			double V = _V;
			IObject parent = getParent();
			while (parent is IPipeline pipeParent) {
				V += pipeParent.V;
				parent = parent.getParent();
			}
			V += getVolumeOfChildPipes(getChildsCast<IPipeline>());
			return V;
		}

		public double QLive => _QLive;

		/// <summary>
		/// _QLive is a fraction of the year. Example: 0.5 gives 4380 h; with 365 days that is 12
		/// h/day. With 100 days, 43.8 h exceeds 24, so days become ceil(4380/24)=183 and hours
		/// 4380/183≈23.93.
		/// </summary>
		protected void OnQLiveChange() {
			_hoursInYear = _QLive * 8760;
			_hoursInDay = 0;
			// When _daysInYear is zero or negative, _hoursInDay stays 0 and the days are not
			// recomputed.
			if (_daysInYear > 0) {
				_hoursInDay = _hoursInYear / _daysInYear;
				if (_hoursInDay > 24) {
					_daysInYear = Math.Ceiling(_hoursInYear / 24);
					_hoursInDay = _hoursInYear / _daysInYear;
				}
			}
		}

		public ESwitchOffMethod SwitchOffMethod
		{
			get => (ESwitchOffMethod)_SwitchOffMethod.Value;
			// Writes the field directly, so no property-change handler runs.
			set => _SwitchOffMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value);
		}

		public double SwitchOffTime => _SwitchOffTime;

		public CloneableDictionary<double, double> SwitchOffTimeDict => _SwitchOffTimeDict;

		public override void UpdatePropertiesCondition(bool bWithChilds = false) {
			base.UpdatePropertiesCondition(bWithChilds);
			// The time is editable only for soAutomaticX; under soByExpense the time editor is
			// hidden and the dictionary is shown instead.
			getProperty("SwitchOffTime").IsReadOnly = SwitchOffMethod != ESwitchOffMethod.soAutomaticX;
			getProperty("SwitchOffTime").IsVisible = SwitchOffMethod != ESwitchOffMethod.soByExpense;
			getProperty("SwitchOffTimeDict").IsVisible = SwitchOffMethod == ESwitchOffMethod.soByExpense;

			if (IsChangeNotificationEnabled) {
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
			}
		}


		public bool IsUsingStandardEventsTree => _IsUsingStandardEventsTree;

		public bool IsUnderGround => _IsUnderGround;

		/// <summary>
		/// Each table pairs a diameter with a frequency; Utils.Interpolate evaluates the table at
		/// the current _d.
		/// </summary>
		double StandardQrateOfDepressurizationIncident_12_5 => Utils.Interpolate(new (double, double)[] {
			(50, 0.0000057),
			(100, 0.0000028),
			(150, 0.0000019),
			(250, 0.0000011),
			(600, 0.00000047),
			(900, 0.00000031),
			(1200, 0.00000024)
		}, _d);
		double StandardQrateOfDepressurizationIncident_25 => Utils.Interpolate(new (double, double)[] {
			(50, 0.0000024),
			(100, 0.0000012),
			(150, 0.00000079),
			(250, 0.00000047),
			(600, 0.0000002),
			(900, 0.00000013),
			(1200, 0.000000098)
		}, _d);
		/// <summary>
		/// This table starts at 100; it is read only when _d exceeds 50.
		/// </summary>
		double StandardQrateOfDepressurizationIncident_50 => Utils.Interpolate(new (double, double)[] {
			(100, 0.00000047),
			(150, 0.00000031),
			(250, 0.00000019),
			(600, 0.000000079),
			(900, 0.000000052),
			(1200, 0.000000039)
		}, _d);
		double StandardQrateOfDepressurizationIncident_100 => Utils.Interpolate(new (double, double)[] {
			(150, 0.00000013),
			(250, 0.000000078),
			(600, 0.000000034),
			(900, 0.000000022),
			(1200, 0.000000017)
		}, _d);
		double StandardQrateOfDestructionIncident => Utils.Interpolate(new (double, double)[] {
			(50, 0.0000014),
			(100, 0.00000024),
			(150, 0.000000025),
			(250, 0.000000015),
			(600, 0.0000000064),
			(900, 0.0000000042),
			(1200, 0.0000000032)
		}, _d);

		/// <summary>
		/// Clears the old tree first, so it is emptied even when standard events are off. Hole
		/// sizes nest: d=80 gives 12.5, 25 and 50 mm depressurizations, plus one destruction;
		/// d=12.5 gives only the destruction.
		/// </summary>
		public virtual void SetStandardEventsTree() {
			this.ClearEventsTree();
			if (!IsUsingStandardEventsTree) {
				return;
			}

			// The factory's flag decides between the linear and the plain incident classes; the
			// first IFactory in the model is used.
			IFactory factory = _model.getFirstObject<IFactory>();
			string incedentNameDepressurization = factory.IsLinearPipelineIncidents ? nameof(CLinearDepressurizationIncident) : nameof(CDepressurizationIncident);
			string incedentNameDestruction = factory.IsLinearPipelineIncidents ? nameof(CLinearDestructionIncident) : nameof(CDestructionIncident);
			CDoubleProperty L = getProperty(nameof(L)) as CDoubleProperty;
			CDoubleProperty QLive = getProperty(nameof(QLive)) as CDoubleProperty;
			if (_d > 12.5) {
				// The created object is configured only if it is a CDepressurizationIncident; each
				// incident's Q depends on the L and QLive properties and is recomputed immediately
				// by UpdateQ.
				if (Utils.CreateObject(incedentNameDepressurization, this) is CDepressurizationIncident incedent1) {
					incedent1.d = 12.5;
					incedent1.SetCorrespondingName();
					incedent1.Qrate = StandardQrateOfDepressurizationIncident_12_5;
					incedent1.PropertyOnWhichDepends = L;
					incedent1.PropertyOnWhichDependsEx = QLive;
					incedent1.UpdateQ();
					var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
					query.setParameter("Incident", incedent1);
					MessageBus.sendQuery(query);
				}
				if (_d > 25) {
					if (Utils.CreateObject(incedentNameDepressurization, this) is CDepressurizationIncident incedent2) {
						incedent2.d = 25;
						incedent2.SetCorrespondingName();
						incedent2.Qrate = StandardQrateOfDepressurizationIncident_25;
						incedent2.PropertyOnWhichDepends = L;
						incedent2.PropertyOnWhichDependsEx = QLive;
						incedent2.UpdateQ();
						var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
						query.setParameter("Incident", incedent2);
						MessageBus.sendQuery(query);
					}
					if (_d > 50) {
						if (Utils.CreateObject(incedentNameDepressurization, this) is CDepressurizationIncident incedent3) {
							incedent3.d = 50;
							incedent3.SetCorrespondingName();
							incedent3.Qrate = StandardQrateOfDepressurizationIncident_50;
							incedent3.PropertyOnWhichDepends = L;
							incedent3.PropertyOnWhichDependsEx = QLive;
							incedent3.UpdateQ();
							var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
							query.setParameter("Incident", incedent3);
							MessageBus.sendQuery(query);
						}
						if (_d > 100) {
							if (Utils.CreateObject(incedentNameDepressurization, this) is CDepressurizationIncident incedent4) {
								incedent4.d = 100;
								incedent4.SetCorrespondingName();
								incedent4.Qrate = StandardQrateOfDepressurizationIncident_100;
								incedent4.PropertyOnWhichDepends = L;
								incedent4.PropertyOnWhichDependsEx = QLive;
								incedent4.UpdateQ();
								var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
								query.setParameter("Incident", incedent4);
								MessageBus.sendQuery(query);
							}
						}
					}
				}
			}
			// The destruction incident is created whatever the diameter.
			if (Utils.CreateObject(incedentNameDestruction, this) is CDestructionIncident incedent) {
				incedent.Qrate = StandardQrateOfDestructionIncident;
				incedent.PropertyOnWhichDepends = L;
				incedent.PropertyOnWhichDependsEx = QLive;
				incedent.UpdateQ();
				var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
				query.setParameter("Incident", incedent);
				MessageBus.sendQuery(query);
			}
		}

		public bool IsIncidentsQrateModified
		{
			get {
				// Compares the frequency of each standard incident with its table value; a size
				// with no incident is skipped rather than counted as modified.
				List<CDepressurizationIncident> incidents = getChildsCast<CDepressurizationIncident>();
				(double diameter, double Qrate)[] checkList = new[] {
					(12.5, StandardQrateOfDepressurizationIncident_12_5),
					(25, StandardQrateOfDepressurizationIncident_25),
					(50, StandardQrateOfDepressurizationIncident_50),
					(100, StandardQrateOfDepressurizationIncident_100)
				};
				foreach ((double diameter, double Qrate) in checkList) {
					// Incidents are matched by exact equality of d with the standard hole size.
					if (incidents.FirstOrDefault(i => i.d == diameter) is var incident &&
						incident != null &&
						!telrara.Common.CCommonFunctions.EqualsApproximately(incident.Qrate, Qrate)) {
						return true;
					}
				}
				// Only a direct destruction child is checked.
				if (getDirectChildCast<CDestructionIncident>() is var destructionIncident &&
					destructionIncident != null && !telrara.Common.CCommonFunctions.EqualsApproximately(destructionIncident.Qrate, StandardQrateOfDestructionIncident)) {
					return true;
				}
				return false;
			}
		}

		public List<Point3D> Vertices
		{
			get => _Vertices;
			set { setPropertyValue(nameof(Vertices), value); }
		}
		#endregion

		#region Интерфейсы расчетных объектов

		// IEntityObject
		public Entity GetEntity() {
			return _entity;
		}

		// IObjectWithSubstance
		public IObjectWithSubstance Inlet => _parent?.getObjectCast<IObjectWithSubstance>();

		// IObjectWithSubstance
		public IBurnableSubstance Substance => Inlet?.Substance;

		public int Order
		{
			get => _order;
			set => _order = value;
		}

		/// <summary>
		/// Drawn entities are removed before base teardown, and calculation data and children after
		/// it.
		/// </summary>
		public override void Destroy() {
			ClearEntity();
			base.Destroy();
			Clear();
		}
		/// <summary>
		/// Drops risk results and field points, then removes the children.
		/// </summary>
		public void Clear() {
			RiskValuesInPoints?.Clear();
			FieldPoints.Dispose();
			PointsForEntity?.Clear();
			this.ClearChilds(this);
		}
		public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken) {
			await this.PrepareCalculationPointsForIncidents(calcMesh, cancellationToken);
		}

		public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();

		/// <summary>
		/// The incidents must be calculated first, because their results are the inputs to the
		/// aggregation.
		/// </summary>
		public async Task Calculate(CancellationToken cancellationToken) {
			await this.CalculateIncidents(cancellationToken);
			CalculateAfterChilds();
		}

		/// <summary>
		/// Adds up the children's risk lists element by element, with the length taken from the
		/// first child. Example: [1,2] and [3,0] give [4,2]. With no child results,
		/// RiskValuesInPoints keeps its old value, but PointsForEntity is reset to empty.
		/// </summary>
		void CalculateAfterChilds() {
			var childs = getChildsCast<Incidents.CIncident>().Where(ch => ch.RiskValuesInPoints != null && ch.RiskValuesInPoints.Any());
			if (childs.Any()) {
				RiskValuesInPoints = Enumerable.Range(0, childs.First().RiskValuesInPoints.Count)
					.Select(i => childs.Sum(child => child.RiskValuesInPoints[i])).ToList();
			}
			PointsForEntity = new HashSet<int>();
			foreach (var child in childs) {
				PointsForEntity.UnionWith(child.PointsForEntity);
			}
		}

		/// <summary>
		/// The same index selects the mesh point and its risk value. The legend plots log10 of the
		/// risk and labels each level as a power of ten.
		/// </summary>
		void CreateFieldPoints() {
			var calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;
			foreach (int potentialPointIndex in PointsForEntity) {
				var point = calcMeshPoints[potentialPointIndex];
				double value = RiskValuesInPoints[potentialPointIndex];
				FieldPoints.Add(point.X, point.Y, value);
			}
			FieldPoints.Legend = new ZennoRenLegend {
				Title = zennoren.Properties.Resources.PotentialRisk,
				Subtitle = telrara.Properties.Resources.muPerYear,
				ValueConverter = v => Math.Log10(v),
				LegendRanges_key = "PotentialRiskLegendRanges",
				LevelToStringConverter = v => telrara.Common.CCommonFunctions.ToPowerOfTenString((int)v),
				IsSmooth_key = "IsPotentialRiskLegendSmooth",
				Visible = false
			};
			FieldPoints.UpdateEntities();
		}

		/// <summary>
		/// Null until CalculateAfterChilds finds a child with results.
		/// </summary>
		public List<double> RiskValuesInPoints { get; protected set; }

		public virtual bool IsVertexLoop { get => false; }

		public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();
		#endregion
	}
}
