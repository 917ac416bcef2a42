/*
 * Models one share of people bound to a zone and computes that share's personal risk over the
 * zone's calculation points. Editing Qim, a fraction from 0 to 1, derives yearly and daily working
 * hours and sends change messages. Calculate awaits CalculateChilds first, then reads each child's
 * Qim, per-point risk and Rim. It subtracts the children's Qim from this node's share and adds
 * their per-point risk and Rim to its own. Per-point risks later become a 3D field with a
 * log-scale legend, built lazily when the object is selected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point = System.Drawing.Point;

using telrara.Objects;
using telrara.Buses;
using telrara.Common;

using zennoren.BaseClasses.People;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Objects.Zones;
using zennoren.Properties;

namespace zennoren.Objects.People {
	internal class CPeopleZoneDistribution: CObject, IPeopleZoneDistribution {
		#region Properties
		public override bool
			isCreatable() {
			return true;
		}

		public override string
			getDefaultName() {
			return Resources.FactoryTerritory;
		}

		public
			string ImageName {
			get {
				return "PeopleZoneDistribution.png";
			}
		}

		protected double _myQim;
		protected double _myPmin;
		protected double _myPmax;

		protected double _myRim;

		protected IZone _linkedZone;
		public virtual IZone
			LinkedZone {
			get {
				return _linkedZone;
			}
			set {
				setPropertyValue("LinkedZone", value);
			}
		}
		/// <summary>
		/// Config defaults apply until the user edits Qim, which overwrites these per-instance
		/// values; with the fallbacks, 1976 / 247 gives an 8-hour working day.
		/// </summary>
		protected double _daysInYear = ConfigBus.getParameter<double>("DaysInYear", 247d);
		protected double _hoursInYear = ConfigBus.getParameter<double>("HoursInYear", 1976d);

		protected double _Qim;
		public double Qim {
			get {
				return _Qim;
			}
			set {
				setPropertyValue("Qim", value);
			}
		}
		public double
			myQim => _myQim;
		protected double _hoursInDay;

		public double
			Rim {
			get {
				return _Rim;
			}
			set {
				setPropertyValue("Rim", value);
			}
		}
		public double
			myRim => _myRim;

		#endregion
		#region Methods
		public override void
			initialize() {
			base.initialize();
			// Name
			IProperty prop = getProperty("Name");
			if (prop != null) {
				prop.IsReadOnly = true;
			}
			// LinkedZone
			CLinkProperty lnk = new CLinkProperty("LinkedZone", this, "_linkedZone") {
				isRemoveOwnerWithLinkedObject = true
			};
			lnk.IsVisible = false;
			addProperty(lnk);
			// Qim
			Action<object> onQimChange = a => {
				// Visibility is recomputed on every Qim change, because Qim moving to or from zero
				// can show or hide this node.
				bool prevVis = _isVisible;
				UpdateVisibility();
				// ModelChanged is sent only when visibility really changed and notifications are on.
				if (_isVisible != prevVis && IsChangeNotificationEnabled) {
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
				}
			};
			CDoubleProperty Qim = new CDoubleProperty("Qim", this, "_Qim") {
				DisplayName = "Qim",
				Category = "02_Calc",
				EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PIndustryValuePropertyEditor",
				Format = "0.#####",
				MinValue = 0,
				MaxValue = 1,
				ToolTip = Resources.QimToolTip,
				OnChange = onQimChange,
				OnChangedByUser = a => {
					// Example: Qim 0.5 gives 4380 hours a year, and with 247 days that is 17.733
					// hours a day. Qim 1 gives 8760 / 247 = 35.466 hours, which is over 24, so
					// days become ceil(8760 / 24) = 365 and the result is 24 hours a day.
					_hoursInYear = Math.Round(_Qim * 8760, 3, MidpointRounding.AwayFromZero);
					_hoursInDay = 0;
					// With zero days, hoursInDay stays 0 and no division happens.
					if (_daysInYear > 0) {
						_hoursInDay = Math.Round(_hoursInYear / _daysInYear, 3, MidpointRounding.AwayFromZero);
						if (_hoursInDay > 24) {
							_daysInYear = Math.Ceiling(_hoursInYear / 24);
							_hoursInDay = Math.Round(_hoursInYear / _daysInYear, 3, MidpointRounding.AwayFromZero);
						}
					}
					(getObjectCast<IPeopleManager>() as ICalculatingObject)?.Clear();
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
					MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, this);
				}
			};
			addProperty(Qim);
			// HoursInDay
			CDoubleProperty HoursInDay = new CDoubleProperty("HoursInDay", this, "_hoursInDay") {
				IsVisible = false,
				Format = "0.#####"
			};
			// HoursInDay, DaysInYear and HoursInYear are registered as hidden properties bound to
			// the fields the Qim handler writes.
			addProperty(HoursInDay);
			// DaysInYear
			CDoubleProperty DaysInYear = new CDoubleProperty("DaysInYear", this, "_daysInYear") {
				IsVisible = false
			};
			addProperty(DaysInYear);
			// HoursInYear
			CDoubleProperty HoursInYear = new CDoubleProperty("HoursInYear", this, "_hoursInYear") {
				IsVisible = false
			};
			addProperty(HoursInYear);
			// myQim
			CDoubleProperty myQim = new CDoubleProperty("myQim", this, "_myQim") {
				MeasureUnit = telrara.Properties.Resources.muPerYear,
				IsVisible = false,
				Format = "0.#####"
			};
			// The hidden my* properties hold this node's own results from Calculate, as distinct
			// from Rim, which also includes children.
			addProperty(myQim);
			// myPmin
			CDoubleProperty myPmin = new CDoubleProperty("myPmin", this, "_myPmin") {
				MeasureUnit = telrara.Properties.Resources.muPerYear,
				IsVisible = false,
				Format = "e3"
			};
			addProperty(myPmin);
			// myPmax
			CDoubleProperty myPmax = new CDoubleProperty("myPmax", this, "_myPmax") {
				MeasureUnit = telrara.Properties.Resources.muPerYear,
				IsVisible = false,
				Format = "e3"
			};
			addProperty(myPmax);
			// myRim
			CDoubleProperty myRim = new CDoubleProperty("myRim", this, "_myRim") {
				MeasureUnit = telrara.Properties.Resources.muPerYear,
				IsVisible = false,
				Format = "e3"
			};
			addProperty(myRim);
			// Rim
			CDoubleProperty Rim = new CDoubleProperty("Rim", this, "_Rim") {
				DisplayName = "Rim",
				Category = "02_Calc",
				Format = "e3",
				MeasureUnit = telrara.Properties.Resources.muPerYear,
				ToolTip = Resources.RimToolTip
			};
			// Rim is read-only because Calculate is the only place that assigns it.
			Rim.IsReadOnly = true;
			addProperty(Rim);

			setCanBeDeletedByUser(false);
			// Called last, so the initial visibility matches the current Qim and children.
			UpdateVisibility();
		}
		public override IObject
			castToParent(IObject obj) {
			return obj?.getObject<IPeopleGroup>();
		}

		public override void
			Destroy() {
			ClearEntity();
			base.Destroy();
			Clear();
		}

		public override bool
			isVisible() {
			return _isVisible;
		}

		public void
			UpdateVisibility() {
			// Example: a node with Qim 0 and a child with Qim 0.2 stays visible.
			_isVisible = (_Qim > 0) ||
				getChildsCast<IPeopleZoneDistribution>()
				.Any(pzd => pzd.Qim > 0);
		}

		public void
			Clear() {
			// RiskValuesInPoints is null until the first Calculate, hence the null-conditional
			// call. A NaN Rim marks an uncalculated result.
			RiskValuesInPoints?.Clear();
			FieldPoints.Dispose();
			_Rim = double.NaN;
			this.ClearChilds(this);
		}

		public async
			Task
			PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken) {
		}

		public HashSet<int>
			PointsForEntity => (LinkedZone as IRiskObject)?.PointsForEntity;

		public async
			Task
			Calculate(CancellationToken cancellationToken) {
			// Children must finish first, because their Qim, RiskValuesInPoints and Rim are read
			// below; a child without values would fail at the per-point sum.
			await this.CalculateChilds(this, cancellationToken);

			_myQim = _Qim;
			_myPmin = _myPmax = 0;
			_myRim = 0;
			List<CPeopleZoneDistribution> childs = getChildsCast<CPeopleZoneDistribution>();
			// Example: Qim 0.6 with children at 0.2 and 0.1 leaves myQim 0.3. Nothing here clamps
			// a negative result.
			_myQim -= childs.Sum(ch => ch.Qim);
			// A zone with no calculation points throws, which also keeps Min, Max and Average
			// below from running on an empty set.
			HashSet<int> pointsForEntity = new HashSet<int>(LinkedZone.CalcPoints);
			if (!pointsForEntity.Any()) {
				throw new ZennoRenNotSupportedException(LinkedZone.getName() + " has no calcpoints.", LinkedZone);
			}
			CZonesManager zonesManager = _model.getFirstObject<IFactory>().getDirectChildCast<CZonesManager>();
			List<double> potentialRiskValuesInPoints = zonesManager.RiskValuesInPoints;
			// Potential risk values are indexed by mesh point, so each index in CalcPoints must
			// lie within that list.
			_myPmin = pointsForEntity.Min(i => potentialRiskValuesInPoints[i]);
			_myPmax = pointsForEntity.Max(i => potentialRiskValuesInPoints[i]);
			// The list covers the whole mesh and starts at zero, so points outside this zone add
			// nothing.
			RiskValuesInPoints = new List<double>(Enumerable.Repeat(0d, potentialRiskValuesInPoints.Count));
			foreach (int i in LinkedZone.PointsForEntity) {
				// Only points that ZonesByPoints assigns to this zone get this node's share;
				// points shared with another zone stay zero here.
				if (zonesManager.ZonesByPoints[i] == LinkedZone) {
					RiskValuesInPoints[i] = potentialRiskValuesInPoints[i] * _myQim;
				}
			}
			for (int i = 0; i < RiskValuesInPoints.Count; i++) {
				// Each child's list must be at least as long as this one, because every index is
				// read from it.
				RiskValuesInPoints[i] += childs.Sum(ch => ch.RiskValuesInPoints[i]);
			}
			// Example: two calc points holding 1e-5 and 3e-5 give myRim 2e-5.
			_myRim = pointsForEntity.Average(i => RiskValuesInPoints[i]);
			_Rim = _myRim + childs.Sum(ch => ch.Rim);
			CalculateAfterChilds();
		}

		protected void
			CalculateAfterChilds() {
			double qim = Qim; // for debug
		}
		#endregion

		#region Draw
		/// <summary>
		/// Each mesh point becomes a 3D point whose height is its risk value. The zone's points and
		/// its outer loop are lifted the same way, so the boundary follows the risk surface.
		/// </summary>
		private void CreateFieldPoints() {
			List<Point> calcMeshPoints = _model.getFirstObject<CFactory>().CalcMesh.Points;
			IEnumerable<Point3D> zonePointsShifted = PointsForEntity.Select(i => {
				Point point = calcMeshPoints[i];
				double height = RiskValuesInPoints[i];
				return new Point3D(point.X, point.Y, height);
			});
			List<Point3D> outerLoopShifted = LinkedZone.OuterLoop.Select(i => {
				Point point = calcMeshPoints[i];
				double height = RiskValuesInPoints[i];
				return new Point3D(point.X, point.Y, height);
			}).ToList();
			// Values are mapped through Log10, so legend levels are powers of ten; 1e-6 maps to
			// level -6, which is labelled through ToPowerOfTenString.
			ZennoRenLegend legend =
			new ZennoRenLegend {
				Title = Resources.PersonalRisk,
				Subtitle = telrara.Properties.Resources.muPerYear,
				ValueConverter = v => Math.Log10(v),
				LegendRanges_key = "PersonalRiskLegendRanges",
				IsSmooth_key = "IsPersonalRiskLegendSmooth",
				LevelToStringConverter = level => CCommonFunctions.ToPowerOfTenString((int)level),
				Visible = false
			};
			FieldPoints.AddRange(zonePointsShifted);
			FieldPoints.OuterLoop = outerLoopShifted;
			FieldPoints.Legend = legend;

			FieldPoints.UpdateEntities();
		}
		#endregion
		#region IRiskObject
		public List<double>
			RiskValuesInPoints { get; protected set; }

		protected double _Rim = double.NaN;

		public void
			ClearEntity() {
		}

		public void
			UpdateEntities() {
		}

		public CFieldPoints
			FieldPoints { get; protected set; } = new CFieldPoints();

		public void
			SetSelectedEntity(bool selected) {
			bool showing = selected && ConfigBus.getParameter<bool>("IsRiskVisible", true);
			// Field points are built only once, on the first selection that shows risk while the
			// field is empty and risk values exist.
			if (showing && FieldPoints.IsEmpty() && RiskValuesInPoints != null && RiskValuesInPoints.Any()) {
				CreateFieldPoints();
			}
			// Visibility is still applied when nothing was built, so deselecting or turning off
			// the IsRiskVisible setting hides the field.
			FieldPoints.Visible = showing;
		}

		public string
			ScreenshotCaption => getDefaultName();

		public Entity
			GetEntity() => null;
		#endregion

		#region Not supported
		public
			void OnGeometryChange() {
		}
		/// <summary>
		/// Starts true until UpdateVisibility runs from initialize or on a Qim change.
		/// </summary>
		private bool _isVisible = true;
		#endregion
	}
}
