/*
 * Represents a dust-handling outdoor installation drawn as a vertical cylinder, defined by a
 * diameter D, a height H and a ground location. initialize registers the geometry properties and
 * builds the mesh at once. User edits to D or H, and any change to Location, rebuild the mesh
 * through OnGeometryChange or UpdateEntities, both of which end in RecreateEntity. Two paths share
 * the standard incident rates: SetStandardEventsTree creates child incidents that carry them, and
 * IsIncidentsQrateModified checks whether the existing children still match them.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using telrara.Objects;
using telrara.Common;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Results;
using zennoren.Properties;
using zennoren.Objects.Incidents;
using zennoren.Objects.Properties;
using zennoren.Objects.Results;
using telrara.Buses;
using zennoren.BaseClasses.Apparates;
using telrara.Executors;
using telrara.Helpers;

namespace zennoren.Objects
{
    class CTankDust : COutdoorInstallationDust, ITankDust
    {
        /// <summary>
        /// Угол поворота относительно первоначального положения в горизонтальной проекции
        /// </summary>
        protected double _Orientation = 0;

        public override void initialize()
        {
            base.initialize();

            #region Геометрия

            // The geometry properties get their own category, separate from anything the base
            // initialize registers.
            string sCategory_geometry = "20_Geom";

            // Общие
            CDoubleProperty aD = new CDoubleProperty("D", this, "_D")
            {
                DisplayName = zennoren.Properties.Resources.Diameter,
                Category = sCategory_geometry,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                MinValue = 1,
                MaxValue = 50,
                OnChangedByUser = _ =>
                {
                    OnGeometryChange();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                },
            };
            // The diameter is limited to 1..50 m. A user edit rebuilds the mesh first and then
            // announces ModelChanged.
            addProperty(aD);

            CDoubleProperty aH = new CDoubleProperty("H", this, "_H")
            {
                DisplayName = zennoren.Properties.Resources.Height,
                Category = sCategory_geometry,
                Format = "0.##",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                MinValue = 0.2,
                MaxValue = 30,
                OnChangedByUser = _ =>
                {
                    OnGeometryChange();
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
                }
            };
            // Height follows the same pattern, within 0.2..30 m.
            addProperty(aH);

            CPoint3DProperty aLocation = new CPoint3DProperty("Location", this, "_Location")
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = _ => UpdateEntities(),
            };
            // Location is hidden but affects the result. Any change to it, not only a user edit,
            // redraws the cylinder at the new point.
            addProperty(aLocation);

            // Builds the cylinder as soon as the properties exist, so a freshly initialised object
            // already has a mesh with the default 2 m diameter and 3 m height.
            OnGeometryChange();
            #endregion //Геометрия

        }

        /// <summary>
        /// The base teardown runs first and the meshes are released afterwards. Both the cylinder
        /// and _block_3DModel are disposed and set to null.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _entity?.DisposeAndRemove();
            _entity = null;

            _block_3DModel?.DisposeAndRemove();
            _block_3DModel = null;
        }

        #region Методы, реализующие accept(visitor)-паттерн

        /// <summary>
        /// Визитер: обновить свойства геометрии по габаритному прямоугольнику
        /// </summary>
        protected override void UpdateGeomertyPropertyByBox(Point3D boxMin, Point3D boxMax)
        {
        }

        #endregion //Методы, реализующие accept(visitor)-паттерн

        #region Методы, реализующие интерфейсы

        /// <summary>
        /// Геометрические размеры объекта
        /// </summary>
        /// <param name="R"> Радиус объекта, если он прямоугольный - вернуть 0</param>
        /// <param name="H"> Высота</param>
        public override void GetRH(out double R, out double H)
        {
            // Reports zero for both R and H, whatever _D and _H hold.
            R = 0;
            H = 0;
        }

        /// <summary>
        /// Обновление свойств соответствия требованиям промышленной безопасности
        /// </summary>
        public override void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            // The base checks run first. ObjectPropertyChanged is broadcast with this object only
            // while change notification is enabled.
            base.UpdatePropertiesCondition(bWithChilds);

            if (IsChangeNotificationEnabled)
                MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, this);
        }

        #endregion //Методы, реализующие интерфейсы

        /// <summary>
        /// Имя файла рисунка, который будет отображаться на панели групп объектов
        /// </summary>
        public string ImageName
        {
            get { return @"OutdoorInstallationDust.png"; }
        }

        /// <summary>
        /// Создание копии объекта
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            object newObject = base.Clone();

            _Location = this._Location.Clone() as Point3D;

            // If the copy implements IGraphicObject, it rebuilds its own graphical representation
            // straight after cloning.
            IGraphicObject graphNewObject = newObject as IGraphicObject;
            if (graphNewObject != null) graphNewObject.OnGeometryChange();

            return newObject;
        }

        /// <summary>
        /// Был ли хотя бы один из дочерних сценариев изменен
        /// </summary>
        public override bool IsIncidentsQrateModified
        {
            get
            {

                // A child depressurization incident counts as modified when its Qrate is not
                // approximately equal to the standard rate for its hole diameter. Diameters must
                // match exactly, only the first child per diameter is checked, and a diameter with
                // no child is not a change. Example: a child with d 25 and Qrate 6.2e-6 matches,
                // while a Qrate of 1e-5 makes the result true.
                List<CDepressurizationIncident> childsDI = getChildsCast<CDepressurizationIncident>();

                foreach ((double diameter, double qrate) in new[]{
                    (5, StandardQrateOfDepressurizationIncident_5),
                    (12.5, StandardQrateOfDepressurizationIncident_12_5),
                    (25, StandardQrateOfDepressurizationIncident_25),
                    (50, StandardQrateOfDepressurizationIncident_50),
                    (100, StandardQrateOfDepressurizationIncident_100) })
                {
                    CDepressurizationIncident depressuristion = childsDI.FirstOrDefault(i => i.d == diameter);
                    if (depressuristion != null
                        && !telrara.Common.CCommonFunctions.EqualsApproximately(depressuristion.Qrate, qrate))
                        return true;
                }

                // The destruction incident is looked up only among direct children and compared
                // with 3e-7. If there is no such child, it is not treated as modified.
                CDestructionIncident destruction = getDirectChildCast<CDestructionIncident>();
                if (destruction != null && !telrara.Common.CCommonFunctions.EqualsApproximately(destruction.Qrate, StandardQrateOfDestructionIncident))
                    return true;

                // Returns false when every child that is present still carries its standard rate,
                // including when there are no incident children at all.
                return false;
            }
        }

        #region Переменные и св-ва, необходимые для гос. промышленной безопасности
        /// <summary>
        /// Диаметр отверстия выброса, м
        /// </summary>
        public double D => _D;
        /// <summary>
        /// The default diameter is 2 m, inside the 1..50 range applied to user edits.
        /// </summary>
        protected double _D = 2.0;

        /// <summary>
        /// Высота отверстия выброса от поверхности земли, м
        /// </summary>
        public double H => _H;
        /// <summary>
        /// The default height is 3 m, and CreateEntity uses it as the cylinder height.
        /// </summary>
        protected double _H = 3.0;

        /// <summary>
        /// Координаты расположения аппарату с облаком
        /// </summary>
        public Point3D Location
        {
            get
            {
                return _Location;
            }
            set
            {
                // Setting the value through the property system fires the Location OnChange, which
                // redraws the cylinder.
                setPropertyValue("Location", value);
            }
        }
        /// <summary>
        /// Starts as a new point so that CreateEntity has a location to translate by before one is
        /// assigned.
        /// </summary>
        protected Point3D _Location = new Point3D();

        /// <summary>
        /// Угол поворота относительно первоначального положения в горизонтальной проекции
        /// </summary>
        public double Orientation
        {
            get
            {
                return _Orientation;
            }
            set
            {
                // The field is written directly, so changing the orientation runs no property
                // callbacks and triggers no redraw.
                _Orientation = value;
            }
        }

        #endregion    //Переменные и св-ва, необходимые для гос. промышленной безопасности

        #region Графическое представление объекта

        /// <summary>
        /// Обработать смену геометрии (вызывается в т.ч. после применения WitchedByBoxDown7 и EndOnBoxUp)
        /// </summary>
        public override void OnGeometryChange()
        {
            // Sends base-class geometry notifications into the same full rebuild.
            UpdateEntities();
        }

        /// <summary>
        /// Обработать смену геометрии (вызывается в т.ч. после применения WitchedByBoxDown7 и EndOnBoxUp)
        /// </summary>
        private void RecreateEntity()
        {
            // Selection is captured before the old mesh is cleared and reapplied to the new
            // cylinder before it enters the scene. This way a rebuild keeps a selected tank
            // selected.
            bool bSelected = _entity != null && _entity.Selected;

            ClearEntity();
            CreateEntity();

            if (bSelected)
                SetSelectedEntity(bSelected);

            AddToScene();
        }

        /// <summary>
        /// Создать графическое представление (стены)
        /// </summary>
        private void CreateEntity()
        {
            // Builds a 30-segment cylinder of radius D/2 and height H; with the defaults that is
            // radius 1 and height 3. It is moved only by the X and Y of Location, so the Z of
            // Location is ignored.
            Mesh mesh = Mesh.CreateCylinder(D / 2, H, 30);
            mesh.LightWeight = true;
            mesh.LineWeight = float.NaN;
            _entity = mesh;
            _entity.Translate(_Location.X, _Location.Y, 0);
            // EntityData ties the mesh back to this object, so a picked mesh can be traced to its
            // installation.
            _entity.EntityData = this;
        }

        /// <summary>
        /// Дать команду на обновление графического представления
        /// </summary>
        public override void UpdateEntities()
        {
            RecreateEntity();
        }

        /// <summary>
        /// Установка признака выбора объекта
        /// </summary>
        /// <param name="selected"></param>
        public override void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;
            _entity.Selected = selected;
            // A disabled installation is hidden unless it is selected: selecting it shows it, and
            // deselecting it hides it again.
            _entity.Visible = selected || IsEnabled;

            base.SetSelectedEntity(selected);
        }

        #endregion //Графическое представление объекта

        #region Готовые сценарии

        /// <summary>
        /// The standard rates are paired with the hole diameters 5, 12.5, 25, 50 and 100, plus one
        /// for full destruction. SetStandardEventsTree assigns them and IsIncidentsQrateModified
        /// compares against them, so changing a value here moves both the defaults and the point at
        /// which children count as modified.
        /// </summary>
        private double StandardQrateOfDepressurizationIncident_5 => 4e-5;
        private double StandardQrateOfDepressurizationIncident_12_5 => 1e-5; 
        private double StandardQrateOfDepressurizationIncident_25 => 6.2e-6; 
        private double StandardQrateOfDepressurizationIncident_50 => 3.8e-6; 
        private double StandardQrateOfDepressurizationIncident_100 => 1.7e-6;
        private double StandardQrateOfDestructionIncident => 3e-7;

        /// <summary>
        /// Создать готовый набор сценариев: утечек через отверстия диаметром 5, 12.5, 25, 50 и 100 мм и разрушения: т.е. нужно создать дочерние объекты
        /// </summary>
        public override void SetStandardEventsTree()
        {
            // Existing incidents are cleared first, so repeated calls replace the tree rather than
            // add to it. When the standard tree is turned off, the object is left with no
            // incidents.
            this.ClearEventsTree();

            if (!IsUsingStandardEventsTree)
                return;

            // Each block creates a child incident, sets its hole diameter, and calls
            // SetCorrespondingName once the diameter is set. It then assigns the matching standard
            // rate and sends an ADDINCIDENTEVENTSTREE query carrying the incident. If the created
            // object is not of the expected type, that incident is skipped.
            if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident incident5)
            {
                incident5.d = 5;
                incident5.SetCorrespondingName();
                incident5.Q = StandardQrateOfDepressurizationIncident_5;
                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", incident5);
                MessageBus.sendQuery(query);
            }

            if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident incident12_5)
            {
                incident12_5.d =12.5;
                incident12_5.SetCorrespondingName();
                incident12_5.Q = StandardQrateOfDepressurizationIncident_12_5;
                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", incident12_5);
                MessageBus.sendQuery(query);
            }
            if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident incident25)
            {
                incident25.d = 25;
                incident25.SetCorrespondingName();
                incident25.Q = StandardQrateOfDepressurizationIncident_25;
                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", incident25);
                MessageBus.sendQuery(query);
            }
            if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident incident50)
            {
                incident50.d = 50;
                incident50.SetCorrespondingName();
                incident50.Q = StandardQrateOfDepressurizationIncident_50;
                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", incident50);
                MessageBus.sendQuery(query);
            }
            if (Utils.CreateObject("CDepressurizationIncident", this) is CDepressurizationIncident incident100)
            {
                incident100.d = 100;
                incident100.SetCorrespondingName();
                incident100.Q = StandardQrateOfDepressurizationIncident_100;
                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", incident100);
                MessageBus.sendQuery(query);
            }

            // The destruction incident gets no hole diameter, only the rate 3e-7, and is sent
            // through the same query.
            if (Utils.CreateObject("CDestructionIncident", this) is CDestructionIncident destructionIncident)
            {
                destructionIncident.Q = StandardQrateOfDestructionIncident;
                var query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.ADDINCIDENTEVENTSTREE);
                query.setParameter("Incident", destructionIncident);
                MessageBus.sendQuery(query);
            }
        }

        #endregion //Готовые сценарии

    }
}
