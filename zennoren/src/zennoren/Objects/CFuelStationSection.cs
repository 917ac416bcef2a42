/*
 * Models one section of a fuel station as a calculation object. It hangs under a parent that
 * supplies its substance, and it links to a station whose Sections list it joins and leaves.
 * Linking a station adds the section to that list, renames the section from its position and
 * substance, and copies the station's nonzero operating-time values. Unlinking or removing the
 * section takes it out again and renumbers the rest. SetStandardEventsTree builds the default
 * destruction incident, PrepareCalculationPoints and Calculate run the child incidents, and the
 * section then sums their per-point risk values. A display risk field is built from those sums the
 * first time the section is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Common;
using telrara.Buses;
using telrara.Objects;
using telrara.Objects.Properties;
using telrara.Executors;

using zennoren.Objects.Incidents;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using System.Threading.Tasks;
using System.Threading;

namespace zennoren.Objects
{
    abstract class CFuelStationSection : CObject, IFuelStationSection
    {
        /// <summary>
        /// Indices into the factory calculation mesh's point list where some child incident has
        /// risk values. CalculateAfterChilds rebuilds this set and CreateFieldPoints reads it.
        /// </summary>
        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();
        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();

        protected CFuelStation _Station;
        protected bool _IsEnabled = true;
        /// <summary>
        /// These four defaults come from configuration and are replaced by the station's nonzero
        /// values when a station is linked. The HoursInYear fallback, 24.0 * 365 / 24, works out to
        /// 365.
        /// </summary>
        protected double _Qim = ConfigBus.getParameter<double>("Qim_FuelStationSection", 0.04167);
        protected double _HoursInDay = ConfigBus.getParameter<double>("HoursInDay_FuelStationSection", 1.0);
        protected double _DaysInYear = ConfigBus.getParameter<double>("DaysInYear_FuelStationSection", 365.0);
        protected double _HoursInYear = ConfigBus.getParameter<double>("HoursInYear_FuelStationSection", 24.0 * 365 / 24);
        protected bool _IsUsingStandardEventsTree = true;

        protected devDept.Eyeshot.Entities.Entity _entity = null;

        public CFuelStationSection()
        {
            IsNameIndexEnabled = false;
        }

        public override void initialize()
        {
            base.initialize();

            getProperty("Name").IsVisible = false;

            // Hidden from the editor but marked as affecting the result. afterSetParent switches
            // it off under a disabled parent.
            addProperty(new CBoolProperty("IsEnabled", this, "_IsEnabled")
            {
                IsVisible = false,
                isAffectsTheResult = true
            });

            addProperty(new CBoolProperty("IsUsingStandardEventsTree", this, "_IsUsingStandardEventsTree")
            {
                DisplayName = zennoren.Properties.Resources.IsUsingStandardEventsTree,
                Category = "10_Calc",
                ToolTip = zennoren.Properties.Resources.IsUsingStandardEventsTreeToolTip,
                isInReport = true
            });

            // OnStationChanged is this property's OnChangedByModel handler, and it registers the
            // section with the newly linked station.
            addProperty(new CLinkProperty("Station", this, "_Station")
            {
                DisplayName = zennoren.Properties.Resources.LiquidStation,
                Category = "20_Link",
                EditorType = "telraraBaseClasses, telrara.Controls.GoButtonLinkPropertyEditor",
                WidthEditField = -1,
                OnChangedByModel = OnStationChanged
            });
            // Qim, HoursInDay and DaysInYear are hidden and bounded. OnHoursInYearChangedByUser
            // keeps them in step with HoursInYear, and linking a station can overwrite them.
            addProperty(new CDoubleProperty("Qim", this, "_Qim") { Format = "0.#####", IsVisible = false }.setBounds(0, 1));
            addProperty(new CDoubleProperty("HoursInDay", this, "_HoursInDay") { Format = "0.#", IsVisible = false }.setBounds(0, 24));
            addProperty(new CDoubleProperty("DaysInYear", this, "_DaysInYear") { Format = "0.#", IsVisible = false }.setBounds(0, 365));
            // A user edit, bounded to 0..8760, runs OnHoursInYearChangedByUser to recompute the
            // three hidden values.
            addProperty(new CDoubleProperty("HoursInYear", this, "_HoursInYear")
            {
                DisplayName = zennoren.Properties.Resources.HoursInYear,
                Category = "10_Calc",
                EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.HoursInYearPropertyEditor",
                MeasureUnit = telrara.Properties.Resources.muHour,
                Format = "0.#",
                isInReport = true,
                OnChangedByUser = OnHoursInYearChangedByUser
            }.setBounds(0, 8760));
        }

        public override bool isCreatable()
        {
            return true;
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set => setPropertyValue("IsEnabled", value);
        }

        public IFuelStation Station
        {
            get => _Station;
            // Detaches from the previous station first, so its remaining sections are renumbered
            // before the property change runs. Setting null, as beforeRemove does, only detaches.
            set
            {
                if (_Station != null)
                {
                    _Station.Sections.Remove(this);
                    _Station.Sections.ForEach(x => x.UpdateName());
                }
                setPropertyValue("Station", value);
            }
        }

        /// <summary>
        /// Each operating-time value is copied from the station only when the station's value is
        /// nonzero. For example, a station HoursInYear of 0 leaves the section's own 365 in place.
        /// </summary>
        protected void OnStationChanged(object a)
        {
            if (_Station != null)
            {
                _Station.Sections.Add(this);
                _Station.UpdatePropertiesCondition();
                UpdateName();
                double _inherited_Qim = _Station.getPropertyValue<double>("Qim");
                if (_inherited_Qim != 0) _Qim = _inherited_Qim;

                double _inherited_HoursInDay = _Station.getPropertyValue<double>("HoursInDay");
                if (_inherited_HoursInDay != 0) _HoursInDay = _inherited_HoursInDay;

                double _inherited_DaysInYear = _Station.getPropertyValue<double>("DaysInYear");
                if (_inherited_DaysInYear != 0) _DaysInYear = _inherited_DaysInYear;

                double _inherited_HoursInYear = _Station.getPropertyValue<double>("HoursInYear");
                if (_inherited_HoursInYear != 0) _HoursInYear = _inherited_HoursInYear;
            }
        }

        public override void afterSetParent()
        {
            base.afterSetParent();
            UpdateName();
            _Station?.UpdatePropertiesCondition();
            // A disabled deactivatable parent disables the section when it is attached, but an
            // enabled parent does not re-enable it.
            if (_parent is IDeactivatableObject deactivatableParent && !deactivatableParent.IsEnabled)
                IsEnabled = false;
        }

        /// <summary>
        /// Builds the name from the station name, " - секция ", the one-based position in the
        /// station's Sections list and the substance name in brackets, so the third section gets 3.
        /// Without a station or substance nothing changes, and setName is skipped when the name
        /// already matches.
        /// </summary>
        public void UpdateName()
        {
            if (_Station != null && Substance is ISubstance substance)
            {
                var fullName = $@"{Station.Name} - секция {_Station.Sections.IndexOf(this) + 1} ({substance.SubstanceName})";
                if (fullName != Name)
                {
                    setName(fullName);
                }
            }
        }

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
            UpdateName();
            // The station is refreshed with the default bWithChilds of false.
            if (bWithChilds) ((CObject)Station)?.UpdatePropertiesCondition();
        }

        public double HoursInYear
        {
            get => _HoursInYear;
            // Writes the field directly rather than through setPropertyValue.
            // OnHoursInYearChangedByUser therefore does not run, and Qim, HoursInDay and
            // DaysInYear keep their values.
            set => _HoursInYear = value;
        }

        public IVapor Fuel => Substance as IVapor;

        /// <summary>
        /// Null when there is no parent, when the parent yields no IObjectWithSubstance, or when
        /// that object has no substance. Fuel is also null when the substance is not an IVapor.
        /// </summary>
        public IBurnableSubstance Substance => Inlet?.Substance;

        public IObjectWithSubstance Inlet => _parent?.getObjectCast<IObjectWithSubstance>();

        public bool IsUsingStandardEventsTree => _IsUsingStandardEventsTree;

        private double StandardQrateOfDestructionIncident
        {
            get
            {
                return 1.7E-6;
            }
        }

        /// <summary>
        /// Clears the existing tree even when the standard tree is switched off, so with the flag
        /// off no incident remains from here. The incident gets the fixed standard Qrate and is
        /// tied to the HoursInYear property before UpdateQ, and the query then hands it to the
        /// events tree.
        /// </summary>
        public void SetStandardEventsTree()
        {
            this.ClearEventsTree();
            if (!IsUsingStandardEventsTree)
                return;

            if (Utils.CreateObject(nameof(CDestructionIncident), this) is CDestructionIncident incident)
            {
                incident.setName(zennoren.Properties.Resources.FuelStationPipeDestruction);
                incident.ImageName = @"FuelStationPipeDestruction.png";
                incident.Qrate = this.StandardQrateOfDestructionIncident;
                incident.PropertyOnWhichDepends = getProperty("HoursInYear") as CDoubleProperty;
                incident.UpdateQ();
                MessageBus.sendQuery(new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE, "Incident", incident));
            }
        }

        /// <summary>
        /// Checks only the direct CDestructionIncident child against the standard rate, using
        /// approximate equality. A missing child counts as unmodified.
        /// </summary>
        public bool IsIncidentsQrateModified
        {
            get
            {
                //если КП был рассчитан, то свойства секций нельзя сбрасывать на умолчативные
                //проверяем Qrate в CDestructionIncident

                var inc = getDirectChildCast<CDestructionIncident>();
                if (inc != null && !telrara.Common.CCommonFunctions.EqualsApproximately(inc.Qrate, this.StandardQrateOfDestructionIncident))
                {
                    return true;
                }
                return false;
            }
        }

        public override void beforeRemove(List<IObject> removingObjects)
        {
            base.beforeRemove(removingObjects);
            // Detaches from the station so that its other sections are renumbered without this
            // one.
            Station = null;
        }

        public override void Destroy()
        {
            // ClearEntity is empty here. Clear releases the risk data, field points and child
            // objects before the entity is disposed and base.Destroy runs.
            ClearEntity();

            Clear();
            _entity?.DisposeAndRemove();
            _entity = null;
            base.Destroy();
        }

        public void Clear()
        {
            RiskValuesInPoints?.Clear();
            FieldPoints.Dispose();
            PointsForEntity?.Clear();
            this.ClearChilds(this);
        }

        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            await this.PrepareCalculationPointsForIncidents(calcMesh, cancellationToken);
        }

        /// <summary>
        /// Incidents must finish first because CalculateAfterChilds reads their RiskValuesInPoints.
        /// </summary>
        public async Task Calculate(CancellationToken cancellationToken)
        {
            await this.CalculateIncidents(cancellationToken);
            CalculateAfterChilds();
        }

        private void CalculateAfterChilds()
        {
            // Only incidents with a non-empty risk list count. The query is lazy, so Any, First,
            // Sum and the loop below each run it again.
            var childs = getChildsCast<CIncident>().Where(ch => ch.RiskValuesInPoints != null && ch.RiskValuesInPoints.Any());
            // With no incident holding values, the previous risk list is dropped, and the point set
            // below is reset to empty.
            RiskValuesInPoints = null;
            if (childs.Any())
            {
                // Sums risk point by point across the children, taking the length from the first
                // child. For example, [1e-6, 2e-6] and [3e-6, 0] give [4e-6, 2e-6].
                RiskValuesInPoints = Enumerable.Range(0, childs.First().RiskValuesInPoints.Count)
                    .Select(i => childs.Sum(child => child.RiskValuesInPoints[i])).ToList();
            }
            // The point set becomes the union of all children's points, so a point that has values
            // for any incident is drawn.
            PointsForEntity = new HashSet<int>();
            foreach (var child in childs)
            {
                PointsForEntity.UnionWith(child.PointsForEntity);
            }
        }

        /// <summary>
        /// Each stored index is used both as a mesh point index and as an index into
        /// RiskValuesInPoints, so both lists follow the mesh's point order.
        /// </summary>
        private void CreateFieldPoints()
        {
            var points = _model.getFirstObject<CFactory>().CalcMesh.Points;
            foreach (var sp in PointsForEntity)
            {
                var pt = points[sp];
                var pot = RiskValuesInPoints[sp];
                FieldPoints.Add(pt.X, pt.Y, pot);
            }
            // Colours are graded on log10 of the risk and labelled as powers of ten, so a value of
            // 1e-6 falls on level -6. Ranges and smoothing come from the named configuration keys.
            FieldPoints.Legend = new ZennoRenLegend()
            {
                Title = zennoren.Properties.Resources.PotentialRisk,
                Subtitle = telrara.Properties.Resources.muPerYear,
                ValueConverter = (double v) => Math.Log10(v),
                LegendRanges_key = "PotentialRiskLegendRanges",
                LevelToStringConverter = (double level) => telrara.Common.CCommonFunctions.ToPowerOfTenString((int)level),
                IsSmooth_key = "IsPotentialRiskLegendSmooth",
                Visible = false
            };
            FieldPoints.UpdateEntities();
        }

        public List<double> RiskValuesInPoints { get; protected set; }

        #region IGraphicObject
        public void ClearEntity()
        {
        }

        public void UpdateEntities()
        {
        }

        /// <summary>
        /// The field is built once, on a selection that finds it empty while points exist. After
        /// that, selection only toggles visibility, and the IsRiskVisible setting (default true)
        /// can keep the field hidden.
        /// </summary>
        public void SetSelectedEntity(bool selected)
        {
            bool bRiskFieldVisible = selected && ConfigBus.getParameter("IsRiskVisible", true);
            if (bRiskFieldVisible && FieldPoints.IsEmpty() && PointsForEntity.Any())
            {
                CreateFieldPoints();
            }
            FieldPoints.Visible = bRiskFieldVisible;
        }
        #endregion IGraphicObject

        public string ScreenshotCaption
        {
            get
            {
                // Uses the default type name, not the composed section name.
                return getDefaultName();
            }
        }

        #region ISelectedEntityObject
        public devDept.Eyeshot.Entities.Entity GetEntity()
        {
            return _entity;
        }

        public void OnGeometryChange()
        {
        }
        #endregion

        public abstract string ImageName
        {
            get;
        }

        /// <summary>
        /// Recomputes the hidden values from a user-entered HoursInYear. Qim is its share of 8760
        /// hours, and HoursInDay spreads it over DaysInYear, staying 0 when DaysInYear is 0. If
        /// HoursInDay exceeds 24, DaysInYear is raised to whole days: 2000 hours over 50 days gives
        /// 40, so DaysInYear becomes ceil(2000/24) = 84, HoursInDay about 23.81 and Qim about
        /// 0.228.
        /// </summary>
        void OnHoursInYearChangedByUser(object a)
        {
            _Qim = _HoursInYear / 8760;
            _HoursInDay = 0;
            if (_DaysInYear > 0)
            {
                _HoursInDay = _HoursInYear / _DaysInYear;
                if (_HoursInDay > 24)
                {
                    _DaysInYear = Math.Ceiling(_HoursInYear / 24);
                    _HoursInDay = _HoursInYear / _DaysInYear;
                }
            }
        }
    }
}
