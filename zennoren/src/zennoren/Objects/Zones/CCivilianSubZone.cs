/*
 * Models a civilian sub-zone polygon. It registers its points in a shared calculation mesh,
 * records which mesh indices belong to it, and draws itself in the scene. PrepareCalculationPoints
 * fills CalcPoints and PointsForEntity, and in non-fast mode it also adds inner and outer offset
 * contours. Calculate later adds every mesh index that the zones manager assigns to this object,
 * then runs the base calculation. For drawing, each vertex gets a vertical post and a closed
 * outline is raised to the posts' top; all of them go into a block that a block reference places.
 * Geometry changes rebuild both the polygon and these entities.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Properties;
using static zennoren.Utils;
using devDept.Eyeshot;

namespace zennoren.Objects.Zones
{
    /// <summary> Поверхность любой формы, занимающая ограниченную площадь поверхности земли  </summary>
    public class CCivilianSubZone : CCivilianPolygonZone, ICivilianSubZone
    {
        #region methods

        public override string getDefaultName()
        {
            return Resources.CivilianSubZone;
        }

        #endregion

        #region image

        public override string ImageName => "CivilianSubZone.png";

        #endregion

        #region calculation methods
        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // Each sampled polygon point is added to the mesh and its returned index is kept. The
            // HashSet collapses any repeated index.
            CalcPoints = new System.Collections.Generic.HashSet<int>(new PointsEnumerable(Polygon).Select(p => calcMesh.AddPoint(p)));
            PointsForEntity.UnionWith(CalcPoints);

            // The flag defaults to false when it is absent. The offset contours are therefore
            // added unless fast calculation is explicitly switched on.
            if (!ParameterBus.getParameter("CalculationFast", false))
            {
                // массив точек контура отступающего внутрь застройки
                var OInners = Utils.GetOffsetPolygonPoints(Polygon, -1.0, 2.0).ToList();
                OInners.ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));

                // This is the outward counterpart of the inner contour (offset 1.0 instead of
                // -1.0). Its indices are kept apart in OuterLoop as well as merged into
                // PointsForEntity.
                var OOuters = Utils.GetOffsetPolygonPoints(Polygon, 1.0, 3.0);
                OuterLoop = new System.Collections.Generic.HashSet<int>(OOuters.Select(p => calcMesh.AddPoint(p)));
                PointsForEntity.UnionWith(OuterLoop);
            }

        }
        #endregion

        #region calculation methods

        public override async Task Calculate(CancellationToken cancellationToken)
        {
            // ZonesByPoints is indexed by mesh point index and matched by reference. If entries 4
            // and 7 hold this object, indices 4 and 7 join PointsForEntity.
            var pointsByObjects = _model.getFirstObject<BaseClasses.IFactory>().getDirectChildCast<CZonesManager>().ZonesByPoints;
            for (var i = 0; i < pointsByObjects.Count; i++)
            {
                if (pointsByObjects[i] == this)
                    PointsForEntity.Add(i);
            }
            // The base calculation runs only after PointsForEntity is complete.
            await base.Calculate(cancellationToken);
        }
        #endregion



        public override void OnGeometryChange()
        {
            CreatePolygon();
            UpdateEntities();
        }

        private void RecreateEntity()
        {
            // Selection has to be read before ClearEntity nulls _entity, so it can be restored on
            // the new reference.
            bool bSelected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if (bSelected) SetSelectedEntity(bSelected);
            AddToScene();
        }

        public override void ClearEntity()
        {
            // Sub-entities, the reference and the block are disposed, then all three fields are
            // nulled. CreateEntity then starts from nothing, and AddToScene skips if nothing gets
            // built.
            _subEntities?.ForEach(e => e.DisposeAndRemove());

            Entity e = _entity;
            e?.DisposeAndRemove();

            Block b = _block;
            b?.DisposeAndRemove();

            _subEntities = null;
            _entity = null;
            _block = null;
        }
        private void CreateEntity()
        {
            // Without vertices nothing is created, and AddToScene then returns early.
            if (_Vertices == null) return;

            _subEntities = new System.Collections.Generic.List<Entity>();

            foreach (var p in _Vertices)
            {
                // This sets Z on the stored vertex itself, so later uses of _Vertices see it
                // flattened.
                p.Z = 0;
                // Each post is a vertical segment from Z 0 to Z 1 at the vertex.
                _subEntities.Add(new LinearPath(new Point3D(p.X, p.Y, 0),new Point3D(p.X, p.Y, 1))
                {
                    LineWeight = 3,
                    LineWeightMethod = colorMethodType.byEntity,
                    EntityData = this
                });
            }

            // The outline is closed by repeating the first vertex at the end. For example, 4
            // vertices give 5 points.
            var points = new Point3D[_Vertices.Count + 1];
            _Vertices.CopyTo(points);
            points[points.Length - 1] = new Point3D(_Vertices[0].X, _Vertices[0].Y, 0);

            var entity = new LinearPath(points)
            {
                LineWeight = 3,
                LineWeightMethod = colorMethodType.byEntity,
                ColorMethod = colorMethodType.byEntity,
                Color = Color,
                EntityData = this
            };
            // Lifts the outline to Z 1 so it joins the tops of the posts.
            entity.Translate(0, 0, 1);
            entity.EntityData = this;
            _subEntities.Add(entity);

            // The block and the reference share getId(), which is how the reference names the
            // block holding all sub-entities.
            _block = new Block(getId());
            foreach (var subEntity in _subEntities)
            {
                _block.Entities.Add(subEntity);
            }

            _entity = new BlockReference(getId())
            {
                EntityData = this
            };
        }

        public override void UpdateEntities()
        {
            // Graphics are rebuilt first and the polygon after.
            RecreateEntity();
            CreatePolygon();
        }


        private void AddToScene()
        {
            if (_entity == null) return;

            // The block is put in the model before the reference that names it.
            _block.AddToModel();
            _entity.AddToModel(Color);
        }
    }
}
