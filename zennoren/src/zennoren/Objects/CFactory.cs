/*
 * Represents the model's top-level plant object: it registers the identification, report, climate
 * and calculation-rule properties, runs the whole risk calculation and holds its results.
 * Calculate drives the direct child managers in a fixed order. Zones and apparates first prepare
 * points on the shared CalcMesh, then apparates compute risk. Zones take a copy of that risk and
 * compute their own, and people and the optional results manager follow; the factory then exposes
 * the zones manager's risk values and field points. Shields, shield points and each apparate's
 * summed Q are cached lazily while a result exists. Clear drops every cached result and resets
 * IsCalculated, and it runs when a result-affecting property changes after a calculation and on
 * Destroy.
 */
using telrara.Buses;
using telrara.Controls.Dialogs.ParallelProgressDialog;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Maps;
using zennoren.Objects.People;
using zennoren.Objects.Properties;
using zennoren.Objects.Results;
using zennoren.Objects.TreeEvents;
using zennoren.Objects.Zones;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace zennoren.Objects
{
    /// <summary>
    /// Acts as the root of the calculation: the managers it reads (apparates, zones, people,
    /// results) are its direct children, and it is the object selected by default and expanded in
    /// the tree.
    /// </summary>
    public class CFactory : CMapBitmap, IFactory
    {
        #region Члены

        protected string _Description;

        protected string _Address;

        protected string _ReportCoordinatorPost;

        protected string _ReportCoordinatorName;

        protected KeyValuePair<string, int> _ReasonForCalculation;

        protected int _ReportImagesAspectRatio;

        protected double _ReportImagesResolution;

        protected bool _ReportIsIncludeGraphics;

        protected bool _ReportIsIncludeDocsOfFirefightingSystems;

        protected bool _ReportIsIncludeDocsOfSoftware;

        protected int _ClimateSettings;

        protected string _Region;

        protected string _City;

        protected double _T;

        protected double _Tmean;

        protected int _WindlessPercent;

        protected Dictionary<EWindDirection, int> _WindPercent;

        protected Dictionary<EWindDirection, double> _WindV;

        protected double _WindVelocity;

        protected bool _IsLinearPipelineIncidents;

        protected bool _IsCloudFormationIfVaporLighterThanAir;

        protected bool _IsUseSpecificsOfAmmonia;

        protected int _ExternalIncidentCalcRule;

        protected bool _IsAutoUpdateEventsTree;

        /// <summary>
        /// Re-entrancy guard for Clear: while it is true, a nested call to Clear returns at once
        /// instead of clearing the same data again.
        /// </summary>
        private bool _is_lock_clear;

        /// <summary>
        /// Cache filled on first use by GetAllShields and reset to null by Clear, so shields added
        /// after a calculation are picked up only once the results have been cleared.
        /// </summary>
        private List<IShield> AllShields;

        private readonly object _allShieldsLock = new object();

        /// <summary>
        /// Distinct point indices covered by any shield, built once by GetShieldsPointsForEntity
        /// and reset to null by Clear.
        /// </summary>
        private List<int> _shieldsPoints;

        private readonly object _shieldsPointsLock = new object();

        /// <summary>
        /// Created anew at the start of each Calculate and set to null by Clear; the table itself
        /// is built only on the first GetExternalDangerEventsQ call of that calculation.
        /// </summary>
        private Lazy<Dictionary<IObjectWithSubstance, double>> _allDangerEventsQ;

        /// <summary>
        /// Handle returned by the PropertyValueChanged subscription in initialize; Destroy passes
        /// it back to unsubscribe, so it must not be overwritten in between.
        /// </summary>
        private object onPropertyChangedMessageDelegate;

        #endregion Члены

        #region Свойства

        /// <summary>
        /// Unlike most of the other wrappers below, the setter goes through setPropertyValue rather
        /// than writing the field, so the property machinery and its change notifications see the
        /// new value.
        /// </summary>
        public string Description { get => _Description; set => setPropertyValue("Description", value); }

        #endregion Свойства

        #region Методы IObject

        public override bool isDefaultSelectedObject()
        {
            return true;
        }

        public override bool IsTreeNodeExpandByDefault => true;

        /// <summary>
        /// Registers every property against its backing field by name, so renaming a field without
        /// updating the string here breaks the binding. Most report, climate and rule properties
        /// are hidden and are edited elsewhere.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // The plant is the root of the model, so the user cannot delete it.
            setCanBeDeletedByUser(false);

            // Идентификация

            base.addProperty(new CStringProperty
            (
                "Description",
                this,
                "_Description"
            )
            {
                DisplayName = zennoren.Properties.Resources.Description,
                Category = "00_Identification",
                MinWidthEditField = 200,
                AcceptsReturn = true
            });

            base.addProperty(new CStringProperty
            (
                "Address",
                this,
                "_Address"
            )
            {
                DisplayName = telrara.Properties.Resources.Address,
                Category = "00_Identification",
                MinWidthEditField = 200
            });

            // Отчет

            base.addProperty(new CStringProperty
            (
                "ReportCoordinatorPost",
                this,
                "_ReportCoordinatorPost"
            )
            {
                IsVisible = false
            });

            base.addProperty(new CStringProperty
            (
                "ReportCoordinatorName", this, "_ReportCoordinatorName"
            )
            {
                IsVisible = false
            });

            // The combo stores a pair of localized text and enum value; isAffectsTheResult is
            // false, so changing the reason never clears a finished calculation.
            base.addProperty(new CComboBoxProperty
            (
                "ReasonForCalculation",
                this,
                "_ReasonForCalculation"
            )
            {
                DisplayName = zennoren.Properties.Resources.ReasonForCalculation,
                Category = "04_Calculation",
                isAffectsTheResult = false,
                Items =
                {
                    {ReasonForCalculationExtentions.ToLocalizedString(ReasonForCalculation.StandardViolation), (int)ReasonForCalculation.StandardViolation},
                    {ReasonForCalculationExtentions.ToLocalizedString(ReasonForCalculation.StandardAbsence), (int)ReasonForCalculation.StandardAbsence},
                },
                MinWidthEditField = 400,
                IsVisible = false,
            });

            base.addProperty(new CIntProperty
            (
                "ReportImagesAspectRatio",
                this,
                "_ReportImagesAspectRatio"
            )
            {
                IsVisible = false
            });

            base.addProperty(new CDoubleProperty
            (
                "ReportImagesResolution",
                this,
                "_ReportImagesResolution"
            )
            {
                IsVisible = false
            });

            base.addProperty(new CBoolProperty
            (
                "ReportIsIncludeGraphics",
                this,
                "_ReportIsIncludeGraphics"
            )
            {
                IsVisible = false
            });

            base.addProperty(new CBoolProperty
            (
                "ReportIsIncludeDocsOfFirefightingSystems",
                this,
                "_ReportIsIncludeDocsOfFirefightingSystems"
            )
            {
                IsVisible = false
            });

            base.addProperty(new CBoolProperty
            (
                "ReportIsIncludeDocsOfSoftware",
                this,
                "_ReportIsIncludeDocsOfSoftware"
            )
            {
                IsVisible = false
            });

            // The climate data is edited through one custom editor attached to this property,
            // while the individual climate fields stay hidden.
            base.addProperty(new CIntProperty
            (
                "ClimateSettings",
                this,
                "_ClimateSettings"
            )
            {
                Category = "03_Climate",
                EditorType = "zennorenBaseClasses, zennoren.Controls.PropertyEditors.ClimateEditor"
            });

            base.addProperty(new CStringProperty
            (
                "Region",
                this,
                "_Region"
            )
            {
                IsVisible = false
            });

            base.addProperty(new CStringProperty
            (
                "City",
                this,
                "_City"
            )
            {
                IsVisible = false
            });

            // Temperature is limited to 0..61 with no decimals shown. Any change makes the
            // dependent properties re-evaluate their condition, and because it affects the result
            // it clears an existing calculation.
            base.addProperty(new CDoubleProperty
            (
                "T",
                this,
                "_T"
            )
            {
                MeasureUnit = telrara.Properties.Resources.muDegree,
                Format = "0",
                MinValue = 0,
                MaxValue = 61,
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = _ => this.UpdatePropertiesCondition(true)
            });

            // Same range and behaviour as T, but shown with one decimal place.
            base.addProperty(new CDoubleProperty
            (
                "Tmean",
                this,
                "_Tmean"
            )
            {
                MeasureUnit = telrara.Properties.Resources.muDegree,
                Format = "0.#",
                MinValue = 0,
                MaxValue = 61,
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = _ => this.UpdatePropertiesCondition(true)
            });

            base.addProperty(new CIntProperty
            (
                "WindlessPercent",
                this,
                "_WindlessPercent"
            )
            {
                MeasureUnit = telrara.Properties.Resources.muPercent,
                MinValue = 0,
                MaxValue = 100,
                IsVisible = false,
                isAffectsTheResult = true,
            });
            // A new factory has its wind table: every direction at 0 %.
            _WindPercent = Enum.GetValues(typeof(EWindDirection)).Cast<EWindDirection>().ToDictionary(d => d, d => 0);
            base.addProperty(new CWindProbabilityProperty
            (
                "WindPercent",
                this,
                "_WindPercent"
            )
            {
                IsVisible = false,
                isAffectsTheResult = true
            });

            // When the per-direction velocity table changes, WindVelocity becomes the largest
            // velocity in it, or 0 for an empty table. For example, {N: 3, S: 5} gives 5. The
            // WindV property is then removed from the object, so only WindVelocity remains.
            base.addProperty(new CWindVelocityProperty
            (
                "WindV",
                this,
                "_WindV"
            )
            {
                IsVisible = false,
                OnChange = _ => { _WindVelocity = _WindV.Values.DefaultIfEmpty(0).Max(); removeProperty("WindV"); }
            });

            base.addProperty(new CDoubleProperty
            (
                "WindVelocity",
                this,
                "_WindVelocity"
            )
            {
                IsVisible = false
            });

            base.addProperty(new CBoolProperty
            (
                "IsAutoUpdateEventsTree",
                this,
                "_IsAutoUpdateEventsTree"
            )
            {
                IsVisible = false
            });

            // Each of the four calculation-rule switches below reacts only to user edits. It
            // clears the events tree of every object with a substance, because those trees depend
            // on the rule, and flags the model as changed.
            base.addProperty(new CBoolProperty
            (
                "IsLinearPipelineIncidents",
                this,
                "_IsLinearPipelineIncidents"
            )
            {
                IsVisible = false,
                OnChangedByUser = _ =>
                {
                    GetAllChildsCast<IObjectWithSubstance>()
                        .ForEach(x => x.ClearEventsTree());

                    ParameterBus.setParameter("IsModelChanged", true);
                }
            });

            base.addProperty(new CBoolProperty
            (
                "IsCloudFormationIfVaporLighterThanAir",
                this,
                "_IsCloudFormationIfVaporLighterThanAir"
            )
            {
                IsVisible = false,
                OnChangedByUser = _ =>
                {
                    GetAllChildsCast<IObjectWithSubstance>()
                        .ForEach(x => x.ClearEventsTree());

                    ParameterBus.setParameter("IsModelChanged", true);
                }
            });

            base.addProperty(new CBoolProperty
            (
                "IsUseSpecificsOfAmmonia",
                this,
                "_IsUseSpecificsOfAmmonia"
            )
            {
                IsVisible = false,
                OnChangedByUser = _ =>
                {
                    GetAllChildsCast<IObjectWithSubstance>()
                        .ForEach(x => x.ClearEventsTree());

                    ParameterBus.setParameter("IsModelChanged", true);
                }
            });

            {
                base.addProperty(new CIntProperty
                (
                    "ExternalIncidentCalcRule",
                    this,
                    "_ExternalIncidentCalcRule"
                )
                {
                    IsVisible = false,
                    OnChangedByUser = _ =>
                    {
                        GetAllChildsCast<IObjectWithSubstance>()
                            .ForEach(x => x.ClearEventsTree());

                        ParameterBus.setParameter("IsModelChanged", true);
                    }
                });
            }
            // The subscription lives as long as the object; Destroy removes it with the stored
            // handle.
            onPropertyChangedMessageDelegate = MessageBus.subscribeToMessage(telrara.Buses.MessageDefinitions.PropertyValueChanged, onPropertyChanged);

            getProperty("Url").IsVisible = false;
        }

        /// <summary>
        /// Runs after the model is loaded: it asks for the parameters dock panel, hides Url again
        /// and moves any map stored on the plant into a separate map territory.
        /// </summary>
        public override void afterLoad()
        {
            base.afterLoad();

            MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.CREATE_PARAMETERS_DOCK_PANEL);

            var _url_property = getProperty("Url");
            if (_url_property != null)
            {
                _url_property.IsVisible = false;
            }

            CreateCMapTerritoryFromMapBitmapProperty();
        }

        /// <summary>
        /// Ignored until a calculation has finished. After that, any property change marked as
        /// affecting the result discards all results, then announces that the model changed and
        /// that this object's property changed. Properties such as ReasonForCalculation, where
        /// isAffectsTheResult is false, leave results intact.
        /// </summary>
        void onPropertyChanged(object arg)
        {
            if (!IsCalculated)
                return;

            if (arg is IProperty p && p.isAffectsTheResult)
            {
                Clear();
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);

                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
            }
        }

        /// <summary>
        /// Does nothing without a map territory manager in the model or without a map on this
        /// object. Otherwise it creates a CMapTerritory through the query bus and parents it to
        /// that manager. It copies the eight map-placement properties with change notifications
        /// switched off, so the copy raises no per-property events. Last, it clears this object's
        /// MapBitmap, so the bitmap is then held by the new territory.
        /// </summary>
        private void CreateCMapTerritoryFromMapBitmapProperty()
        {
            var scenario = _model.getFirstObject<IMapTerritoryManager>();
            if (scenario == null)
                return;

            if (IsMapExist())
            {
                var query = new telrara.Executors.CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CMapTerritory");
                MessageBus.sendQuery(query);
                // The created object comes back in the query's "Object" parameter; a null result
                // skips the whole copy.
                zennoren.BaseClasses.IMapTerritory mapTerritory = query.getParameter<zennoren.BaseClasses.IMapTerritory>("Object", null);
                if (mapTerritory != null)
                {
                    mapTerritory.IsChangeNotificationEnabled = false;
                    mapTerritory.setParent(scenario);

                    mapTerritory.setPropertyValue("Url", getProperty("Url").getValueAsObject());
                    mapTerritory.setPropertyValue("MapBitmap", getProperty("MapBitmap").getValueAsObject());
                    mapTerritory.setPropertyValue("Latitude", getProperty("Latitude").getValueAsObject());
                    mapTerritory.setPropertyValue("Longitude", getProperty("Longitude").getValueAsObject());
                    mapTerritory.setPropertyValue("Zoom", getProperty("Zoom").getValueAsObject());
                    mapTerritory.setPropertyValue("MetersPerPixel", getProperty("MetersPerPixel").getValueAsObject());
                    mapTerritory.setPropertyValue("Translate", getProperty("Translate").getValueAsObject());
                    mapTerritory.setPropertyValue("Rotation", getProperty("Rotation").getValueAsObject());

                    mapTerritory.IsChangeNotificationEnabled = true;

                    setPropertyValue("MapBitmap", null);
                }
            }
        }

        /// <summary>
        /// ClearEntity and the unsubscribe run before base.Destroy. Clear runs last and still
        /// relies on _model and CalcMesh being usable at that point.
        /// </summary>
        public override void Destroy()
        {
            ClearEntity();

            MessageBus.unsubscribeFromMessage(telrara.Buses.MessageDefinitions.PropertyValueChanged, onPropertyChangedMessageDelegate);

            base.Destroy();

            Clear();
        }

        public override string getDefaultName()
        {
            return zennoren.Properties.Resources.Factory;
        }

        public override bool isCreatable()
        {
            return true;
        }
        #endregion Методы IObject

        #region IImagedObject member

        public string ImageName => "Factory.png";

        public string Address { get => _Address; set => _Address = value; }

        public string ReportCoordinatorPost { get => _ReportCoordinatorPost; set => _ReportCoordinatorPost = value; }

        public string ReportCoordinatorName { get => _ReportCoordinatorName; set => _ReportCoordinatorName = value; }

        /// <summary>
        /// The getter reads only the integer half of the stored pair; the setter rebuilds the pair
        /// so its text matches the current localization.
        /// </summary>
        public ReasonForCalculation ReasonForCalculation { get => (ReasonForCalculation)_ReasonForCalculation.Value; set => _ReasonForCalculation = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value); }

        public int ReportImagesAspectRatio { get => _ReportImagesAspectRatio; set => _ReportImagesAspectRatio = value; }

        public double ReportImagesResolution { get => _ReportImagesResolution; set => _ReportImagesResolution = value; }

        public bool ReportIsIncludeGraphics { get => _ReportIsIncludeGraphics; set => _ReportIsIncludeGraphics = value; }

        public bool ReportIsIncludeDocsOfFirefightingSystems { get => _ReportIsIncludeDocsOfFirefightingSystems; set => _ReportIsIncludeDocsOfFirefightingSystems = value; }

        public bool ReportIsIncludeDocsOfSoftware { get => _ReportIsIncludeDocsOfSoftware; set => _ReportIsIncludeDocsOfSoftware = value; }
       
        #endregion IImagedObject member

        #region IClimate member

        public string Region { get => _Region; set => _Region = value; }

        public string City { get => _City; set => _City = value; }

        public double T { get => _T; set => setPropertyValue("T", value); }

        public double Tmean { get => _Tmean; set => setPropertyValue("Tmean", value); }

        /// <summary>
        /// Air density is derived from the current temperature T on every read, so it follows any
        /// change to T.
        /// </summary>
        public double Ro => CAir.Ro(T);

        public int WindlessPercent { get => _WindlessPercent; set => _WindlessPercent = value; }

        public Dictionary<EWindDirection, int> WindPercent { get => _WindPercent; set => _WindPercent = value; }

        public double WindVelocity { get => _WindVelocity; set => _WindVelocity = value; }

        #endregion IClimate member

        #region ICalculatingObject member

        public bool IsLinearPipelineIncidents { get => _IsLinearPipelineIncidents; set => _IsLinearPipelineIncidents = value; }

        public bool IsCloudFormationIfVaporLighterThanAir { get => _IsCloudFormationIfVaporLighterThanAir; set => _IsCloudFormationIfVaporLighterThanAir = value; }

        public bool IsUseSpecificsOfAmmonia { get => _IsUseSpecificsOfAmmonia; set => _IsUseSpecificsOfAmmonia = value; }

        /// <summary>
        /// Kept as an int in the backing field so the generic CIntProperty can bind to it; the
        /// property casts to and from the enum.
        /// </summary>
        public ExternalIncidentCalcRule ExternalIncidentCalcRule { get => (ExternalIncidentCalcRule)_ExternalIncidentCalcRule; set => _ExternalIncidentCalcRule = (int)value; }

        public bool IsAutoUpdateEventsTree { get => _IsAutoUpdateEventsTree; set => _IsAutoUpdateEventsTree = value; }

        /// <summary>
        /// Discards every result of the last calculation: risk values, field points, entity points,
        /// the mesh, the shield caches, the Q table, the actual wind rates and the children's
        /// results. It also hides the risk layer and resets IsCalculated. If the cursor was on a
        /// tree event, that event is re-selected afterwards, because clearing the children can move
        /// the cursor.
        /// </summary>
        public void Clear()
        {
            if (_is_lock_clear)
                return;

            _is_lock_clear = true;

            CTreeEvent selectedTreeEvent = null;
            // Only a cursor pointing at a CTreeEvent is remembered; any other selection is not
            // restored.
            var cursorTreeEvent = _model.Cursor?.Object?.getObjectCast<CTreeEvent>();
            if (cursorTreeEvent != null)
            {
                selectedTreeEvent = cursorTreeEvent;
            }

            RiskValuesInPoints?.Clear();
            // FieldPoints is disposed and set to null, so SetSelectedEntity skips the risk layer
            // until a new calculation assigns it again.
            FieldPoints?.Dispose();
            FieldPoints = null;
            PointsForEntity?.Clear();
            CalcMesh.Clear();

            AllShields = null;
            _shieldsPoints = null;
            _allDangerEventsQ = null;

            this.ClearActualWindRates();
            this.ClearChilds(this);

            ConfigBus.setParameter("IsRiskVisible", false);

            if (selectedTreeEvent != null)
            {
                _model.Cursor.Object = selectedTreeEvent;
            }

            IsCalculated = false;
            _is_lock_clear = false;
        }

        /// <summary>
        /// Becomes true only when Calculate reaches its end; a cancelled or failed calculation
        /// leaves it false.
        /// </summary>
        public bool IsCalculated { get; private set; }

        public HashSet<int> PointsForEntity { get; protected set; }

        /// <summary>
        /// Left empty: the plant itself contributes no points, and its managers prepare theirs
        /// inside Calculate.
        /// </summary>
        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
        }

        /// <summary>
        /// Progress has five steps, one after each phase. Cancellation is checked between phases,
        /// so a cancelled run stops with an exception and IsCalculated stays false. The order
        /// matters: the zones calculation needs the apparates' risk values, and people and results
        /// come after the territory risk is known.
        /// </summary>
        public async Task Calculate(CancellationToken cancellationToken)
        {
            // Resets each substance's used-properties flag so this run can record which substance
            // properties it uses.
            GetAllChildsCast<ISubstance>().ForEach(s => s.ClearUsedPropertiesFlag());

            var apparatesManager = getDirectChildCast<CApparatesManager>();
            var zonesManager = getDirectChildCast<CZonesManager>();
            var peopleManager = getDirectChildCast<CPeopleManager>();
            var resultsManager = getDirectChildCast<CResultsManager>();

            // Only the factory for the table is set here; GetAllDangerEventsQ runs once, the first
            // time an apparate asks for external Q during this calculation.
            _allDangerEventsQ = new Lazy<Dictionary<IObjectWithSubstance, double>>(GetAllDangerEventsQ);

            using (SingleProgress progress = ParallelProgressDialog.NewProgress(zennoren.Properties.Resources.PreparingCalculationPoints + "...", 5))
            {
                progress.IsTaskbarProgress = true;

                progress.Caption = zennoren.Properties.Resources.PreparingCalculationPoints + ". " + zennoren.Properties.Resources.Territory + "...";
                await zonesManager.PrepareCalculationPoints(CalcMesh, cancellationToken);
                progress.Inc(1);
                cancellationToken.ThrowIfCancellationRequested();

                progress.Caption = zennoren.Properties.Resources.PreparingCalculationPoints + ". " + zennoren.Properties.Resources.ApparatesManager + "...";
                await apparatesManager.PrepareCalculationPoints(CalcMesh, cancellationToken);
                progress.Inc(1);

                if (resultsManager != null)
                {
                    await resultsManager.PrepareCalculationPoints(CalcMesh, cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();

                progress.Caption = "Потенциальный риск от оборудования объекта...";
                await apparatesManager.Calculate(cancellationToken);
                progress.Inc(1);
                cancellationToken.ThrowIfCancellationRequested();

                progress.Caption = zennoren.Properties.Resources.Territory + "...";
                // The zones manager gets its own copy of the apparates' risk list, so adding
                // territory risk to it leaves apparatesManager.RiskValuesInPoints unchanged.
                zonesManager.RiskValuesInPoints = new List<double>(apparatesManager.RiskValuesInPoints);
                await zonesManager.Calculate(cancellationToken);
                progress.Inc(1);
                // The plant's results are the zones manager's list and field points themselves,
                // not copies, so changing one changes the other.
                RiskValuesInPoints = zonesManager.RiskValuesInPoints;
                FieldPoints = zonesManager.FieldPoints;
                cancellationToken.ThrowIfCancellationRequested();

                progress.Caption = zennoren.Properties.Resources.PeopleManager + "...";
                await peopleManager.Calculate(cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                if (resultsManager != null)
                {
                    await resultsManager.Calculate(cancellationToken);
                }

                progress.Inc(1);
            }

            IsCalculated = true;
        }

        /// <summary>
        /// Reruns only the people phase, reusing the risk already computed; it does nothing when no
        /// calculation has finished.
        /// </summary>
        public async Task RecalculatePeople(CancellationToken cancellationToken)
        {
            if (!IsCalculated)
                return;

            cancellationToken.ThrowIfCancellationRequested();

            using (ParallelProgressDialog.NewProgress(zennoren.Properties.Resources.PeopleManager + "...", 1))
            {
                var peopleManager = getDirectChildCast<CPeopleManager>();
                peopleManager.Clear();
                await peopleManager.Calculate(cancellationToken);
            }
        }

        /// <summary>
        /// Double-checked locking: the field is tested again inside the lock, so concurrent first
        /// callers collect the zones manager's shields only once. Later callers reuse the list
        /// until Clear resets it.
        /// </summary>
        public List<IShield> GetAllShields()
        {
            if (AllShields == null)
            {
                lock (_allShieldsLock)
                {
                    if (AllShields == null)
                    {
                        AllShields = getDirectChildCast<CZonesManager>().GetAllChildsCast<IShield>();
                    }
                }
            }
            return AllShields;
        }
        
        /// <summary>
        /// Merges the entity points of all shields into a set, so shared points appear once. For
        /// example, shields with {1, 2} and {2, 3} give three points: 1, 2 and 3. The list order is
        /// not defined. Built under its own lock in the same double-checked way as GetAllShields.
        /// </summary>
        public List<int> GetShieldsPointsForEntity()
        {
            if (_shieldsPoints == null)
            {
                lock (_shieldsPointsLock)
                {
                    if (_shieldsPoints == null)
                    {
                        HashSet<int> points = new HashSet<int>();

                        foreach (IShield shield in GetAllShields())
                        {
                            points.UnionWith(shield.PointsForEntity);
                        }

                        _shieldsPoints = points.ToList();
                    }
                }
            }

            return _shieldsPoints;
        }
        
        /// <summary>
        /// Sums the Q of every enabled apparate except the one given. For example, with A = 10, B =
        /// 5 and C = 0, the call for A returns 5. With no other apparates the sum is 0. It needs
        /// the lazy table that Calculate creates, so it is meant for use during or after Calculate
        /// and before Clear.
        /// </summary>
        public double GetExternalDangerEventsQ(IObjectWithSubstance app)
        {
            return _allDangerEventsQ.Value.Where(x => x.Key != app).Select(x => x.Value).DefaultIfEmpty(0).Sum();
        }

        /// <summary>
        /// Disabled apparates are left out. Each enabled apparate is keyed to the summed Q of its
        /// liquid fire, vertical burner, horizontal burner and explosion events. An apparate with
        /// none of these gets 0, because DefaultIfEmpty supplies 0 to the sum.
        /// </summary>
        private Dictionary<IObjectWithSubstance, double> GetAllDangerEventsQ()
        {
            Dictionary<IObjectWithSubstance, double> ret = new Dictionary<IObjectWithSubstance, double>();

            foreach (var app in getDirectChildCast<IApparatesManager>().GetAllChildsCast<IObjectWithSubstance>().Where(app => app.IsEnabled))
            {
                var dangerEvents = app.GetAllChildsCast<IDangerEvent>().Where(x => x is CLiquidFireEvent || x is CVerticalBurnerEvent || x is CHorizontalBurnerEvent || x is CExplosionEvent);
                ret.Add(
                    app,
                    dangerEvents.Select(x => x.Q).DefaultIfEmpty(0).Sum()
                );
            }

            return ret;
        }


        public List<double> RiskValuesInPoints { get; protected set; }

        /// <summary>
        /// When the plant is selected after a calculation, the risk layer follows the IsRiskVisible
        /// setting. If the layer should be shown but holds no points yet, it is filled first.
        /// </summary>
        public override void SetSelectedEntity(bool selected)
        {
            base.SetSelectedEntity(selected);

            if (FieldPoints != null && selected)
            {
                bool isRiskVisible = ConfigBus.getParameter("IsRiskVisible", true);
                if (isRiskVisible && FieldPoints.IsEmpty())
                {
                    CreateFieldPoints();
                }
                FieldPoints.Visible = isRiskVisible;
            }
        }

        public CFieldPoints FieldPoints { get; protected set; }

        /// <summary>
        /// Delegates to the zones manager and only when it has entity points, so an empty territory
        /// creates nothing.
        /// </summary>
        public void CreateFieldPoints()
        {
            var zonesManager = getDirectChildCast<CZonesManager>();
            if (zonesManager.PointsForEntity.Any())
            {
                zonesManager.CreateFieldPoints();
            }
        }

        /// <summary>
        /// Created once with the object and never replaced; each calculation's managers fill it
        /// through PrepareCalculationPoints, and Clear empties it.
        /// </summary>
        public CalculationMesh CalcMesh { get; private set; } = new CalculationMesh();
        #endregion ICalculatingObject member
    }
}
