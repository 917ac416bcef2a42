/*
 * Defines the shared behaviour of fuel-station objects placed in a scene: their editable
 * properties, their list of sections and their 3D representation. initialize registers the
 * properties. The change callbacks for colour, location, orientation and model choice all funnel
 * into UpdateEntities, which clears the old entity, builds a new one and adds it to the scene. The
 * entity is either a block reference to an external OBJ model or a mesh read from an embedded STL
 * resource. _entity and _block_3DModel are the shared graphic state; they are disposed together by
 * ClearEntity and by Destroy. The switch-off method decides the switch-off time and whether that
 * field can be edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telrara;
using telrara.Buses;
using telrara.Helpers;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Graphic;
using zennoren.Objects.Properties;
using zennoren.Properties;
using Resources = zennoren.Properties.Resources;

namespace zennoren.Objects
{
    /// <summary>
    /// Базовый класс для объектов типа Топливная заправка
    /// </summary>
    abstract class CFuelStation : CObject, IFuelStation, ISwitchable, IPointObject, IGraphicObject, ISelectedEntityObject, IImagedObject, IOrderedObject
    {
        /// <summary>
        /// Backing value of the SectionsList property, which exists in the "20_Sections" category
        /// to host the custom FuelStationSectionsList editor rather than to hold data used here.
        /// </summary>
        protected string _SectionsList = "AutoUpdatedSectionsList";
        /// <summary>
        /// Sections are renamed when the station's Name changes and are queued for removal together
        /// with the station in beforeRemove.
        /// </summary>
        public List<IFuelStationSection> Sections { get; private set; } = new List<IFuelStationSection>();
        protected string _Description = "";

        /// <summary>
        /// Точки сетки, занятые объектом
        /// </summary>
        public CFieldPoints FieldPoints { get; protected set; } = new CFieldPoints();

        /// <summary>
        /// Only X and Y are used when the entity is placed; CreateEntity translates with Z fixed at
        /// 0, so a Z value has no effect on the drawing.
        /// </summary>
        protected Point3D _Location = new Point3D();

        protected int _Color;
        /// <summary>
        /// Applied as a rotation about the Z axis before the entity is moved to Location.
        /// </summary>
        protected double _Orientation;
        protected double _HoursInYear_old;

        /// <summary>
        /// The single scene entity for this station, either a BlockReference to _block_3DModel or
        /// the built-in STL mesh; its EntityData points back to this object.
        /// </summary>
        private Entity _entity;
        protected bool _Override3DModelColor;
        /// <summary>
        /// Non-null only while an override OBJ model is loaded; the block's name is the object id,
        /// which is the name the BlockReference refers to.
        /// </summary>
        protected Block _block_3DModel = null;

        public abstract void AcceptPipeline(IPipeline pipeline);

        public override void initialize()
        {
            // Runs the base first so that the "Name" property already exists when
            // getProperty("Name") is called below.
            base.initialize();

            (getProperty("Name") as CStringProperty).setOnChange((x) =>
            {
                // Each section refreshes its own name from the station's new name.
                foreach (var s in Sections)
                    s.UpdateName();
            });

            // Description
            addProperty(new CStringProperty("Description", this, nameof(_Description))
            {
                DisplayName = Resources.Description,
                Category = "00_Identification",
                MinWidthEditField = 200,
                AcceptsReturn = true,
            });

            // Color
            CColorProperty property_Color = new CColorProperty("Color", this, nameof(_Color))
            {
                DisplayName = telrara.Properties.Resources.Color,
                Category = "01_3DModelAndColor",
                Order = 3,
                OnChange = (_) =>
                {
                    // A colour change rebuilds the whole entity because colour is applied only
                    // when entities are added to the model in AddToScene.
                    OnGeometryChange();
                }
            };
            addProperty(property_Color);
            // Written straight to the field, so no OnChange fires and no entity is built during
            // initialization.
            _Color = Utils.GetObjectColorARGB(this);

            // order
            addProperty(new CIntProperty("Order", this, nameof(_order))
            {
                Category = "Order",
                DisplayName = "Order",
                IsVisible = false,
            });

            // Location
            CPoint3DProperty property_Location = new CPoint3DProperty("Location", this, nameof(_Location))
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = (_) =>
                {
                    OnGeometryChange();
                }
            };
            addProperty(property_Location);

            // Orientation
            CDoubleProperty property_Orientation = new CDoubleProperty("Orientation", this, nameof(_Orientation))
            {
                IsVisible = false,
                OnChange = (_) =>
                {
                    OnGeometryChange();
                }
            };
            addProperty(property_Orientation);

            // Override3DModel
            CComboBoxFileListProperty property_Override3DModel = new CComboBoxFileListProperty("Override3DModel", this, nameof(_Override3DModel))
            {
                DisplayName = Resources.Model_3d,
                Category = "01_3DModelAndColor",
                Order = 1,
                WidthEditField = 150,
                Path = System.IO.Path.Combine(ConfigBus.getParameter<string>("Library3DModelsFolder", ParameterBus.getParameter<string>("Library3DModelsFolder")), "Other"),
                SearchPattern = "*.obj",
                StaticValues = new List<string>() { telrara.Properties.Resources.NoValue, telrara.Properties.Resources.Default },
                OnChangedByUser = (_) =>
                {
                    // Rebuilds the geometry for the newly chosen file, then notifies the scene,
                    // the object list and the model, in that order.
                    UpdateEntities();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene, null);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
                }
            };
            addProperty(property_Override3DModel);
            // The default entry contains no ".obj", so CreateOverride3DModel resolves it through
            // the "<TypeName>_3DModel" config parameter.
            _Override3DModel = telrara.Properties.Resources.Default;

            CBoolProperty property_Override3DModelColor = new CBoolProperty("Override3DModelColor", this, nameof(_Override3DModelColor))
            {
                DisplayName = Resources.Apply3DModelColor,
                Category = "01_3DModelAndColor",
                Order = 2,
                OnChangedByUser = (_) =>
                {
                    // Same rebuild as for the model choice, plus ObjectPropertyChanged so that
                    // property views refresh.
                    UpdateEntities();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.RedrawScene, null);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
                }
            };
            addProperty(property_Override3DModelColor);



            CDoubleProperty property_HoursInYear_old = new CDoubleProperty("HoursInYear", this, nameof(_HoursInYear_old))
            {
                IsVisible = false,
            };
            addProperty(property_HoursInYear_old);

            // ESwitchOffMethod
            CComboBoxProperty property_SwitchOffMethod = new CComboBoxProperty("SwitchOffMethod", this, nameof(_SwitchOffMethod))
            {
                DisplayName = Resources.SwitchOffMethod,
                Category = "10_Calc",
                isAffectsTheResult = true,
            };
            // Only these three methods are offered in the list; soNotDefined and soByExpense can
            // still arrive through the SwitchOffMethod setter and are handled below.
            property_SwitchOffMethod.Items.Add(ESwitchOffMethod.soManual.ToLocalizedString(), (int)ESwitchOffMethod.soManual);
            property_SwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomatic120.ToLocalizedString(), (int)ESwitchOffMethod.soAutomatic120);
            property_SwitchOffMethod.Items.Add(ESwitchOffMethod.soAutomaticX.ToLocalizedString(), (int)ESwitchOffMethod.soAutomaticX);
            property_SwitchOffMethod.OnChange = (obj) =>
            {
                ESwitchOffMethod method = (ESwitchOffMethod)(obj as CComboBoxProperty).getValue().Value;
                // Every method except soNotDefined and soByExpense overwrites the time with that
                // method's own SwitchOffTime() value; for those two the current time is kept.
                if (method != ESwitchOffMethod.soNotDefined && method != ESwitchOffMethod.soByExpense)
                    getProperty(nameof(SwitchOffTime)).setValue(method.SwitchOffTime());

                // Called after the time is set so that the read-only and visible flags match the
                // new method.
                UpdatePropertiesCondition();
            };
            addProperty(property_SwitchOffMethod);

            // SwitchOffTime
            CDoubleProperty property_SwitchOffTime = new CDoubleProperty("SwitchOffTime", this, nameof(_SwitchOffTime))
            {
                DisplayName = Resources.SwitchOffTime,
                IsReadOnly = true,
                Category = "10_Calc",
                Format = "0.###",
                MeasureUnit = telrara.Properties.Resources.muSeconds,
                MinValue = 0,
                MaxValue = 3600,
                isAffectsTheResult = true,
                isInReport = true,
            };
            // Read-only at creation; UpdatePropertiesCondition makes it editable only for
            // soAutomaticX, and values are limited to 0..3600 seconds.
            addProperty(property_SwitchOffTime);

            // Q
            CDoubleProperty property_Q = new CDoubleProperty("Q", this, nameof(_Q))
            {
                DisplayName = Resources.FlowRate,
                Category = "10_Calc",
                Format = "0",
                MeasureUnit = telrara.Properties.Resources.muLitrePerMin,
                MinValue = 1,
                MaxValue = 300,
                isAffectsTheResult = true,
                isInReport = true,
            };
            // Flow rate in litres per minute, limited to 1..300, with a default of 50.
            addProperty(property_Q);

            // SectionsList
            CStringProperty property_SectionsList = new CStringProperty("SectionsList", this, nameof(_SectionsList))
            {
                Category = "20_Sections",
                EditorType = "zennorenBaseClasses, zennoren.Controls.PropertyEditors.FuelSectionsList",
            };
            addProperty(property_SectionsList);
        }

        public override bool isCreatable()
        {
            return true;
        }

        public string Description
        {
            get { return _Description; }
            // The setter goes through the property system so that registered callbacks fire; the
            // getter reads the field directly.
            set { setPropertyValue(nameof(Description), value); }
        }

        /// <summary>
        /// цвет объекта
        /// </summary>
        public System.Drawing.Color Color
        {
            get
            {
                // _Color holds an ARGB integer; it is converted to a System.Drawing.Color on every
                // read.
                return ColorHelper.ToColorSDC(_Color);
            }
            // Stored as ARGB through the "Color" property, which triggers OnGeometryChange.
            set { setPropertyValue(nameof(Color), value.ToArgb()); }
        }

        public override void Destroy()
        {
            base.Destroy();
            // The entity, the block and the field points are released after the base teardown;
            // null checks cover objects whose geometry was never built.
            _entity?.DisposeAndRemove();
            _entity = null;

            _block_3DModel?.DisposeAndRemove();
            _block_3DModel = null;

            FieldPoints.Dispose();

        }

        public Point3D Location
        {
            get { return _Location; }
            set { setPropertyValue(nameof(Location), value); }
        }

        public double Orientation
        {
            get { return _Orientation; }
            set { setPropertyValue(nameof(Orientation), value); }
        }

        protected int _order = -1;
        public int Order
        {
            get => _order;
            // Bypasses the property system, so setting Order sends no change notification even
            // though an "Order" property is registered.
            set => _order = value;
        }

        public override void beforeRemove(List<IObject> removingObjects)
        {
            base.beforeRemove(removingObjects);
            // Sections are added to the caller's list so that they are removed in the same
            // operation as the station.
            removingObjects.AddRange(Sections);
        }

        // метод отключения 
        protected KeyValuePair<string, int> _SwitchOffMethod = new KeyValuePair<string, int>(ESwitchOffMethod.soManual.ToLocalizedString(), (int)ESwitchOffMethod.soManual);
        /// <summary>
        /// Stored as a label/value pair to match the combo box. The setter writes the field
        /// directly, so it neither recalculates SwitchOffTime nor updates property conditions.
        /// </summary>
        public ESwitchOffMethod SwitchOffMethod
        {
            get => (ESwitchOffMethod)_SwitchOffMethod.Value;
            set => _SwitchOffMethod = new KeyValuePair<string, int>(value.ToLocalizedString(), (int)value);
        }

        // время отключения
        protected double _SwitchOffTime = 300;
        /// <summary>
        /// There is no setter; the value changes only through the "SwitchOffTime" property, which
        /// the method's OnChange also drives.
        /// </summary>
        public double SwitchOffTime { get => _SwitchOffTime; }
        // расход
        protected double _Q = 50;
        public double Q
        {
            get => _Q;
            set => _Q = value;
        }

        #region IOperativeModel

        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            IProperty property;
            property = getProperty(nameof(SwitchOffTime));
            if (property != null)
            {
                // Example: with soAutomatic120 the time is visible but read-only, with
                // soAutomaticX it is editable, and with soByExpense it is hidden.
                property.IsReadOnly = !(SwitchOffMethod == ESwitchOffMethod.soAutomaticX);
                property.IsVisible = !(SwitchOffMethod == ESwitchOffMethod.soByExpense);
            }

            // The object list is notified only while change notification is enabled, so property
            // flags can be adjusted silently during batch updates.
            if (IsChangeNotificationEnabled)
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, this);
        }

        #endregion

        #region Graphic

        protected bool IsDrawOverride3DModel { get; set; } = true;
        /// <summary>
        /// Replaced by the Default entry in initialize; this initial value is not a file name.
        /// </summary>
        protected string _Override3DModel = "---";

        public void OnGeometryChange()
        {
            UpdateEntities();
        }

        void RecreateEntity()
        {
            // The old entity and block must be disposed before CreateEntity, because CreateEntity
            // assigns a fresh _block_3DModel and would otherwise leave the previous one in the
            // scene.
            ClearEntity();
            CreateEntity();
            AddToScene();
        }

        public void ClearEntity()
        {
            _entity?.DisposeAndRemove();
            _entity = null;
            // There may be no block yet, for example on the first build or with the built-in mesh.
            _block_3DModel?.DisposeAndRemove();
            _block_3DModel = null;
        }

        void CreateEntity()
        {
            // Short-circuits when override drawing is off: no model load is tried, and the
            // read-only flag of Override3DModelColor is left as it was.
            if (IsDrawOverride3DModel && CreateOverride3DModel())
            {
                // References by id the block that CreateOverride3DModel has just created.
                _entity = new BlockReference(getId());
            }
            else
            {
                // Fallback used when no override model is loaded. The first entity read from the
                // embedded STL is taken, marked lightweight, and given a NaN line weight.
                using (var ms = new System.IO.MemoryStream(Properties.Resources.LiquidStation))
                {
                    var meshReader = new ReadSTL(ms);
                    meshReader.DoWork();
                    _entity = meshReader.Entities[0];
                    (_entity as Mesh).LightWeight = true;
                    _entity.LineWeight = float.NaN;
                }
            }

            // Lets code holding the scene entity, for example during picking, find this station
            // again.
            _entity.EntityData = this;
            // Rotation happens before translation, so the model turns about its own origin; the
            // reverse order would swing it around the world origin.
            _entity.Rotate(_Orientation, Vector3D.AxisZ);
            _entity.Translate(_Location.X, _Location.Y, 0);
        }

        public void UpdateEntities()
        {
            RecreateEntity();
            UpdateVisible();
        }

        void AddToScene()
        {
            if (_entity == null)
                return;

            // The block definition is added before the entity that references it. With the colour
            // override on, the station colour is passed along with true.
            if (_block_3DModel != null)
            {
                if (_Override3DModelColor)
                {
                        _block_3DModel.AddToModel(Color, true);
                }
                else
                {
                    _block_3DModel.AddToModel();
                }
            }

            // The reference or mesh is always added with the station colour.
            _entity.AddToModel(Color);

        }

        /// <summary>
        /// Отображение выделения
        /// </summary>
        /// <param name="selected"></param>
        public void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;
            // Only the main entity's selection flag follows the argument.
            _entity.Selected = selected;

            // The visibility of the helper primitive does not depend on selection; it is reapplied
            // from the "ShowHide3DModelPrimitive" setting, as in UpdateVisible.
            Entity objectGeometry = Get3DModelPrimitive();
            if (objectGeometry != null)
            {
                bool showHide3DModelPrimitive = ConfigBus.getParameter<bool>("ShowHide3DModelPrimitive", true);
                objectGeometry.Visible = showHide3DModelPrimitive;
            }
        }

        protected void UpdateVisible()
        {
            // Returns null when no model block is loaded, so for the built-in mesh nothing is
            // changed.
            Entity objectGeometry = Get3DModelPrimitive();
            if (objectGeometry != null)
            {
                bool showHide3DModelPrimitive = ConfigBus.getParameter<bool>("ShowHide3DModelPrimitive", true);
                objectGeometry.Visible = showHide3DModelPrimitive;
            }
        }

        /// <summary>
        /// построить точки риска в секции
        /// </summary>
        public void AddSectionRiskField(CFuelStationSection stationSection)
        {
            var Points = _model.getFirstObject<CFactory>().CalcMesh.Points;
        }

        #endregion

        #region IImagedObject
        public string ScreenshotCaption
        {
            get
            {
                // The caption comes from the default name, not from the user-edited Name.
                return getDefaultName();
            }
        }

        public Entity GetEntity()
        {
            return _entity;
        }

        public abstract string ImageName
        {
            get;
        }

        protected Entity Get3DModelPrimitive()
        {
            Entity result = null;
            // Searches a copy of the block's entities for the helper geometry; an empty or missing
            // block gives null.
            if (_block_3DModel != null && _block_3DModel.Entities.Any())
            {
                EyeShotEntityHelper.FindSupportObjectGeometry(new List<Entity>(_block_3DModel.Entities), out Entity objectGeometry);
                result = objectGeometry;
            }
            return result;
        }

        protected bool CreateOverride3DModel()
        {
            bool result = false;

            if (getProperty("Override3DModel") is CComboBoxFileListProperty property_Override3DModel)
            {
                string path = property_Override3DModel.Path;
                string modelFileName = _Override3DModel;
                // An empty choice or the "no value" entry means no override model, and the method
                // returns false.
                if (!String.IsNullOrEmpty(modelFileName) && modelFileName != telrara.Properties.Resources.NoValue)
                {
                    // Any choice without ".obj", such as Default, is replaced by the config value
                    // for this concrete type. For example, a subclass named X looks up
                    // "X_3DModel"; an empty result makes the path the folder itself, so
                    // File.Exists fails and the built-in mesh is used.
                    if (!modelFileName.Contains(".obj"))
                        modelFileName = ConfigBus.getParameter<string>(this.GetType().Name + "_3DModel", "");

                    var fullPath = System.IO.Path.Combine(path, modelFileName);
                    if (System.IO.File.Exists(fullPath))
                    {
                        Entity[] models = null;
                        Material[] materials = null;
                        Model3D.C3DModelManager.LoadModel(fullPath, ref models, ref materials);

                        // The block is named by the object id so that the BlockReference created
                        // in CreateEntity resolves to it.
                        _block_3DModel = new Block(getId());

                        foreach (Entity entity in models)
                        {
                            _block_3DModel.Entities.Add(entity);
                            // Each loaded entity is tagged "3DMODEL", unlike the main entity,
                            // whose EntityData is the station.
                            entity.EntityData = "3DMODEL";
                        }
                        // Materials are registered with the model so that the loaded entities can
                        // use them.
                        foreach (Material material in materials)
                            EyeShotEntityHelper.AddToModel(material);
                        result = true;
                    }
                }
            }
            // The colour-override checkbox is editable only when a model file was actually loaded.
            getProperty("Override3DModelColor").IsReadOnly = !result;
            return result;
        }


        #endregion
    }
}
