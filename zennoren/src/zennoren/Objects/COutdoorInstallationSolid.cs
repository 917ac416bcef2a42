/*
 * Models an outdoor installation that covers a footprint polygon up to a storage height, and draws
 * it as a 3D wireframe block. initialize registers properties bound to backing fields. Changes to
 * vertices, location or orientation route into OnGeometryChange, which recomputes the area and
 * Polygon from the vertices and then rebuilds the scene entities. When the user edits the area,
 * the vertices are rescaled to match; editing the storage height only redraws. Editing QLive
 * recomputes the hidden hours-per-day, days-per-year and hours-per-year values.
 * SetStandardEventsTree attaches a solid-fire incident and event whose rate depends on Square and
 * QLive.
 */
using telrara.Common;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.Objects.Incidents;
using zennoren.Objects.Substance;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using System.ComponentModel;
using zennoren.Objects.Properties;
using telrara.Executors;
using telrara.Buses;
using Eyeshot = devDept.Eyeshot;
using zennoren.Objects.TreeEvents;
namespace zennoren.Objects
{
    /// <summary>
    /// Наружная установка, занимающая объём
    /// </summary>
    internal class COutdoorInstallationSolid : COutdoorInstallation, IOutdoorInstallationSolid
    {
        /// <summary>
        /// Высота хранения, м
        /// </summary>
        protected double _StorageHeight = 2;

        /// <summary>
        /// Фактическая поступающая mass flow rate, кг/с
        /// </summary>
        protected double _QLive = 1;

        //сколько часов в сутки работает установка
        protected double _hoursInDay = 24;
        //сколько дней в году работает установка
        protected double _daysInYear = 365;
        //сколько часов в год работает установка
        protected double _hoursInYear = 8760;

        protected List<Point3D> _Vertices;
        protected double _Square;//площадь + свойство в GUI
        /// <summary>
        /// Holds the vertical edges and the top outline drawn by CreateEntity; this object owns it
        /// and disposes it in ClearEntity and Destroy.
        /// </summary>
        private Eyeshot.Block _block;

        /// <summary>
        /// Трёхмерное положение объекта, м
        /// </summary>
        protected Point3D _Location3DModel = new Point3D();

        /// <summary>
        /// Ориентация объекта, град
        /// </summary>
        protected double _Orientation3DModel;

        /// <summary>
        /// Загрузка стандартных свойств
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            var vertices = new CPoints3DProperty(nameof(Vertices), this, nameof(_Vertices)) { IsVisible = false, isAffectsTheResult = true, OnChange = OnVerticesChange };
            addProperty(vertices);

            var square = new CDoubleProperty(nameof(Square), this, nameof(_Square)) { DisplayName = zennoren.Properties.Resources.Square, Category = "10_Calc", Format = "0.#", MeasureUnit = telrara.Properties.Resources.muM2, isInReport = true, MinValue = 0.1, OnChangedByUser = OnChangeSquareByUser };
            addProperty(square);
            var storageHeight = new CDoubleProperty(nameof(StorageHeight), this, nameof(_StorageHeight)) { DisplayName = zennoren.Properties.Resources.StorageHeight, Category = "10_Calc", Format = "0.#", MeasureUnit = telrara.Properties.Resources.muMeter, isInReport = true, MinValue = 0.1, MaxValue = 20, OnChangedByUser = OnStorageHeightChangedByUser };
            addProperty(storageHeight);

            // Registered under the literal name "QLive" with a custom editor; MinValue keeps it
            // strictly positive.
            var QLive = new CDoubleProperty("QLive", this, nameof(_QLive)) { DisplayName = zennoren.Properties.Resources.QLive, Category = "10_Calc", EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PIndustryValuePropertyEditor", isInReport = true, Format = "0.#####", MinValue = 0.0000001, isAffectsTheResult = true, OnChangedByUser = OnQLiveChangedByUser };
            addProperty(QLive);

            // These three hidden properties persist the values derived in OnQLiveChange.
            var hoursInDay = new CDoubleProperty("HoursInDay", this, nameof(_hoursInDay)) { Format = "0.#####", IsVisible = false};
            addProperty(hoursInDay);

            var daysInYear = new CDoubleProperty("DaysInYear", this, nameof(_daysInYear)) { IsVisible = false };
            addProperty(daysInYear);
            var hoursInYear = new CDoubleProperty("HoursInYear", this, nameof(_hoursInYear)) { IsVisible = false };
            addProperty(hoursInYear);

            var location3DModel = new CPoint3DProperty(nameof(Location3DModel), this, nameof(_Location3DModel))
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = OnLocation3DModelChange
            };
            addProperty(location3DModel);

            var orientation3DModel = new CDoubleProperty(nameof(Orientation3DModel), this, nameof(_Orientation3DModel))
            {
                IsVisible = false,
                OnChange = OnOrientation3DModelChange
            };
            addProperty(orientation3DModel);

            // The 3D model list folder is the configured Library3DModelsFolder, falling back to
            // the ParameterBus value, plus the "Other" subfolder; this assumes the base class
            // registered a CComboBoxFileListProperty.
            getProperty<CComboBoxFileListProperty>().Path = System.IO.Path.Combine(ConfigBus.getParameter<string>("Library3DModelsFolder", ParameterBus.getParameter<string>("Library3DModelsFolder")), "Other");

            // Run last so that Polygon, _Square and the scene entities match the vertices loaded
            // into the fields.
            OnGeometryChange();
        }

        void OnVerticesChange(object a) { OnGeometryChange(); }
        /// <summary>
        /// Storage height changes only the drawing, not the footprint, so the entities are rebuilt
        /// without recomputing the polygon, and then ModelChanged is broadcast.
        /// </summary>
        void OnStorageHeightChangedByUser(object a) { UpdateEntities(); MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null); }
        void OnQLiveChangedByUser(object a) { OnQLiveChange(); }
        void OnLocation3DModelChange(object a) { OnGeometryChange(); }
        /// <summary>
        /// Unlike the square and storage-height handlers, the ModelChanged broadcast here is sent
        /// only while IsChangeNotificationEnabled is set.
        /// </summary>
        void OnOrientation3DModelChange(object a) { OnGeometryChange(); if (IsChangeNotificationEnabled) MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null); }

        public override void Destroy()
        {
            base.Destroy();
            // The block is released after base teardown and the reference is cleared, so a second
            // call does nothing.
            _block?.DisposeAndRemove();
            _block = null;
        }

        /// <summary>
        /// Имя изображения класса
        /// </summary>
        public string ImageName { get { return "OutdoorInstallationSolid.png"; } }

        /// <summary>
        /// Left empty, so bounding-box updates never change this object's geometry; the footprint
        /// comes only from Vertices.
        /// </summary>
        protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
        {
        }

        /// <summary>
        /// Определить эквивалентный радиус и высоту аппарата    
        /// </summary>
        /// <param name="R">Эквивалентный радиус аппарата, м</param>
        /// <param name="H">Высота аппарата, м</param>
        public override void GetRH(out double R, out double H)
        {
            // Both outputs are always 0 for this installation.
            R = 0;
            H = 0;
        }

        public override void CreateDefaultSubstance()
        {
            var manager = _model.getFirstObject<IFactory>().getDirectChildCast<CSubstanceManager>();
            var substance = manager.getChildsCast<CSolid>().OrderBy(x => x.SubstanceName).FirstOrDefault();
            if (substance == null)
            {
                var query = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CSolid");
                MessageBus.sendQuery(query);
                substance = query.getParameter<IObject>("Object") as CSolid;
                substance.SetDefaultSubstanceProperties();
                substance.setParent(manager);
            }
            Substance = substance;
        }

        private void OnChangeSquareByUser(object obj)
        {
            // Assigns through the Vertices setter, which goes through setPropertyValue rather than
            // writing the field directly.
            Vertices = Utils.ScalePointsToSquare(Vertices, Square);
            MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged, null);
        }

        public override string getDefaultName()
        {
            return zennoren.Properties.Resources.OutdoorInstallationSolid;
        }

        #region IOutdoorInstallationSolid

        /// <summary>
        /// Контур установки, м
        /// </summary>
        public List<Point3D> Vertices
        {
            get { return _Vertices; }
            set { setPropertyValue("Vertices", value); }
        }

        /// <summary>
        /// Признак того, что контур контур замкнут
        /// </summary>
        public bool IsVertexLoop { get { return true; } }//вершины хранятся без последней, но последняя неявно есть - первая

        /// <summary>
        /// Площадь застройки, м2
        /// </summary>
        public double Square { get { return _Square; } }

        /// <summary>
        /// Высота хранения, м
        /// </summary>
        public double StorageHeight { get { return _StorageHeight; } }

        /// <summary>
        /// Фактическая задаваемая для расчетов скорость выхода продукта, кг/с
        /// </summary>
        public double QLive { get { return _QLive; } }

        protected void OnQLiveChange()
        {
            // Example: QLive 0.5 with 365 days gives 4380 hours per year and 12 hours per day.
            // QLive 2 gives 17520 hours and 48 per day, which is over 24, so days become
            // ceil(17520/24) = 730 and hours per day become 24.
            _hoursInYear = _QLive * 8760;
            _hoursInDay = 0;
            // With a days value of 0 or below, hours per day stays 0 and no division by zero
            // occurs.
            if (_daysInYear > 0)
            {
                _hoursInDay = _hoursInYear / _daysInYear;
                if (_hoursInDay > 24)
                {
                    _daysInYear = Math.Ceiling(_hoursInYear / 24);
                    _hoursInDay = _hoursInYear / _daysInYear;
                }
            }
        }
        #endregion

        /// <summary>
        /// Null until CreatePolygon has run with non-null vertices.
        /// </summary>
        public Polygon2D Polygon { get; private set; }

        private void CreatePolygon()
        {
            if (_Vertices == null)
                return;
            // The area is written to the field directly, not through setPropertyValue, so this
            // recomputation does not go through the property's set path.
            _Square = Utility.PolygonArea(_Vertices);
            Polygon = new Polygon2D(_Vertices.ToArray());
            Polygon.UpdateBoundingRect();
        }

        public override void OnGeometryChange()
        {
            CreatePolygon();
            UpdateEntities();
        }

        private void RecreateEntity()
        {
            // The selection state is captured before the entity is cleared and restored on the new
            // one; an unselected entity skips SetSelectedEntity.
            bool selected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (selected)
                SetSelectedEntity(selected);
            AddToScene();
        }

        public override void ClearEntity()
        {
            // Child entities are disposed before the block that contains them.
            _block?.Entities.ForEach(e => e.DisposeAndRemove());
            _block?.DisposeAndRemove();
            _block = null;

            base.ClearEntity();
        }

        private void CreateEntity()
        {
            if (_Vertices == null)
                return;

            // When an override 3D model is drawn, only a BlockReference is created and _block
            // stays null, so AddToScene has no block to add.
            if (IsDrawOverride3DModel && CreateOverride3DModel())
            {
                _entity = new Eyeshot.Entities.BlockReference(getId()) { EntityData = this };
                return;
            }

            // The block is named by getId(), and the BlockReference created at the end refers to
            // it by that same id.
            _block = new Eyeshot.Block(getId());     
            foreach (var pt in _Vertices)
            {
                // One vertical edge per footprint vertex, from z = 0 up to the storage height; a
                // four-vertex footprint gives four edges.
                var lp = new Eyeshot.Entities.LinearPath(new Point3D(pt.X, pt.Y, 0), new Point3D(pt.X, pt.Y, _StorageHeight));
                lp.LineWeight = 3;
                lp.LineWeightMethod = Eyeshot.Entities.colorMethodType.byEntity;
                lp.EntityData = this;
                _block.Entities.Add(lp);
            }

            // The top outline is closed by appending the first vertex again, so four vertices give
            // a five-point path at the storage height. Of the paths in the block, only this one
            // takes the object's Color.
            var lp1 = new Eyeshot.Entities.LinearPath(_Vertices.Concat(new Point3D[] { _Vertices[0] }).Select(v => new Point3D(v.X, v.Y, _StorageHeight)).ToList());
            lp1.LineWeight = 3;
            lp1.LineWeightMethod = Eyeshot.Entities.colorMethodType.byEntity;
            lp1.ColorMethod = Eyeshot.Entities.colorMethodType.byEntity;
            lp1.Color = Color;
            lp1.EntityData = this;
            _block.Entities.Add(lp1);
            
            _entity = new Eyeshot.Entities.BlockReference(getId()) { EntityData = this };
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
        }

        /// <summary>
        /// Добавить объекты на сцену модели
        /// </summary>
        protected override void AddToScene()
        {
            // The block is added to the model before the base class adds the reference that points
            // to it.
            _block?.AddToModel();

            base.AddToScene();
        }

        public override void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;
            _entity.Selected = selected;
            // A disabled object stays visible only while it is selected.
            _entity.Visible = selected || IsEnabled;
            base.SetSelectedEntity(selected);
        }

        public override void SetStandardEventsTree()
        {
            //Создать объект и событие
            //Удалить старые объекты, если есть
            this.ClearEventsTree();
            // The old tree is cleared even when the standard tree is not in use, leaving no
            // incidents in that case.
            if (!IsUsingStandardEventsTree)
                return;

            // The result of the as cast is checked for null, so if creation fails no incident or
            // event is attached.
            var incident = Utils.CreateObject(nameof(CSolidFireIncident), this) as CSolidFireIncident;
            if (incident != null)
            {
                incident.Qrate = CSolidFireIncident.StandardQrate;//Qrate Mass loss rate of the fireball, kg/s
                // UpdateQ is called only after both dependency properties, Square and QLive, have
                // been set.
                incident.PropertyOnWhichDepends = getProperty(nameof(Square)) as CDoubleProperty;
                incident.PropertyOnWhichDependsEx = getProperty(nameof(QLive)) as CDoubleProperty;
                incident.UpdateQ();

                // The fire event is created as a child of the incident.
                Utils.CreateObject(nameof(CSolidFireEvent), incident);
            }
        }

        /// <summary>
        /// Признак модификации величины Qrate у объекта или его дочерних объектов
        /// </summary>
        public override bool IsIncidentsQrateModified
        {
            get
            {
                // Looks only at the first direct-child fire incident; with no incident the result
                // is false, otherwise it is true when Qrate differs from the standard value beyond
                // an approximate comparison.
                var incident = getDirectChildCast<CSolidFireIncident>();
                return
                    incident != null &&
                    !telrara.Common.CCommonFunctions.EqualsApproximately(incident.Qrate, CSolidFireIncident.StandardQrate);
            }
        }

        /// <summary>
        /// Позиция в 3D-модели, м
        /// </summary>
        public Point3D Location3DModel { 
            get => _Location3DModel;
            set
            { 
                // Before initialize has registered the property, assignments are silently ignored.
                if (getProperty(nameof(Location3DModel)) != null)
                    setPropertyValue(nameof(Location3DModel), value); 
            } 
        }

        /// <summary>
        /// Ориентация в 3D-модели, град
        /// </summary>
        public double Orientation3DModel { 
            get => _Orientation3DModel;
            set
            { 
                // Same guard as Location3DModel: nothing is set until the property exists.
                if (getProperty(nameof(Orientation3DModel)) != null)
                    setPropertyValue(nameof(Orientation3DModel), value); 
            } 
        }
    }
}
