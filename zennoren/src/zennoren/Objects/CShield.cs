/*
 * Models an unbounded barrier as a polyline of vertices, drawn as a thin vertical wall. initialize
 * registers the editable properties: description, the hidden vertex list, height, colour and the
 * hidden order. Changes to vertices, height or colour all go through OnGeometryChange to
 * RecreateEntity, which disposes the old mesh and builds a new one from _Vertices and _Height. The
 * mesh is held in _entity, which the selection, scene and disposal methods share. Separately,
 * PrepareCalculationPoints adds points along and around the polyline to a calculation mesh and
 * records their indices in PointsForEntity, which Clear empties.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using telrara.Buses;
using telrara.Common;
using telrara.Helpers;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.Objects.Properties;
using zennoren.Properties;

namespace zennoren.Objects
{
    /// <summary>
    /// Неограниченная преграда
    /// </summary>
    public class CShield : CObject, IShield, ICalculatingObject
    {
        /// <summary>
        /// Список вершин преграды
        /// </summary>
        protected List<Point3D> _Vertices;

        /// <summary>
        /// The answer is fixed, so every shield instance reports that it can be created.
        /// </summary>
        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// Имя объекта по умолчанию
        /// </summary>
        public override string getDefaultName()
        {
            return zennoren.Properties.Resources.Shield;
        }

        public string ImageName
        {
            get { return "Shield.png"; }
        }


        /// <summary>
        /// Инициализация базовыми свойствами
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            // Description and colour both go under the 00_Identification key, and height goes
            // under 10_Calc.
            string sCategory_defaults = "00_Identification";
            string sCategory_calc = "10_Calc";

            // Общие
            CStringProperty aDescription = new CStringProperty("Description", this, "_Description")
            {
                DisplayName = zennoren.Properties.Resources.Description,
                Category = sCategory_defaults,
                MinWidthEditField = 200,
                AcceptsReturn = true,
            };
            addProperty(aDescription);

            //Вершины
            CPoints3DProperty aVertices = new CPoints3DProperty("Vertices", this, "_Vertices")
            {
                IsVisible = false,
                isAffectsTheResult = true,
                OnChange = _ => OnGeometryChange()

            };
            // Vertices are hidden from the property grid but marked as affecting the result, and
            // any change to them rebuilds the wall mesh through OnGeometryChange.
            addProperty(aVertices);

            //Высота
            CDoubleProperty aHeight = new CDoubleProperty("Height", this, "_Height")
            {
                DisplayName = zennoren.Properties.Resources.Height ,
                Category = sCategory_calc,
                Format = "0.#",
                MeasureUnit = telrara.Properties.Resources.muMeter,
                isInReport = true,
                isAffectsTheResult = true,
                OnChange = _ => OnGeometryChange(),
                OnChangedByUser = _ => MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged) 
            };
            // Height rebuilds the mesh on any change, and also announces ModelChanged on the
            // message bus when the user edits it.
            addProperty(aHeight);

            //цвет
            string sCategory_block = "00_Identification";
            CColorProperty aColor = new CColorProperty("Color", this, "_Color")
            {
                DisplayName = telrara.Properties.Resources.Color,
                Category = sCategory_block,
                OnChange = _ => OnGeometryChange()
            };
            addProperty(aColor);
            // This runs after the colour property is registered and replaces the field's Coral
            // default with the colour Utils.GetObjectColorARGB gives for this object. The value is
            // stored as an ARGB integer.
            _Color = Utils.GetObjectColorARGB(this);

            //порядок
            CIntProperty aOrder = new CIntProperty("Order", this, "_order")
            {
                Category = "Order",
                DisplayName = "Order",
                IsVisible = false
            };
            // Order is bound to _order and hidden, and keeps its default of -1 until something
            // assigns it.
            addProperty(aOrder);
        }

        /// <summary>
        /// Takes the wall mesh out before the base teardown and leaves _entity null, so later
        /// selection or scene calls on this object do nothing.
        /// </summary>
        public override void Destroy()
        {
            ClearEntity();
            _entity?.DisposeAndRemove();
            _entity = null;
            base.Destroy();
        }

        #region Свойства типа/

        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { setPropertyValue("Description", value); }
        }

        /// <summary>
        /// Цвет
        /// </summary>
        public System.Drawing.Color Color
        {
            // The getter converts the stored ARGB int back to a Color. The setter goes through
            // setPropertyValue, so the Color property's OnChange rebuilds the mesh with the new
            // colour.
            get { return telrara.Helpers.ColorHelper.ToColorSDC(_Color); }
            set { setPropertyValue("Color", value.ToArgb()); }
        }
        /// <summary>
        /// Вершины преграды
        /// </summary>
        public List<Point3D> Vertices
        {
            get { return _Vertices; }
            // Only assigning a new list goes through the property system and triggers the rebuild.
            // Editing the returned list in place does not call setPropertyValue, so the mesh stays
            // as it was.
            set { setPropertyValue("Vertices", value); }
        }

        /// <summary>
        /// Нужно ли соединять последнюю точку с первой (нужно для замкнутой ломанной)
        /// </summary>
        public virtual bool IsVertexLoop => false;

        /// <summary>
        /// Создание копии объекта
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            object newObject = base.Clone();
            _Vertices = this._Vertices.CloneListContent();
            return newObject;
        }
        #endregion

        #region Переменные и св-ва, необходимые для гос. промышленной безопасности    

        /// <summary>
        /// Высота преграды
        /// </summary>
        public double Height
        {
            get
            {
                return _Height;
            }
            set
            {
                setPropertyValue("Height", value);
            }
        }
        /// <summary>
        /// The default wall height is 4 metres, and CreateEntity uses it as the extrusion height.
        /// </summary>
        protected double _Height = 4;

        #endregion    //    Переменные и св-ва, необходимые для гос. промышленной безопасности

        #region Вывод сумаризации оператору

        /// <summary>
        /// Заголовок страничек с графиками и диаграммами для оператора
        /// </summary>
        public string ScreenshotCaption => _name;

        #endregion //Вывод сумаризации оператору

        #region Графическое представление объекта

        protected string _Description = "";
        protected int _Color = Color.Coral.ToArgb();

        /// <summary>
        /// Every geometry-affecting property callback ends here. It rebuilds the mesh from scratch
        /// rather than adjusting the existing one.
        /// </summary>
        public void OnGeometryChange()
        {
            UpdateEntities();
        }

        /// <summary>
        /// Обработать смену геометрии (вызывается в т.ч. после применения WitchedByBoxDown7 и EndOnBoxUp)
        /// </summary>
        private void RecreateEntity()
        {

            // The selection state must be read before ClearEntity disposes the old mesh, and
            // reapplied to the new one afterwards. Without this, a rebuild while the wall is
            // selected would deselect it.
            bool bSelected = _entity != null && _entity.Selected;

            ClearEntity();
            CreateEntity();

            if (bSelected)
                SetSelectedEntity(bSelected);

            // The new mesh enters the scene last, after its selection flag is set. AddToScene does
            // nothing when CreateEntity produced no mesh.
            AddToScene();
        }

        private Entity _entity = null;

        /// <summary>
        /// Public, so callers can drop the mesh without rebuilding it. Setting the field to null
        /// keeps later calls from reaching a disposed entity.
        /// </summary>
        public void ClearEntity()
        {
            _entity?.DisposeAndRemove();
            _entity = null;
        }


        /// <summary>
        /// Создать графическое представление (стены)
        /// </summary>
        private void CreateEntity()
        {
            // With no vertex list, or fewer than two vertices, there is no wall to draw. _entity
            // stays null after ClearEntity, so GetEntity returns null and selection calls do nothing.
            if (_Vertices == null || _Vertices.Count < 2)
                return;
            
            // pr collects the union of every segment strip and joint disc, and end marks the last
            // vertex so that no disc is added there. Example with vertices (0,0), (10,0), (10,5):
            // the first pass only records (0,0). The second adds a 10 by 0.1 strip and a disc at
            // (10,0). The third adds a 5 by 0.1 strip and no disc, because (10,5) is end.
            PolyRegion2D pr = null;
            Point3D prevPoint = null;
            Point2D end = _Vertices.Last();

            foreach (Point3D p in _Vertices)
            {
                if (prevPoint == null)
                {
                    prevPoint = p;
                }
                else
                {
                    LinearPath path = new LinearPath(prevPoint, p);
                    // Offsetting the segment by -0.05 and +0.05 in the XY plane gives the two
                    // sides of a strip 0.1 wide centred on it. The code uses the first curve that
                    // each offset returns.
                    var c1 = path.QuickOffset(-0.05, Plane.XY).First();
                    var c2 = path.QuickOffset(0.05, Plane.XY).First();

                    // The four offset endpoints, closed back to the first, outline the strip. The
                    // first strip seeds pr, and each later one is unioned in, keeping element 0 of
                    // the result. This relies on consecutive strips sharing an endpoint so that
                    // they join into one region.
                    PolyRegion2D prLine = new PolyRegion2D(Plane.XY, new[] { new[] { c1.StartPoint, c2.StartPoint, c2.EndPoint,
                        c1.EndPoint, c1.StartPoint } });
                    pr = pr == null ? prLine : PolyRegion2D.Union(pr, prLine)[0];

                    if (p != end)
                    {
                        // A disc of radius 0.05 at each inner vertex fills the gap that two
                        // rectangular strips leave on the outside of a bend, so the wall corners
                        // stay solid.
                        pr = PolyRegion2D.Union(pr,
                            PolyRegion2D.FromRegion(devDept.Eyeshot.Entities.Region.CreateCircle(Plane.XY, p, 0.05), Plane.XY, 0.01))[0];
                    }

                    prevPoint = p;
                }
            }

            // The 2D footprint is extruded upward by _Height into a smooth mesh with tolerance
            // 0.01. With the defaults this gives a wall 0.1 wide and 4 tall.
            var res = (Mesh)pr.ToRegion(Plane.XY).ExtrudeAsMesh(_Height, 0.01, Mesh.natureType.Smooth);

            // The mesh takes its colour from the entity, so the wall shows the object colour.
            // EntityData points back to this shield so that a picked mesh can be traced to its
            // object.
            res.ColorMethod = colorMethodType.byEntity;
            res.Color = Color;
            res.EntityData = this;

            _entity = res;
        }

        public void UpdateEntities()
        {
            RecreateEntity();
        }

        /// <summary>
        /// Вернуть графическое представление объекта
        /// </summary>
        /// <returns></returns>
        public Entity GetEntity()
        {
            return _entity;
        }

        /// <summary>
        /// Добавить графическое представление объекта на мировую сцену в модели исследования
        /// </summary>
        private void AddToScene()
        {
            if (_entity == null)
                return;

            _entity.AddToModel();
        }

        /// <summary>
        /// Установка признака выбора объекта
        /// </summary>
        /// <param name="selected"></param>
        public void SetSelectedEntity(bool selected)
        {
            if (_entity == null)
                return;

            _entity.Selected = selected;

            // Only selecting touches the field points; deselecting leaves them as they are. On
            // selection, the first CFactory in the model gets its field points created if they are
            // empty, and then made visible.
            if (selected)
            {
                //компенсируем то, что при селекте объекта не создаются точки поля поисковики для необработанных элементов модели
                var factory = _model.getFirstObject<CFactory>();
                if (factory != null && factory.FieldPoints != null)
                {
                    if (factory.FieldPoints.IsEmpty())
                        factory.CreateFieldPoints();
                    factory.FieldPoints.Visible = true;
                }
            }
        }

        #endregion //Графическое представление объекта

        public void Clear()
        {
            // Only clears the recorded set of indices; nothing else is changed here.
            PointsForEntity?.Clear();
        }

        /// <summary>
        /// Holds the indices that CalculationMesh.AddPoint returned for this shield. Being a set,
        /// it keeps an index that is returned more than once only once.
        /// </summary>
        public HashSet<int> PointsForEntity { get; private set;} = new HashSet<int>();

        public async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken a)
        {
            // With CalculationFast on, no points are added for the shield. A missing parameter
            // counts as off, so the detailed points are built by default.
            if (!ParameterBus.getParameter("CalculationFast", false))
            {
                // The vertices are passed as Point2D, so their Z values play no part. The polyline
                // is sampled with argument 1, and the two offset polygons with arguments 1 and 2,
                // each with maxDist 2. The mesh index of every resulting point is kept.
                Utils.GetPolylinePoints(_Vertices.ToList<Point2D>(), 1, false).ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
                Utils.GetOffsetPolygonPoints(_Vertices.ToArray<Point2D>(), false, 1, maxDist: 2).ToList().ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
                Utils.GetOffsetPolygonPoints(_Vertices.ToArray<Point2D>(), false, 2, maxDist: 2).ToList().ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));
            }
        }

        #region методы, реализующие интерфейсы

        /// <summary>
        /// Провести расчеты вероятностей
        /// </summary>
        /// <returns></returns>
        public async Task Calculate(CancellationToken cancellationToken)
        {
        }

        #endregion методы, реализующие интерфейсы

        #region IOrderedObject Members

        /// <summary>
        /// Тип данных, которыми оперирует указатель Order
        /// </summary>
        protected int _order = -1;

        /// <summary>
        /// Порядок
        /// </summary>
        public int Order { 
            // This is plain field access: setting Order bypasses setPropertyValue, so no property
            // callbacks run.
            get => _order; 
            set => _order = value;
        }

        #endregion //IOrderedObject
    }
}
