/*
 * Abstract base for an outdoor installation that ties a burnable substance, a 3D scene
 * representation and per-point risk results together. initialize registers the identification,
 * color, 3D-model and calculation properties. Several user-change callbacks rebuild entities
 * through the abstract UpdateEntities and then broadcast notifications on MessageBus. The
 * effective substance comes from the parent inlet when the parent is an IObjectWithSubstance, and
 * from this object's own field otherwise. Calculate runs the incident children and then sums their
 * per-point risk into RiskValuesInPoints and PointsForEntity. SetSelectedEntity turns those
 * results into FieldPoints lazily, on first display.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Helpers;
using telrara.Objects;
using zennoren.Properties;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Graphic;
using zennoren.Model3D;
using zennoren.Objects.Incidents;
using zennoren.Objects.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace zennoren.Objects
{
    abstract class COutdoorInstallation : CObject, IOutdoorInstallation
    {
        /// <summary>
        /// Описание
        /// </summary>
        protected string _Description = "";

        protected bool IsDrawOverride3DModel { get; set; } = true;
        
        /// <summary>
        /// Holds a placeholder until initialize sets it to the Default resource string.
        /// </summary>
        protected string _Override3DModel = "---";

        /// <summary>
        /// ARGB int; initialize seeds it from Utils.GetObjectColorARGB, and the Color property
        /// converts to and from System.Drawing.Color.
        /// </summary>
        protected int _Color;

        protected bool _Override3DModelColor = false;

        protected bool _IsUsingStandardEventsTree = true;

        /// <summary>
        /// Stays -1 until set through Order or the hidden "Order" property.
        /// </summary>
        protected int _order = -1;

        /// <summary>
        /// Indices into the factory CalcMesh point list; CalculateAfterChilds rebuilds this as the
        /// union of the incident children's sets.
        /// </summary>
        public HashSet<int> PointsForEntity { get; protected set; } = new HashSet<int>();
        /// <summary>
        /// Summed risk per mesh point, indexed the same way as CalcMesh points; it stays null until
        /// CalculateAfterChilds finds a child with values.
        /// </summary>
        public List<double> RiskValuesInPoints { get; protected set; }
        /// <summary>
        /// Own substance; the Substance getter returns it only when there is no inlet parent.
        /// </summary>
        protected IBurnableSubstance _Substance = null;

        /// <summary>
        /// Построчные значения для отрисовки поля рисков
        /// </summary>
        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();

        /// <summary>
        /// Any added child that implements IBurnableSubstance becomes this installation's substance
        /// through the Substance setter, so the most recently added one wins.
        /// </summary>
        protected override void afterAddChild(IObject child)
        {
            base.afterAddChild(child);
            IBurnableSubstance substance = child as IBurnableSubstance;
            if (substance != null)
                Substance = substance;
        }

        protected bool _IsEnabled = true;

        override public void initialize()
        {
            base.initialize();

            // Hidden from the editor but flagged as affecting the result; IsEnabled routes writes
            // through it.
            var IsEnabledProp = new CBoolProperty("IsEnabled", this, nameof(_IsEnabled));
            IsEnabledProp.IsVisible = false;
            IsEnabledProp.isAffectsTheResult = true;
            addProperty(IsEnabledProp);

            var Description = new CStringProperty("Description", this, nameof(_Description));
            Description.DisplayName = zennoren.Properties.Resources.Description;
            Description.Category = "00_Identification";
            Description.MinWidthEditField = 200;
            Description.AcceptsReturn = true;
            addProperty(Description);

            var Color = new CColorProperty("Color", this, nameof(_Color));
            Color.DisplayName = telrara.Properties.Resources.Color;
            Color.Category = "01_3DModelAndColor";
            Color.Order = 3;
            Color.OnChangedByUser = (_) =>
            {
                UpdateEntities();
            };
            addProperty(Color);
            _Color = Utils.GetObjectColorARGB(this); // значение цвета может переопределиться, если есть проперти в конфиге, то это необходимо отразить в _Color

            var Override3DModel = new CComboBoxFileListProperty("Override3DModel", this, nameof(_Override3DModel));
            Override3DModel.DisplayName = "Модель 3D";
            Override3DModel.Category = "01_3DModelAndColor";
            Override3DModel.Order = 1;
            Override3DModel.WidthEditField = 150;
            // Folder from the config parameter, falling back to the ParameterBus value, plus the
            // "Apparates" subfolder. The list offers the *.obj files found there plus the NoValue
            // and Default entries.
            Override3DModel.Path = Path.Combine(ConfigBus.getParameter<string>("Library3DModelsFolder", ParameterBus.getParameter<string>("Library3DModelsFolder")), "Apparates");
            Override3DModel.SearchPattern = "*.obj";
            Override3DModel.StaticValues = new List<string>() { telrara.Properties.Resources.NoValue, telrara.Properties.Resources.Default };

            // Rebuilds entities first, then asks the viewport to recreate all entities, then
            // reports the property change, a redraw and a model change, in that order.
            Override3DModel.OnChangedByUser = (_) =>
            {
                UpdateEntities();
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES);
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene, this);
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
            };
            addProperty(Override3DModel);
            // Default contains no ".obj", so CreateOverride3DModel resolves it through the
            // per-type config entry.
            _Override3DModel = telrara.Properties.Resources.Default;

            var Override3DModelColor = new CBoolProperty("Override3DModelColor", this, nameof(_Override3DModelColor));
            Override3DModelColor.DisplayName = "Применить цвет к 3D Модели";
            Override3DModelColor.Category = "01_3DModelAndColor";
            Override3DModelColor.Order = 2;
            Override3DModelColor.OnChangedByUser = (_) =>
            {
                UpdateEntities();
                MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES);
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene, this);
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
            };
            addProperty(Override3DModelColor);

            // Bound to the _Substance object field rather than a string. The read-only flag set
            // here is overwritten by UpdatePropertiesCondition, which makes the property editable
            // only when there is no inlet.
            var SubstanceName = new CDBFlammableSubstancesProperty("SubstanceName", this, nameof(_Substance));
            SubstanceName.DisplayName = zennoren.Properties.Resources.FireLoading;
            SubstanceName.Category = "00_Identification";
            SubstanceName.IsReadOnly = true;
            SubstanceName.IsRemoveLinkedObject = false;
            SubstanceName.OnChange = (_) =>
            {
                if (IsChangeNotificationEnabled)
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
            };

            // A user-chosen substance clears this object's events tree together with its
            // children's trees, then reports that the object list has changed.
            SubstanceName.OnChangedByUser = (_) =>
            {
                this.ClearEventsTreeWithChilds();
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, this);
            };

            addProperty(SubstanceName);

            var Order = new CIntProperty("Order", this, nameof(_order));
            Order.Category = "Order";
            Order.DisplayName = "Order";
            Order.IsVisible = false;
            addProperty(Order);

            var IsUsingStandardEventsTree = new CBoolProperty("IsUsingStandardEventsTree", this, nameof(_IsUsingStandardEventsTree));
            IsUsingStandardEventsTree.DisplayName = zennoren.Properties.Resources.IsUsingStandardEventsTree;
            IsUsingStandardEventsTree.Category = "10_Calc";
            IsUsingStandardEventsTree.ToolTip = zennoren.Properties.Resources.IsUsingStandardEventsTreeToolTip;
            IsUsingStandardEventsTree.isInReport = true;
            addProperty(IsUsingStandardEventsTree);
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                setPropertyValue("Description", value);
            }
        }

        /// <summary>
        /// Acts only on a real change. Children implementing IDeactivatableObject receive
        /// _IsEnabled as it stands after setPropertyValue, not value itself.
        /// </summary>
        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                if (value != _IsEnabled)
                {
                    setPropertyValue("IsEnabled", value);
                    getChildsCast<IDeactivatableObject>().ForEach((o) => { o.IsEnabled = _IsEnabled; });
                }
            }
        }

        /// <summary>
        /// Returns the support geometry among the loaded model block's entities, or null when there
        /// is no block or it is empty. The result code of FindSupportObjectGeometry is ignored
        /// here.
        /// </summary>
        protected Entity Get3DModelPrimitive()
        {
            Entity res = null;
            if (_block_3DModel != null && _block_3DModel.Entities.Any())
            {
                EyeShotEntityHelper.FindSupportObjectGeometry(new List<Entity>(_block_3DModel.Entities), out Entity geom);
                res = geom;
            }

            return res;
        }

        /// <summary>
        /// Scales the loaded model so its support geometry matches the R and H that the subclass
        /// reports through GetRH; it does nothing when either is 0 or no geometry is found.
        /// Orientation 0 scales X by the H ratio and Y and Z by the R ratio, while 1 scales X and Y
        /// by the R ratio and Z by the H ratio. Any other code leaves the model unscaled. Example:
        /// R=2, H=10 against a geometry of R1=1, H1=5 with orientation 1 gives Scaling(2,2,2).
        /// </summary>
        private void CorrectSize3DModel(Entity[] entities)
        {
            GetRH(out double param1, out double param2);
            if (param1 == 0 || param2 == 0)
                return;

            if (EyeShotEntityHelper.FindSupportObjectGeometry(new List<Entity>(entities), out devDept.Eyeshot.Entities.Entity geom) == 0)
            {
                Transformation t = null;
                int orientation = Utils.GetCylinderRH(geom, out double R1, out double H1);
                if (orientation == 0)
                    t = new Scaling(param2 / H1, param1 / R1, param1 / R1);
                else if (orientation == 1)
                    t = new Scaling(param1 / R1, param1 / R1, param2 / H1);

                if (t != null)
                    foreach (Entity entity in entities)
                        entity.TransformBy(t);
            }
        }

        public abstract void CreateDefaultSubstance();

        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// Returns true only when a model file exists and is loaded. An empty name or NoValue gives
        /// false. A name without ".obj" is replaced by the "&lt;TypeName&gt;_3DModel" config entry,
        /// which defaults to "", and Path.Combine then yields the folder itself, which File.Exists
        /// reports as false.
        /// </summary>
        protected bool CreateOverride3DModel()
        {
            bool res = false;

            if (getProperty("Override3DModel") is CComboBoxFileListProperty overrideProps)
            {
                string dir = overrideProps.Path;
                string name = _Override3DModel;

                if (!string.IsNullOrEmpty(name) && name != telrara.Properties.Resources.NoValue)
                {
                    if (!name.Contains(".obj"))
                        name = ConfigBus.getParameter<string>($"{GetType().Name}_3DModel", "");

                    string testPath = Path.Combine(dir, name);

                    if (File.Exists(testPath))
                    {
                        Entity[] entities = null; Material[] materials = null;
                        C3DModelManager.LoadModel(testPath, ref entities, ref materials);

                        // The placement transform is built only when both Location3DModel and
                        // Orientation3DModel exist with the expected property types; it combines a
                        // translation with a rotation about Z.
                        Transformation t = null;
                        if (getProperty("Location3DModel") is CPoint3DProperty props3DModelPosition)
                        {
                            if (getProperty("Orientation3DModel") is CDoubleProperty props3DModelRotation)
                            {
                                Point3D pos = props3DModelPosition.getValue();
                                double angle = props3DModelRotation.getValue();
                                t = new Translation(new Vector3D(pos.X, pos.Y, pos.Z)) *
                                    new Rotation(angle, Vector3D.AxisZ);
                            }
                        }

                        // Replaces the block reference, keyed by this object's id. Each entity is
                        // tagged "3DMODEL" so Get3DModel can pick them out.
                        _block_3DModel = new devDept.Eyeshot.Block(getId());
                        foreach (var entity in entities)
                        {
                            _block_3DModel.Entities.Add(entity);
                            entity.EntityData = "3DMODEL";
                            if (t != null)
                                entity.TransformBy(t);
                        }

                        foreach (var mat in materials)
                        {
                            EyeShotEntityHelper.AddToModel(mat);
                        }

                        CorrectSize3DModel(entities);
                        
                        res = true;
                    }
                }
            }

            // Color override is editable only when a model was loaded; on any failure it becomes
            // read-only.
            getProperty("Override3DModelColor").IsReadOnly = !res;

            return res;
        }

        /// <summary>
        /// Returns only the entities tagged "3DMODEL", or an empty list when no block is loaded.
        /// </summary>
        public List<Entity> Get3DModel()
        {
            List<Entity> res = new List<Entity>();
            if (_block_3DModel != null)
            {
                foreach (var item in _block_3DModel.Entities)
                {
                    if (object.Equals(item.EntityData, "3DMODEL"))
                        res.Add(item);
                }
            }

            return res;
        }

        public System.Drawing.Color Color
        {
            get
            {
                return ColorHelper.ToColorSDC(_Color);
            }
            set
            {
                setPropertyValue("Color", value.ToArgb());
            }
        }

        /// <summary>
        /// The getter prefers the inlet's substance. The setter compares against and writes only
        /// the own field, so while an inlet exists, assigning here does not change what the getter
        /// returns.
        /// </summary>
        public IBurnableSubstance Substance
        {
            get
            {
                if (Inlet == null)
                    return _Substance;
                else
                    return Inlet.Substance;
            }

            set
            {
                if (value != _Substance)
                {
                    setPropertyValue("SubstanceName", value);
                    // Refreshes conditions for this object and its children.
                    UpdatePropertiesCondition(true);
                }
            }
        }

        /// <summary>
        /// Copies all properties except SubstanceName, then assigns the effective substance
        /// (possibly the inlet's) through the setter. copyObject must be a COutdoorInstallation,
        /// because the as-cast yields null otherwise.
        /// </summary>
        public override void copyPropertyValues(IObject copyObject)
        {
            copyPropertyValues(copyObject, new string[] { "SubstanceName" });

            (copyObject as COutdoorInstallation).Substance = Substance;
        }

        /// <summary>
        /// Does nothing without a main entity. The model block is added before the main entity, and
        /// it is tinted with Color only when _Override3DModelColor is set.
        /// </summary>
        protected virtual void AddToScene()
        {
            if (_entity == null)
                return;

            UpdateVisible();

            if (_block_3DModel != null )
            {
                if (_Override3DModelColor)
                    EyeShotEntityHelper.AddToModel(_block_3DModel, Color, true);
                else
                    EyeShotEntityHelper.AddToModel(_block_3DModel);
            }

            EyeShotEntityHelper.AddToModel(_entity, Color);
        }

        /// <summary>
        /// Null when there is no parent or the parent is not an IObjectWithSubstance.
        /// </summary>
        public IObjectWithSubstance Inlet
        {
            get
            {
                return _parent?.getObjectCast<IObjectWithSubstance>();
            }
        }

        public bool IsUsingStandardEventsTree => _IsUsingStandardEventsTree;

        /// <summary>
        /// Only propagates a disabled parent state; it never re-enables this object.
        /// </summary>
        public override void afterSetParent()
        {
            if (_parent != null) UpdatePropertiesCondition();
            if (_parent is IDeactivatableObject deact && !deact.IsEnabled)
            {
                IsEnabled = false;
            }
        }

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
            getProperty("SubstanceName").IsReadOnly = Inlet != null;
        }

        public int Order
        {
            get => _order;
            set => _order = value;
        }

        /// <summary>
        /// Scene entities are removed first, then children and results are cleared, and only then
        /// does base.Destroy run.
        /// </summary>
        public override void Destroy()
        {
            ClearEntity();
            Clear();
            base.Destroy();
        }

        /// <summary>
        /// FieldPoints is disposed but the same instance is kept.
        /// </summary>
        public void Clear()
        {
            this.ClearChilds(this);
            FieldPoints.Dispose();
            PointsForEntity?.Clear();
            RiskValuesInPoints?.Clear();
        }

        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            await this.PrepareCalculationPointsForIncidents(calcMesh, cancellationToken);
        }

        /// <summary>
        /// Incidents are calculated first, because the aggregation reads their per-point results.
        /// </summary>
        public async Task Calculate(CancellationToken cancellationToken)
        {
            await this.CalculateIncidents(cancellationToken);
            CalculateAfterChilds();
        }

        /// <summary>
        /// Only children with a non-empty risk list count, and the length comes from the first such
        /// child, so every other child's list must be at least that long. Example: [1e-6, 0] and
        /// [2e-6, 3e-7] sum to [3e-6, 3e-7]. With no qualifying child, RiskValuesInPoints keeps its
        /// previous value while PointsForEntity is reset to empty.
        /// </summary>
        protected void CalculateAfterChilds()
        {
            var childs = getChildsCast<CIncident>().Where(ch => ch.RiskValuesInPoints != null && ch.RiskValuesInPoints.Any());
            if (childs.Any())
            {
                RiskValuesInPoints = Enumerable.Range(0, childs.First().RiskValuesInPoints.Count)
                    .Select(i => childs.Sum(child => child.RiskValuesInPoints[i])).ToList();
            }
            PointsForEntity = new HashSet<int>();
            foreach (var child in childs)
                PointsForEntity.UnionWith(child.PointsForEntity);
        }

        /// <summary>
        /// Needs a CFactory in the model with a CalcMesh. Each index in PointsForEntity selects
        /// both the mesh point and its risk value. The legend plots log10 of the value, so 1e-6
        /// maps to -6 and is labelled as a power of ten; it starts hidden.
        /// </summary>
        protected void CreateFieldPoints()
        {
            var pts = _model.getFirstObject<CFactory>().CalcMesh.Points;
            foreach (var item in PointsForEntity)
            {
                System.Drawing.Point pt = pts[item];
                double value = RiskValuesInPoints[item];
                FieldPoints.Add(pt.X, pt.Y, value);
            }
            FieldPoints.Legend = new ZennoRenLegend()
            {
                Title = zennoren.Properties.Resources.PotentialRisk,
                Subtitle = telrara.Properties.Resources.muPerYear,
                ValueConverter = (double v) => Math.Log10(v),
                LegendRanges_key = "PotentialRiskLegendRanges",
                LevelToStringConverter = (level) => CCommonFunctions.ToPowerOfTenString((int)level),
                IsSmooth_key = "IsPotentialRiskLegendSmooth",
                Visible = false
            };

            FieldPoints.UpdateEntities();
        }

        public virtual void OnGeometryChange()
        {
            UpdateEntities();
        }

        /// <summary>
        /// Fields are nulled after disposal so AddToScene and later calls see no entity.
        /// </summary>
        public virtual void ClearEntity()
        {
            if (_entity != null)
                EyeShotEntityHelper.DisposeAndRemove(_entity);
            _entity = null;

            if (_block_3DModel != null)
                EyeShotEntityHelper.DisposeAndRemove(_block_3DModel);
            _block_3DModel = null;
        }

        protected Entity _entity;

        #region IGraphicObject
        protected devDept.Eyeshot.Block _block_3DModel;

        /// <summary>
        /// Создает необходимые графические примитивы (чаще всего меш).
        /// </summary>
        public abstract void UpdateEntities();

        protected abstract void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax);

        public abstract void GetRH(out double R, out double H);

        public virtual void SetSelectedEntity(bool selected)
        {
            // The risk field is shown only when the object is selected and IsRiskVisible (default
            // true) is set. It is built on first display, when it is still empty and result points
            // exist.
            bool b = selected && ConfigBus.getParameter<bool>("IsRiskVisible", true);
            if (b && FieldPoints.IsEmpty() && PointsForEntity.Any())
            {
                CreateFieldPoints();
            }
            FieldPoints.Visible = b;
            UpdateVisible();
        }

        protected void UpdateVisible()
        {
            var primitive = Get3DModelPrimitive();
            if (primitive != null)
            {
                // Reads the ShowHide3DModelPrimitive config value, defaulting to true; this
                // applies only when a support primitive was found.
                bool showHide = ConfigBus.getParameter<bool>("ShowHide3DModelPrimitive", true);
                primitive.Visible = showHide;
            }
        }

        public string ScreenshotCaption => getDefaultName();
        public Entity GetEntity() => _entity;
        #endregion

        /// <summary>
        /// Задание стандартного дерева событий
        /// </summary>
        public abstract void SetStandardEventsTree();

        #region ICalculatingObject
        public abstract bool IsIncidentsQrateModified { get; }

        #endregion
    }
}
