/*
 * Models an abstract pipeline. It registers its process and laying parameters as editable
 * properties, builds a 3D tube from its vertex list, and derives failure-frequency coefficients
 * and summed point risk from its incident children. Most user edits clear the events tree and
 * broadcast ObjectPropertyChanged on the message bus. Geometry edits run OnGeometryChange, then
 * RecreateEntity, which calls ClearEntity, CreateEntity and AddToScene, and CreateEntity also
 * rewrites L and V from the vertices. PrepareCalculationPoints and Calculate delegate to the
 * incident routines of IObjectWithSubstance, after which CalculateAfterChilds sums the children's
 * risks for SetSelectedEntity to show as field points. Subclasses supply lambda, the f table, the
 * default substance and the standard events tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using telrara;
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
using zennoren.BaseClasses.Incidents;
using zennoren.Objects.Incidents;
using zennoren.Objects.Properties;
using zennoren.Properties;
using telrara.Objects.Properties;
using LaTeX;
using System.Drawing;
using zennoren.BaseClasses.LaTeX;

namespace zennoren.Objects
{
    /// <summary>
    /// Concrete pipelines must supply CreateDefaultSubstance, IsIncidentsQrateModified,
    /// SetStandardEventsTree, lambda and f. Property setup, geometry, the coefficient formulas and
    /// risk aggregation are shared here.
    /// </summary>
    abstract class CMagistral : CObject, IMagistral, IObjectWithSetSubstance, IObjectWithSubstance, IRiskObject, ICalculatingObject,
        IGraphicObject, ISelectedEntityObject, IDeactivatableObject, ISwitchableByExpence, ISwitchable, IPolylineObject, IImagedObject
    {
        protected string _Description;
        /// <summary>
        /// Starts true, so a new pipeline counts as active until it, or a disabled parent through
        /// afterSetParent, switches it off.
        /// </summary>
        protected bool _IsEnabled = true;
        protected int _Color;
        protected double _P; // давление технологического процесса
        protected double _t; // температура технологического процесса
        /// <summary>
        /// When true, the t getter takes the temperature from the factory object instead of the
        /// user's value, and UpdatePropertiesCondition makes t read-only.
        /// </summary>
        protected bool _T_by_atm;
        protected double _D; // внутренний диаметр магистрали
        protected double _L; // длина трубопровода
        protected double _V; // объем
        protected double _Delta; // толщина стенки магистрали
        protected double _Depth; // глубина заложения
        protected bool _IsIncline; // есть ли углы наклона
        protected bool _IsTransition; // есть ли переходы с трубы одного диаметра на трубу другого диаметра
        protected bool _IsInCase; // есть ли футляр
        protected bool _HasImprovedMaterial; // применен ли улучшенный материал труб
        protected bool _HasCorrosionProtection; // дополнительные меры коррозионной защиты
        /// <summary>
        /// Kept as a display-text and integer pair so the combo box property can bind to it; only
        /// Value is cast back to EWaterArea.
        /// </summary>
        protected KeyValuePair<string, int> _WaterArea; // категория прокладки
        // Из требований БРЭМ:
        protected double _Q; // пропускная способность не в Eyeshot алгоритмах "Q, кг/с:";
        protected KeyValuePair<string, int> _SwitchOffMethod; // метод отсчета времени отключения SwitchOffMethod.t_roll: время срабатывания системы отключения в режиме неуправляемого процесса, с
                                                             // SwitchOffMethod.calculate_t_budget: расчет времени срабатывания системы отключения в режиме неуправляемого процесса
        protected double _SwitchOffTime; // расчетное время отключения
        /// <summary>
        /// Used only with SwitchOffMethod soByExpense; UpdatePropertiesCondition then shows this
        /// table and hides the single SwitchOffTime.
        /// </summary>
        protected CloneableDictionary<double, double> _SwitchOffTimeDict; // словарь зависимости t(Q)
        protected bool _IsUsingStandardEventsTree;
        protected bool _IsUnderGround;

        /// <summary>
        /// Polyline corner points. CreateEntity sets every Z to 0 on these very points, so the
        /// stored list itself ends up flat.
        /// </summary>
        protected List<Point3D> _Vertices;
        /// <summary>
        /// _linearPath, _block and _entity are created together in CreateEntity and released
        /// together in ClearEntity; _entity is a BlockReference to _block carrying the same id.
        /// </summary>
        LinearPath _linearPath;
        /// <summary>
        /// Read only by CreateEntity, as the line weight of the LinearPath.
        /// </summary>
        protected double _linearPathWidth;
        protected Entity _entity;
        /// <summary>
        /// Tube bars and joints. ClearEntity disposes them and empties the list, so repeated
        /// rebuilds do not pile up old components.
        /// </summary>
        protected List<Entity> _EntityComponents = new List<Entity>();
        protected IBurnableSubstance _Substance;

        Block _block;
        public abstract void CreateDefaultSubstance();
        public abstract bool IsIncidentsQrateModified { get; }

        /// <summary>
        /// A child that is a burnable substance becomes this pipeline's substance through the
        /// Substance setter, which also refreshes property states when the value differs.
        /// </summary>
        protected override void afterAddChild(IObject child)
        {
            base.afterAddChild(child);
            if (child is IBurnableSubstance substance)
                Substance = substance;
        }
        public override void initialize()
        {
            base.initialize();
            // Hidden from the grid; the IsEnabled setter changes it and cascades the value to
            // child objects.
            addProperty(new CBoolProperty("IsEnabled", this, nameof(_IsEnabled)) { IsVisible = false, isAffectsTheResult = true });
            addProperty(new CStringProperty("Description", this, nameof(_Description))
            {
                DisplayName = zennoren.Properties.Resources.Description,
                Category = "00_Identification",
                MinWidthEditField = 200,
                AcceptsReturn = true
            });
            addProperty(new CDBFlammableSubstancesProperty("SubstanceName", this, nameof(_Substance))
            {
                DisplayName = zennoren.Properties.Resources.FireLoading,
                Category = "00_Identification",
                OnChange = _ =>
                {
                    if (IsChangeNotificationEnabled)
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                },
                OnChangedByUser = _ =>
                {
                    this.ClearEventsTreeWithChilds();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            // Shared counter that gives the calculation properties their grid order in the order
            // they are added. Q, SwitchOffMethod, SwitchOffTime and SwitchOffTimeDict get no Order
            // from it.
            int displayOrder = 0;

            addProperty(new CBoolProperty("IsUsingStandardEventsTree", this, nameof(_IsUsingStandardEventsTree))
            {
                DisplayName = zennoren.Properties.Resources.IsUsingStandardEventsTree,
                Category = "20_Calc",
                ToolTip = zennoren.Properties.Resources.IsUsingStandardEventsTreeToolTip,
                isInReport = true,
                Order = displayOrder++
            });
            // Accepted range is 0.24 to 25 MPa.
            addProperty(new CDoubleProperty("P", this, nameof(_P))
            {
                DisplayName = zennoren.Properties.Resources.Pressure,
                Category = "20_Calc",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muMPa,
                MinValue = 0.24,
                MaxValue = 25.0,
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++
            });
            // Toggling rechecks property states, so t becomes read-only while its value comes from
            // the factory.
            addProperty(new CBoolProperty("T_by_atm", this, nameof(_T_by_atm))
            {
                DisplayName = zennoren.Properties.Resources.T_by_atm,
                Category = "20_Calc",
                isAffectsTheResult = true,
                Order = displayOrder++,
                OnChange = _ => UpdatePropertiesCondition()
            });
            addProperty(new CDoubleProperty("t", this, nameof(_t))
            {
                Category = "20_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muDegree,
                MinValue = -272,
                MaxValue = 1000,
                isAffectsTheResult = true,
                Order = displayOrder++,
            });
            // The diameter sets the tube radius (D/2000 metres) and the Z lift of the entity, so
            // every change rebuilds the geometry. The minimum is 100 mm.
            addProperty(new CDoubleProperty("D", this, nameof(_D))
            {
                DisplayName = zennoren.Properties.Resources.InnerDiameter,
                Category = "20_Calc",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMM,
                MinValue = 100,
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++,
                OnChange = _ =>
                {
                    OnGeometryChange();
                    if (IsChangeNotificationEnabled)
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                },
                OnChangedByUser = _ =>
                    {
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
                        this.ClearEventsTree();
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    }
            });
            addProperty(new CDoubleProperty("Delta", this, nameof(_Delta))
            {
                DisplayName = zennoren.Properties.Resources.MagistralDelta,
                Category = "20_Calc",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMM,
                MinValue = 1,
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            // The minimum is 0.1 m. After a user edit, a CHANGE_POLYLINE_LENGTH query carrying
            // this object and IsZ=0 goes out on the message bus. CreateEntity later overwrites L
            // with the summed segment lengths, so L stays tied to the vertex geometry.
            addProperty(new CDoubleProperty("L", this, nameof(_L))
            {
                DisplayName = zennoren.Properties.Resources.Length,
                Category = "20_Calc",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                isAffectsTheResult = true,
                isInReport = true,
                MinValue = 0.1,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.CHANGE_POLYLINE_LENGTH);
                    query.setParameter("IsZ=0", true);
                    query.setParameter("Object", this);
                    MessageBus.sendQuery(query);
                }
            });
            // Changing the underground state shows or hides Depth and IsIncline. It also switches
            // t between the factory's Tmean and T when T_by_atm is set.
            addProperty(new CBoolProperty("IsUnderGround", this, nameof(_IsUnderGround))
            {
                DisplayName = zennoren.Properties.Resources.IsUnderGround,
                Category = "20_Calc",
                isInReport = true,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    UpdatePropertiesCondition();
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            // Feeds Kзт, which only reacts to it for underground pipelines.
            addProperty(new CDoubleProperty("Depth", this, nameof(_Depth))
            {
                DisplayName = zennoren.Properties.Resources.MagistralDepth,
                Category = "20_Calc",
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                MinValue = 0,
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            // Feeds Kннб (0 when set) and makes Kпер2 equal to 1 regardless of the water area.
            addProperty(new CBoolProperty("IsIncline", this, nameof(_IsIncline))
            {
                DisplayName = zennoren.Properties.Resources.MagistralIsIncline,
                Category = "20_Calc",
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            // Also shows or hides IsInCase, which is visible only while IsTransition is set;
            // together the two decide Kпер1.
            addProperty(new CBoolProperty("IsTransition", this, nameof(_IsTransition))
            {
                DisplayName = zennoren.Properties.Resources.MagistralIsTransition,
                ToolTip = zennoren.Properties.Resources.MagistralIsTransitionToolTip,
                Category = "20_Calc",
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    UpdatePropertiesCondition();
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            addProperty(new CBoolProperty("IsInCase", this, nameof(_IsInCase))
            {
                DisplayName = zennoren.Properties.Resources.MagistralIsInCase,
                ToolTip = zennoren.Properties.Resources.MagistralIsInCaseToolTip,
                Category = "20_Calc",
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            // The chosen option feeds Kпер2 unless IsIncline is set.
            addProperty(new CComboBoxProperty("WaterArea", this, nameof(_WaterArea))
            {
                DisplayName = zennoren.Properties.Resources.WaterArea,
                ToolTip = zennoren.Properties.Resources.WaterAreaToolTip,
                Category = "20_Calc",
                isAffectsTheResult = true,
                Order = displayOrder++,
                Items = { { EWaterArea.NoWater.ToLocalizedString(), (int)EWaterArea.NoWater }, { EWaterArea.WaterArea.ToLocalizedString(), (int)EWaterArea.WaterArea }, { EWaterArea.Swamp.ToLocalizedString(), (int)EWaterArea.Swamp } },
                OnChangedByUser = _ =>
                {
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            addProperty(new CBoolProperty("HasImprovedMaterial", this, nameof(_HasImprovedMaterial))
            {
                DisplayName = zennoren.Properties.Resources.MagistralHasImprovedMaterial,
                ToolTip = zennoren.Properties.Resources.MagistralHasImprovedMaterialToolTip,
                Category = "20_Calc",
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            addProperty(new CBoolProperty("HasCorrosionProtection", this, nameof(_HasCorrosionProtection))
            {
                DisplayName = zennoren.Properties.Resources.MagistralHasCorrosionProtection,
                ToolTip = zennoren.Properties.Resources.MagistralHasCorrosionProtectionToolTip,
                Category = "20_Calc",
                isAffectsTheResult = true,
                isInReport = true,
                Order = displayOrder++,
                OnChangedByUser = _ =>
                {
                    this.ClearEventsTree();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                }
            });
            // Registered without Order and without a user-change handler, so editing it does not
            // clear the events tree.
            addProperty(new CDoubleProperty("Q", this, nameof(_Q)) // не в eyeshot
            {
                DisplayName = zennoren.Properties.Resources.sTransmissionCapacity,
                Category = "20_Calc",
                isInReport = true,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muM3PerHour,
                MinValue = 1,
                isAffectsTheResult = true,
            });
            // The chosen method decides whether SwitchOffTime is preset, typed by the user, or
            // replaced by the Q-to-t table.
            addProperty(new CComboBoxProperty("SwitchOffMethod", this, nameof(_SwitchOffMethod))
            {
                DisplayName = zennoren.Properties.Resources.SwitchOffMethod,
                Category = "20_Calc",
                isAffectsTheResult = true,
                Items = { { ESwitchOffMethod.soAutomatic120.ToLocalizedString(), (int)ESwitchOffMethod.soAutomatic120 },
                      { ESwitchOffMethod.soManual.ToLocalizedString(), (int)ESwitchOffMethod.soManual },
                      { ESwitchOffMethod.soAutomaticX.ToLocalizedString(), (int)ESwitchOffMethod.soAutomaticX },
                      { ESwitchOffMethod.soByExpense.ToLocalizedString(), (int)ESwitchOffMethod.soByExpense } },
                OnChange = obj =>
                {
                    // The combo keeps the enum as an int in the pair's Value; the double cast gets
                    // the method back from the property's stored value.
                    var method = (ESwitchOffMethod)(int)((obj as CComboBoxProperty).getValue().Value);
                    // Fixed-time methods write the time returned by method.SwitchOffTime() into
                    // the property. soAutomaticX keeps the user's own time, and soByExpense relies
                    // on SwitchOffTimeDict instead.
                    if ((method != ESwitchOffMethod.soAutomaticX) && (method != ESwitchOffMethod.soByExpense))
                        getProperty(nameof(SwitchOffTime)).setValue(method.SwitchOffTime());
                    UpdatePropertiesCondition();
                }
            });
            // Read-only at creation; UpdatePropertiesCondition makes it editable only for
            // soAutomaticX. The range is 0 to 3600 s.
            addProperty(new CDoubleProperty("SwitchOffTime", this, nameof(_SwitchOffTime))
            {
                DisplayName = zennoren.Properties.Resources.SwitchOffTime,
                IsReadOnly = true,
                Category = "20_Calc",
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                MaxValue = 3600,
                isAffectsTheResult = true,
                isInReport = true,
            });
            // The current dictionary instance is passed as the table's initial contents. The
            // property is hidden until soByExpense is chosen.
            addProperty(new CDictionaryDoublesProperty("SwitchOffTimeDict", this, nameof(_SwitchOffTimeDict),
                "Время отключения в зависимости от расхода", "Q, кг/с", "t, с", SwitchOffTimeDict)
            {
                DisplayName = zennoren.Properties.Resources.SwitchOffTimeDict,
                Category = "20_Calc",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                isAffectsTheResult = true,
                IsVisible = false
            });
            // Hidden. Every assignment, including through the public Vertices setter, rebuilds the
            // 3D entities.
            addProperty(new CPoints3DProperty("Vertices", this, nameof(_Vertices))
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = _ => OnGeometryChange()
            });
            addProperty(new CColorProperty("Color", this, nameof(_Color))
            {
                DisplayName = telrara.Properties.Resources.Color,
                Category = "00_Identification",
                OnChange = _ => OnGeometryChange()
            });
            // Assigned straight to the field after registration, so it skips setPropertyValue and
            // the Color property's geometry rebuild.
            _Color = Utils.GetObjectColorARGB(this);
        }

        /// <summary>
        /// Property states are refreshed only once a parent exists. A disabled deactivatable parent
        /// disables this object, and the IsEnabled setter then spreads that to its own children.
        /// </summary>
        public override void afterSetParent()
        {
            if (_parent != null)
                UpdatePropertiesCondition();
            if (_parent is IDeactivatableObject deactivatableParent && !deactivatableParent.IsEnabled)
                IsEnabled = false;
        }

        public string Description
        {
            get { return _Description; }
            set { setPropertyValue("Description", value); }
        }

        /// <summary>
        /// Является ли данный объект активным (участвующим в расчете)
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                // Only a real change is stored and cascaded, so repeating the same value does not
                // walk the child tree. The cascade recurses through each IDeactivatableObject
                // child's own setter.
                if (value != _IsEnabled)
                {
                    base.setPropertyValue("IsEnabled", value);
                    getChildsCast<IDeactivatableObject>().ForEach(o => o.IsEnabled = _IsEnabled);
                }
            }
        }

        public System.Drawing.Color Color
        {
            // Stored as an ARGB int. The setter converts with ToArgb so that the Color property's
            // OnChange rebuilds the entities in the new colour.
            get { return ColorHelper.ToColorSDC(_Color); }
            set { setPropertyValue("Color", value.ToArgb()); }
        }
        public virtual string ImageName { get { return "Magistral.png"; } }

        public override object Clone()
        {
            var result = base.Clone();
            _Vertices = _Vertices.CloneListContent();
            return result;
        }
        /// <summary>
        /// SubstanceName is left out of the generic copy. The copy then gets whatever Substance
        /// returns here, which is the inlet's substance when a parent provides one.
        /// </summary>
        public override void copyPropertyValues(IObject copyObject)
        {
            copyPropertyValues(copyObject, new string[] { "SubstanceName" });
            (copyObject as CMagistral).Substance = Substance;
        }
        public override string getDefaultName()
        {
            return zennoren.Properties.Resources.Magistral;
        }
        public override bool isCreatable()
        {
            return true;
        }
        public void OnGeometryChange()
        {
            UpdateEntities();
        }

        /// <summary>
        /// The selection flag is read before ClearEntity drops the entity and is reapplied
        /// afterwards, so a pipeline selected during a rebuild stays selected and its risk field
        /// stays shown. SetSelectedEntity(false) is never called here, so a new entity keeps its
        /// default visibility until selection changes.
        /// </summary>
        void RecreateEntity()
        {
            bool selected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (selected)
                SetSelectedEntity(selected);
            AddToScene();
        }
        /// <summary>
        /// Disposing and then nulling each reference lets CreateEntity and AddToScene rely on null
        /// meaning "nothing built"; the null checks make repeated calls harmless.
        /// </summary>
        public void ClearEntity()
        {
            _linearPath?.DisposeAndRemove();
            _entity?.DisposeAndRemove();
            _block?.DisposeAndRemove();
            _EntityComponents.ForEach(e => e.DisposeAndRemove());
            _linearPath = null;
            _entity = null;
            _block = null;
            _EntityComponents.Clear();
        }
        /// <summary>
        /// Builds a flat LinearPath, one Bar per segment and a Joint at each inner vertex, all
        /// inside a block named by the object id, then places a reference to that block.
        /// </summary>
        void CreateEntity()
        {
            // With no vertices everything stays null, and L and V keep their previous values.
            if (!_Vertices.Any())
                return;
            double L = 0;
            _Vertices.ForEach(v => v.Z = 0);
            _linearPath = new LinearPath(_Vertices)
            {
                LineWeight = (float)_linearPathWidth,
                LineWeightMethod = colorMethodType.byLayer,
                EntityData = this
            };
            // For 4 vertices the loop runs i = 0..2 and adds 3 bars, plus joints at vertices 1 and
            // 2 only. For a single vertex the loop does not run and L becomes 0.
            for (int i = 0; i < _Vertices.Count - 1; i++)
            {
                if (i > 0)
                    _EntityComponents.Add(new Joint(_Vertices[i], _D / 2000, 2) { ColorMethod = colorMethodType.byLayer, EntityData = this });
                _EntityComponents.Add(new Bar(_Vertices[i], _Vertices[i + 1], _D / 2000, 16) { ColorMethod = colorMethodType.byLayer, EntityData = this });
                L += _Vertices[i].DistanceTo(_Vertices[i + 1]);
            }
            // Goes through the L property, so after a rebuild the stored length equals the sum of
            // the segment lengths.
            this.L = L;
            // Volume in cubic metres with D converted from mm; D = 200 mm and L = 100 m give
            // 3.1416·200²·1e-6·100/4 ≈ 3.14 m³.
            _V = 3.1416 * _D * _D * 0.000001 * _L / 4;
            _block = new Block(this.getId());
            _block.Entities.Add(_linearPath);
            foreach (var entity in _EntityComponents)
            {
                // Components are tinted with Color one by one, although they were created with
                // by-layer colour.
                entity.Color = Color;
                _block.Entities.Add(entity);
            }
            _entity = new BlockReference(getId()) { EntityData = this };
            // Lifting the reference by the tube radius puts the tube's lowest point at Z = 0,
            // since the vertices were flattened to Z = 0.
            var zLift = D / 2000;
            _entity.Translate(0, 0, zLift);
        }

        public void UpdateEntities()
        {
            RecreateEntity();
        }

        void AddToScene()
        {
            _block?.AddToModel();
            _entity?.AddToModel();
        }

        /// <summary>
        /// Sets selection and visibility, and creates the risk field lazily on first selection once
        /// calculation results exist.
        /// </summary>
        public void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;
            _entity.Selected = selected;
            // Parsed as selected || ((not underground || not hiding underground objects) &&
            // IsEnabled). A selected entity is always visible; otherwise a disabled pipeline is
            // hidden, and so is an underground one while IsHideUnderGroundApparates is on.
            bool visible = selected || (!_IsUnderGround || !ConfigBus.getParameter<bool>("IsHideUnderGroundApparates", false)) && IsEnabled;
            _entity.Visible = visible;
            _block.Entities.ForEach(o => o.Visible = visible);
            // The risk field shows only while this pipeline is selected and the IsRiskVisible
            // setting is on, which it is by default.
            var isRiskVisibleInObject = selected && ConfigBus.getParameter<bool>("IsRiskVisible", true);

            // Field points are built only once, when still empty and there are calculated point
            // indices; later selections just toggle their visibility.
            if (isRiskVisibleInObject && FieldPoints.IsEmpty() && PointsForEntity.Any())
            {
                CreateFieldPoints();
            }
            FieldPoints.Visible = isRiskVisibleInObject;
        }
        public string ScreenshotCaption => getDefaultName();

        public Entity GetEntity()
        {
            return _entity;
        }
        public double P
        {
            get { return _P; }
            set { setPropertyValue("P", value); }
        }
        /// <summary>
        /// When T_by_atm is set and a factory exists, the getter also writes the factory
        /// temperature into _t: Tmean for underground pipelines, T otherwise.
        /// </summary>
        public double t
        {
            get
            {
                if(_T_by_atm)
                {
                    var f = _model.getFirstObject<IFactory>();
                    // Without a factory object, the last stored _t is returned even while T_by_atm
                    // is on.
                    if (f != null)
                        return _t = IsUnderGround ? f.Tmean : f.T;
                }
                return _t;
            }
            set { setPropertyValue("t", value); }
        }
        public double D
        {
            get { return _D; }
            set { setPropertyValue("D", value); }
        }
        public double L
        {
            get { return _L; }
            set { setPropertyValue("L", value); }
        }
        public double V
        {
            get { return _V; }
        }
        public double Delta
        {
            get { return _Delta; }
        }
        public double Depth
        {
            get { return _Depth; }
        }
        public bool IsIncline
        {
            get { return _IsIncline; }
        }
        public bool IsTransition
        {
            get { return _IsTransition; }
        }
        public bool IsInCase
        {
            get { return _IsInCase; }
        }
        public bool HasImprovedMaterial
        {
            get { return _HasImprovedMaterial; }
        }
        public bool HasCorrosionProtection
        {
            get { return _HasCorrosionProtection; }
        }
        public EWaterArea WaterArea
        {
            get { return (EWaterArea)_WaterArea.Value; }
            // Writes the field directly, so no change notification or events-tree clearing
            // follows.
            set { _WaterArea = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value); }
        }

        /// <summary>
        /// Copies the parent pipeline's process and laying fields straight into this object's
        /// fields, without setPropertyValue, then refreshes property states once. It does nothing
        /// when the parent is not a CMagistral.
        /// </summary>
        public virtual void AcceptPropertiesFromParent()
        {
            if (getParent() is CMagistral ParentPipeline)
            {
                // The substance reference is shared with the parent rather than copied.
                _Substance = ParentPipeline._Substance;
                _P = ParentPipeline._P;
                _T_by_atm = ParentPipeline._T_by_atm;
                _t = ParentPipeline._t;
                _D = ParentPipeline._D;
                _Delta = ParentPipeline._Delta;
                _IsUnderGround = ParentPipeline._IsUnderGround;
                _Depth = ParentPipeline._Depth;
                _IsIncline = ParentPipeline._IsIncline;
                _IsTransition = ParentPipeline._IsTransition;
                _IsInCase = ParentPipeline._IsInCase;
                _WaterArea = ParentPipeline._WaterArea;
                _HasImprovedMaterial = ParentPipeline._HasImprovedMaterial;
                _HasCorrosionProtection = ParentPipeline._HasCorrosionProtection;
                _Q = ParentPipeline._Q;
                _SwitchOffMethod = ParentPipeline._SwitchOffMethod;
                _SwitchOffTime = ParentPipeline._SwitchOffTime;
                // The dictionary is cloned so that editing this pipeline's table leaves the
                // parent's unchanged; a null parent table stays null.
                _SwitchOffTimeDict = ParentPipeline._SwitchOffTimeDict?.Clone() as CloneableDictionary<double, double>;
                _Color = ParentPipeline._Color;
                UpdatePropertiesCondition();
            }
        }

        // Дочерний трубопровод — перетекающий в другой трубопровод. Используется для высчитывания допустимости 
        // создания трубопровода от выбранной дочерней точки
        public double GetVolumeOfAllLine()
        {
            // Depth-first sum over the given pipelines and all their descendant pipelines; an
            // empty list gives 0.
            double getVolumeOfChildPipes(List<IMagistral> pipelines)
            {
                double volume = 0;
                foreach (var pipeline in pipelines)
                {
                    volume += pipeline.V;
                    volume += getVolumeOfChildPipes(pipeline.getChildsCast<IMagistral>());
                }
                return volume;
            }

            // Sums this pipeline's volume, the volumes of its IMagistral ancestors up to the first
            // non-pipeline parent, and the volumes of all its descendant pipelines. Siblings are
            // not included. For a chain A→B→C with volumes 2, 3 and 4 m³, calling this on B gives
            // 3 + 2 + 4 = 9 m³.
            double volume = _V;
            IObject parent = getParent();
            while (parent is IMagistral parentpipeline)
            {
                volume += parentpipeline.V;
                parent = parent.getParent();
            }
            volume += getVolumeOfChildPipes(getChildsCast<IMagistral>());
            return volume;
        }
        /// <summary>
        /// Unlike P, D and L, this setter writes the field directly, without property notification.
        /// </summary>
        public double Q { get { return _Q; } set { _Q = value; } }
        public ESwitchOffMethod SwitchOffMethod {
            get { return (ESwitchOffMethod)_SwitchOffMethod.Value; }
            set { _SwitchOffMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value); }
        }
        public double SwitchOffTime { get { return _SwitchOffTime; } }
        public CloneableDictionary<double, double> SwitchOffTimeDict { get { return _SwitchOffTimeDict; } }
        /// <summary>
        /// Brings property read-only and visibility states in line with the current field values,
        /// then notifies the bus if notification is on.
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
            // Reading t may pull the factory temperature into _t, so this keeps the stored field
            // up to date before the grid shows it.
            _t = t;
            var tProperty = getProperty("t");
            if (tProperty != null)
                tProperty.IsReadOnly = _T_by_atm;
            // These lookups need initialize to have registered the properties; only t is
            // null-checked.
            getProperty("Depth").IsVisible = IsUnderGround;
            getProperty("IsIncline").IsVisible = IsUnderGround;
            getProperty("IsInCase").IsVisible = IsTransition;
            // Only soAutomaticX lets the user type the time, and soByExpense swaps the single time
            // for the Q-to-t table.
            getProperty("SwitchOffTime").IsReadOnly = SwitchOffMethod != ESwitchOffMethod.soAutomaticX;
            getProperty("SwitchOffTime").IsVisible = SwitchOffMethod != ESwitchOffMethod.soByExpense;
            getProperty("SwitchOffTimeDict").IsVisible = SwitchOffMethod == ESwitchOffMethod.soByExpense;

            if (IsChangeNotificationEnabled)
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
        }
        public bool IsUsingStandardEventsTree
        {
            get { return _IsUsingStandardEventsTree; }
        }
        abstract public void SetStandardEventsTree();
        public bool IsUnderGround { get => _IsUnderGround; }
        // Вычисление частот отказов
        protected double StandardF1(int j)
        {
            // Each StandardFn takes a 1-based j and reads column j-1 of row n-1 of f, scaled by
            // that row's coefficients. StandardF1(1) is f[0,0]·Kтс·Kзт·Kннб·Kпер1, which becomes 0
            // whenever IsIncline is set, because Kннб is then 0.
            return f[0, j - 1] * Kтс * Kзт * Kннб * Kпер1;
        }
        protected double StandardF2(int j)
        {
            return f[1, j - 1] * Kбд;
        }
        protected double StandardF3(int j)
        {
            return f[2, j - 1] * Kктс * Kкпз;
        }
        protected double StandardF4(int j)
        {
            return f[3, j - 1] * Kдгд * Kпер2;
        }
        protected double StandardF5(int j)
        {
            return f[4, j - 1] * Kоп;
        }
        // расчет разгерметизации магистрали по всей длине 
        protected double StandardF6(int j)
        {
            // The sixth row is used without any correction coefficient.
            return f[5, j - 1];
        }
        abstract protected double lambda { get; }
        protected double GetQrate(double f1, double f2, double f3, double f4, double f5, double f6)
        {
            // The six terms are summed, multiplied by lambda and divided by 100; terms summing to
            // 50 with lambda 0.002 give 0.002·50/100 = 0.001.
            return lambda * (f1 + f2 + f3 + f4 + f5 + f6) / 100;
        }
        abstract protected double[,] f { get; }
        public List<Point3D> Vertices { get { return _Vertices; } set { setPropertyValue("Vertices", value); } }

        // родительсий объект - врезка, резервуар, НПС или насос, из которого исходит трубопровод
        public IObjectWithSubstance Inlet => _parent?.getObjectCast<IObjectWithSubstance>();
        public IBurnableSubstance Substance
        {
            // With a parent that provides a substance, that parent's substance is reported;
            // otherwise the locally stored one is.
            get => Inlet == null ? _Substance : Inlet.Substance;
            set
            {
                // Compares with the local _Substance, not the inlet's, so assigning the inlet's
                // substance still stores it locally.
                if (value != _Substance)
                {
                    setPropertyValue("SubstanceName", value);
                    UpdatePropertiesCondition();
                }
            }
        }

        /// <summary>
        /// Removes scene geometry, calculation results and field points before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            ClearEntity();
            Clear();
            _entity?.DisposeAndRemove();
            _entity = null;
            base.Destroy();
        }

        public void Clear()
        {
            // Clears the point risks and indices, disposes the field points, then clears child
            // calculation data via ICalculatingObject.
            RiskValuesInPoints?.Clear();
            FieldPoints.Dispose();
            PointsForEntity?.Clear();
            (this as ICalculatingObject).ClearChilds(this);
        }

        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // Calculation points come from the incident routine of IObjectWithSubstance; this
            // class adds nothing of its own.
            await (this as IObjectWithSubstance).PrepareCalculationPointsForIncidents(calcMesh, cancellationToken);
        }
        /// <summary>
        /// Точны на entity, по которым вычислялся суммарный риск in this.RiskValuesInPoints
        /// </summary>
        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();
        public async Task Calculate(CancellationToken cancellationToken)
        {
            // Incident calculation is awaited first, so CalculateAfterChilds sums finished child
            // results.
            await (this as IObjectWithSubstance).CalculateIncidents(cancellationToken);
            CalculateAfterChilds();
        }

        /// <summary>
        /// Equals 1 at Delta = 6 and falls as the wall gets thicker; Delta = 8 gives e^(−0.55) ≈
        /// 0.577.
        /// </summary>
        protected double Kтс => Math.Exp(-0.275 * (Delta - 6));
        protected string Kтс_ => Kтс.ToStringExToLatex("0.###");

        /// <summary>
        /// Only underground pipelines are scaled: Depth 1.2 gives 0.73, 0.9 gives 0.93, 0.5 gives
        /// 1, and above ground it is always 1.
        /// </summary>
        protected double Kзт { get { if (!IsUnderGround) return 1; if (Depth > 1.0) return 0.73; if (Depth >= 0.8) return 0.93; return 1; } }
        protected string Kзт_ => Kзт.ToString().ToLatexEquationString();

        /// <summary>
        /// An inclined pipeline zeroes the whole StandardF1 term.
        /// </summary>
        protected double Kннб { get => IsIncline ? 0 : 1; }
        protected string Kннб_ => Kннб.ToString();

        /// <summary>
        /// Doubles StandardF1 only for transitions without a case.
        /// </summary>
        protected double Kпер1 => (IsTransition && !IsInCase) ? 2 : 1;
        protected string Kпер1_ => Kпер1.ToString();

        protected double Kбд => HasImprovedMaterial ? 0.07 : 1;
        protected string Kбд_ => Kбд.ToString().ToLatexEquationString();

        /// <summary>
        /// Stepped by wall thickness: Delta 4 gives 2, Delta 8 gives 1 (the 5–10 range is
        /// inclusive), and Delta 12 gives 0.03.
        /// </summary>
        protected double Kктс { get { if (Delta < 5) return 2.0; if (Delta <= 10) return 1; return 0.03; } }
        protected string Kктс_ => Kктс.ToString().ToLatexEquationString();

        protected double Kкпз => HasCorrosionProtection ? 0.16 : 1;
        protected string Kкпз_ => Kкпз.ToString().ToLatexEquationString();

        /// <summary>
        /// Equals 1 at D = 274 mm; D = 530 gives e^(−0.00156·256) ≈ 0.671.
        /// </summary>
        protected double Kдгд => Math.Exp(-0.00156 * (D - 274));
        protected string Kдгд_ => Kдгд.ToString("0.###").ToLatexEquationString();

        /// <summary>
        /// IsIncline forces 1; otherwise the water area gives 5, a swamp gives 2, and no water
        /// gives 1.
        /// </summary>
        protected double Kпер2 { get { if (IsIncline) return 1; switch (WaterArea) { case EWaterArea.WaterArea: return 5; case EWaterArea.Swamp: return 2; default: return 1; } } }
        protected string Kпер2_ => Kпер2.ToString();

        /// <summary>
        /// Equals 1 at D = 264 mm; D = 514 gives e^(−1) ≈ 0.368.
        /// </summary>
        protected double Kоп => Math.Exp(-0.004 * (D - 264));
        protected string Kоп_ => Kоп.ToStringExToLatex("0.###");

        /// <summary>
        /// Adds up the point risk lists of the incident children element by element and unions
        /// their point indices.
        /// </summary>
        void CalculateAfterChilds()
        {
            // Only incidents with a non-empty risk list take part; the list length is taken from
            // the first of them. Two children with [1e-6, 0] and [2e-6, 3e-7] give [3e-6, 3e-7].
            var childs = getChildsCast<CIncident>().Where(ch => ch.RiskValuesInPoints != null && ch.RiskValuesInPoints.Any());
            // With no such children RiskValuesInPoints keeps its old value, while PointsForEntity
            // below is still reset to empty.
            if (childs.Any())
                RiskValuesInPoints = Enumerable.Range(0, childs.First().RiskValuesInPoints.Count)
                    .Select(i => childs.Sum(child => child.RiskValuesInPoints[i])).ToList();
            PointsForEntity = new HashSet<int>();
            foreach (CIncident child in childs)
                PointsForEntity.UnionWith(child.PointsForEntity);
        }

        /// <summary>
        /// Each index in PointsForEntity addresses both the factory mesh's point list and
        /// RiskValuesInPoints, so the two must share one indexing.
        /// </summary>
        void CreateFieldPoints()
        {
            // Needs a CFactory with a calculation mesh in the model.
            var points = _model.getFirstObject<CFactory>().CalcMesh.Points;
            foreach (var index in PointsForEntity)
            {
                var point = points[index];
                var value = RiskValuesInPoints[index];
                FieldPoints.Add(point.X, point.Y, value);
            }
            // Risk is shown on a log10 scale, with legend levels turned into power-of-ten labels;
            // 1e-6 per year maps to level −6. The legend starts hidden.
            FieldPoints.Legend = new ZennoRenLegend
            {
                Title = zennoren.Properties.Resources.PotentialRisk,
                Subtitle = telrara.Properties.Resources.muPerYear,
                ValueConverter = v => Math.Log10(v),
                LegendRanges_key = "PotentialRiskLegendRanges",
                LevelToStringConverter = level => telrara.Common.CCommonFunctions.ToPowerOfTenString((int)level),
                IsSmooth_key = "IsPotentialRiskLegendSmooth",
                Visible = false
            };
            // Builds the field's scene entities after all points are added, so the field appears
            // in one pass.
            FieldPoints.UpdateEntities();
        }

        /// <summary>
        /// Массив риска по точкам
        /// </summary>
        public List<double> RiskValuesInPoints { get; protected set; }
        /// <summary>
        /// Defaults to false; subclasses can override it.
        /// </summary>
        public virtual bool IsVertexLoop { get { return false; } }
        /// <summary>
        /// Created empty with the object; SetSelectedEntity fills it on the first selection after
        /// calculation, and Clear disposes it.
        /// </summary>
        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();
    }
}
