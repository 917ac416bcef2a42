/*
 * Represents a liquid tank drawn as a circle of diameter D around Location. initialize registers
 * the diameter, position, orientation and operating-time properties; a user edit of D rebuilds the
 * geometry and asks the viewport to recreate all entities. Polygon and Vertices are built lazily
 * by CreatePolygon and dropped by ClearEntity, so the next read rebuilds them from the current
 * location and diameter. QLive, the share of the year in operation, drives derived hours per year,
 * hours per day and days per year. UpdateGeomertyPropertyByBox sets D and Hliquid from a bounding
 * box.
 */
namespace zennoren.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using telrara;
    using telrara.Buses;
    using telrara.Objects;
    using BaseClasses;
    using BaseClasses.Apparates;
    using BaseClasses.Calculation;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using Properties;
    using static devDept.Geometry.Utility;

    /// <summary>
    /// Емкость.
    /// </summary>
    internal abstract class CTankLiquid : COutdoorInstallationLiquid, ITank
            , zennoren.BaseClasses.IPointObject
            , zennoren.BaseClasses.IPolygonObject
            , zennoren.BaseClasses.IPolylineObject
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        protected CTankLiquid() { }

        /// <summary>
        /// Инициализировать объект.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // Diameter in metres is limited to 0.2–50 and marked as affecting the result.
            CDoubleProperty d_prop = new CDoubleProperty(nameof(D), this, nameof(_D))
            {
                DisplayName = zennoren.Properties.Resources.Diameter,
                Category = "10_Calc",
                isInReport = true,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                MinValue = 0.2,
                MaxValue = 50,
                isAffectsTheResult = true,
                OnChangedByUser = o =>
                {
                    // The polygon is rebuilt before the recreate message is sent, so the new
                    // circle already exists when the message goes out.
                    OnGeometryChange();
                    MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_RECREATE_ALL_ENTITIES);
                }
            };
            addProperty(d_prop);

            // Hidden; any change, not just a user edit, calls UpdateEntities.
            CPoint3DProperty location_prop = new CPoint3DProperty(nameof(Location), this, nameof(_Location))
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = o => UpdateEntities()
            };
            addProperty(location_prop);

            CDoubleProperty orientation_prop = new CDoubleProperty(nameof(Orientation), this, nameof(_Orientation))
            {
                IsVisible = false
            };
            addProperty(orientation_prop);

            // The 1e-07 minimum keeps QLive above zero; user edits go to OnQLiveChangeUser, which
            // writes the derived values back through the hidden properties.
            CDoubleProperty QLive_prop = new CDoubleProperty(nameof(QLive), this, nameof(_QLive))
            {
                DisplayName = zennoren.Properties.Resources.QLive,
                Category = "10_Calc",
                Order = 20,
                EditorType = "zennorenViews, zennoren.Controls.PropertyEditor.PIndustryValuePropertyEditor",
                isInReport = true,
                Format = "0.#####",
                MinValue = 1e-07,
                isAffectsTheResult = true,
                OnChangedByUser = o => OnQLiveChangeUser()
            };
            addProperty(QLive_prop);

            // OnQLiveChangeUser finds these three properties by the exact strings used here, so
            // renaming them breaks that lookup.
            CDoubleProperty hoursInDay_prop = new CDoubleProperty("HoursInDay", this, nameof(_hoursInDay)) { Format = "0.#####" };
            hoursInDay_prop.IsVisible = false;
            addProperty(hoursInDay_prop);

            CDoubleProperty daysInYear_prop = new CDoubleProperty("DaysInYear", this, nameof(_daysInYear));
            daysInYear_prop.IsVisible = false;
            addProperty(daysInYear_prop);

            CDoubleProperty hoursInYear_prop = new CDoubleProperty("HoursInYear", this, nameof(_hoursInYear));
            hoursInYear_prop.IsVisible = false;
            addProperty(hoursInYear_prop);

            CComboBoxFileListProperty fileprop = getProperty("Override3DModel") as CComboBoxFileListProperty;
            if (fileprop != null)
            {
                // Only files that Utils.GetCylinderType reports as type 1 appear in the override
                // model list; if the property is missing or has another type, no filter is set.
                fileprop.SpecificFilter =
                    file_name => Utils.GetCylinderType(file_name) == 1;
            }
        }

        #region Свойства

        protected double _D;
        /// <summary>
        /// Диаметр цилиндра или основания.
        /// </summary>
        public double D { get { return _D; } set { setPropertyValue(nameof(D), value); } }

        /// <summary>
        /// Координаты установки объекта.
        /// </summary>
        protected Point3D _Location = Utils.UndefinedLocation;
        /// <summary>
        /// Координаты установки объекта.
        /// </summary>
        public Point3D Location { set { setPropertyValue(nameof(Location), value); } get { return _Location; } }

        /// <summary>
        /// Hidden, and CreatePolygon does not read it.
        /// </summary>
        protected double _Orientation;
        /// <summary>
        /// Ориентация.
        /// </summary>
        public double Orientation { get { return _Orientation; } set { setPropertyValue(nameof(Orientation), value); } }

        private Polygon2D _polygon;
        /// <summary>
        /// Полигон.
        /// </summary>
        public Polygon2D Polygon
        {
            get
            {
                // A null cache means the geometry must be rebuilt; CreatePolygon also fills
                // _vertices and _Square.
                if (_polygon == null)
                    CreatePolygon();
                return _polygon;
            }
            protected set
            {
                _polygon = value;
            }
        }
        /// <summary>
        /// Площадь.
        /// </summary>
        protected double _Square;
        /// <summary>
        /// Площадь.
        /// </summary>
        public double Square { get { return _Square; } }
        /// <summary>
        /// Перечень вершин полигона.
        /// </summary>
        private List<Point3D> _vertices;
        /// <summary>
        /// Перечень вершин полигона.
        /// </summary>
        public List<Point3D> Vertices
        {
            get
            {
                // Reading Vertices first rebuilds Polygon and Square as well.
                if (_vertices == null)
                    CreatePolygon();
                return _vertices;
            }
            set
            {
                // Assigning here leaves Polygon and Square unchanged.
                _vertices = value;
            }
        }

        /// <summary>
        /// Удалить объекты из сцены.
        /// </summary>
        public override void ClearEntity()
        {
            // Clearing both caches makes the next Polygon or Vertices read rebuild them.
            _polygon = null;
            _vertices = null;
            base.ClearEntity();
        }

        /// <summary>
        /// Полигон является замкнутым.
        /// </summary>
        public virtual bool IsVertexLoop
        {
            get
            {
                return true;
            }
        }
        #endregion //Свойства

        #region Вычисляемые характеристики

        /// <summary>
        /// Доля времени эксплуатации в году.
        /// </summary>
        public double QLive { get { return _QLive; } set { setPropertyValue(nameof(QLive), value); OnQLiveChange(); } }

        /// <summary>
        /// Доля времени эксплуатации в году.
        /// </summary>
        protected double _QLive = 1;
        /// <summary>
        /// Часов работы в день.
        /// </summary>
        protected double _hoursInDay = 24;
        /// <summary>
        /// Дней работы в год.
        /// </summary>
        protected double _daysInYear = 365;
        /// <summary>
        /// Часов работы в год.
        /// </summary>
        protected double _hoursInYear = 8760;

        /// <summary>
        /// Вызывается при изменении доли времени эксплуатации.
        /// </summary>
        protected void OnQLiveChange()
        {
            // Example: QLive 0.5 gives 4380 hours a year, and with 365 days that is 12 hours a
            // day.
            _hoursInYear = _QLive * 8760.0;
            // When days per year is zero or less, hours per day stays 0 and no division happens.
            _hoursInDay = 0;
            if (_daysInYear > 0)
            {
                _hoursInDay = _hoursInYear / _daysInYear;
                if (_hoursInDay > 24)
                {
                    // Raises the day count so that no day exceeds 24 hours. Example: QLive 1 with
                    // 300 days gives 29.2 h/day, so days become ceil(8760/24)=365 and the result
                    // is 24 h/day.
                    _daysInYear = Math.Ceiling(_hoursInYear / 24.0);
                    _hoursInDay = _hoursInYear / _daysInYear;
                }
            }
        }

        /// <summary>
        /// Вызывается при изменении доли времени эксплуатации пользователем.
        /// </summary>
        protected void OnQLiveChangeUser()
        {
            // Same arithmetic as OnQLiveChange, but on local copies, so the fields change only
            // through the property writes below.
            double _hoursInDay_local, _hoursInYear_local;
            double _daysInYear_local = _daysInYear;
            _hoursInYear_local = _QLive * 8760.0;
            _hoursInDay_local = 0;
            if (_daysInYear_local > 0)
            {
                _hoursInDay_local = _hoursInYear_local / _daysInYear_local;
                if (_hoursInDay_local > 24)
                {
                    _daysInYear_local = Math.Ceiling(_hoursInYear_local / 24.0);
                    _hoursInDay_local = _hoursInYear_local / _daysInYear_local;
                }
            }
            // Values go back as strings through each property's parseWithCheckSetMemento instead
            // of being assigned to the fields.
            getProperty("DaysInYear").parseWithCheckSetMemento(_daysInYear_local.ToString());
            getProperty("HoursInYear").parseWithCheckSetMemento(_hoursInYear_local.ToString());
            getProperty("HoursInDay").parseWithCheckSetMemento(_hoursInDay_local.ToString());
        }

        #endregion //Вычисляемые характеристики

        /// <summary>
        /// Обновляет свойства, связанные с размерами по переданным границам.
        /// </summary>
        /// <param name="boxMin">Минимальная граница.</param>
        /// <param name="boxMax">Максимальная граница.</param>
        protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
        {
            // Nothing changes when boxMin is null.
            if (boxMin != null)
            {
                double Diameter = boxMax.X - boxMin.X;
                double HLiq = boxMax.Z - boxMin.Z;
                // D takes the smaller of the X and Y extents and Hliquid takes the Z extent;
                // example: a 10×12×8 box gives D=10 and Hliquid=8.
                D = Math.Min(Diameter, boxMax.Y - boxMin.Y);
                Hliquid = HLiq;
            }
        }

        /// <summary>
        /// Создать полигон по координатам и диаметру.
        /// </summary>
        protected virtual void CreatePolygon()
        {
            // The radius is half the diameter, so D=10 gives a circle of radius 5 around Location.
            Polygon = Utils.GetCirclePolygon(_Location, _D / 2.0);
            Polygon.UpdateBoundingRect();
            // Vertices copy the polygon points with Z set to 0.
            Vertices = new List<Point3D>(Polygon.Points.Select(p => new Point3D(p.X, p.Y, 0)));
            // Square is the area of the generated polygon points.
            _Square = Utility.PolygonArea(Polygon.Points);
        }

        /// <summary>
        /// Геометрия изменена.
        /// </summary>
        public override void OnGeometryChange()
        {
            // The polygon is rebuilt before the entities, so the entities use the new circle.
            CreatePolygon();
            UpdateEntities();
        }

        /// <summary>
        /// Получить радиус и высоту.
        /// </summary>
        public override void GetRH(out double R, out double H)
        {
            // Both outputs are always zero here.
            R = 0;
            H = 0;
        }

        /// <summary>
        /// Обновление видимости свойств.
        /// </summary>
        /// <param name="bWithChilds"> Режим обновление с потомками. </param>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            base.UpdatePropertiesCondition(bWithChilds);
            // The change message is sent only while change notification is enabled, after the base
            // update.
            if (IsChangeNotificationEnabled)
            {
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
            }
        }

        /// <summary>
        /// Создает новый объект, клон текущего экземпляра.
        /// </summary>
        public override object Clone()
        {
            // The clone's geometry is rebuilt through OnGeometryChange when it implements
            // IGraphicObject; otherwise nothing more is done to it.
            object clone = base.Clone();

            _Location = _Location.Clone() as Point3D;

            (clone as IGraphicObject)?.OnGeometryChange();

            return clone;
        }
    }
}
