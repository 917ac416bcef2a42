/*
 * Models a fence of height H along the zone's vertices and builds both its 3D picture and its
 * calculation points. CreateEntity draws the vertices as a closed line, a wall mesh and the extra
 * meshes from GetFakeObjects, then packs them into a block shown through a BlockReference.
 * RecreateEntity, which UpdateEntities calls, clears these entities, rebuilds them, restores the
 * selection and adds them to the scene. PrepareCalculationPoints adds the polygon points to the
 * calculation mesh, plus two offset rings unless fast calculation is on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using zennoren.Properties;
using Telrara_properties = telrara.Properties.Resources;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;

namespace zennoren.Objects.Zones
{
    public class CBoundary : CIndustrialPolygonZone, IBoundary
    {
        /// <summary>
        /// Высота границы.
        /// </summary>
        protected double _H = 0.8;

        protected bool _IsOverflowExcluded;
        private List<Entity> _fake_entities = new List<Entity>();

        public override void initialize()
        {
            base.initialize();

            // H is limited to 0.1–10 m. Each change rebuilds the geometry through
            // OnGeometryChange, and a change made by the user also sends ModelChanged.
            CDoubleProperty H = new CDoubleProperty("H", this, "_H");
            H.DisplayName = Resources.HeightOfBoundary;
            H.Category = "10_Calc";
            H.isInReport = true;
            H.Format = "0.##";
            H.MeasureUnit = Telrara_properties.muMeter;
            H.MinValue = 0.1;
            H.MaxValue = 10;
            H.isAffectsTheResult = true;
            H.OnChange = (_ => OnGeometryChange());
            H.OnChangedByUser = (_) => telrara.Buses.MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ModelChanged);
            addProperty(H);

            // This flag is marked as affecting results but stays out of reports, and unlike H it
            // starts no geometry rebuild.
            CBoolProperty IsOverflowExcluded = new CBoolProperty("IsOverflowExcluded", this, "_IsOverflowExcluded");
            IsOverflowExcluded.DisplayName = Resources.IsOverflowExcluded;
            IsOverflowExcluded.Category = "10_Calc";
            IsOverflowExcluded.isInReport = false;
            IsOverflowExcluded.isAffectsTheResult = true;
            addProperty(IsOverflowExcluded);

            _order = 2;
        }

        public override void Destroy()
        {
            base.Destroy();

            _entity?.DisposeAndRemove();
            _linearPath?.DisposeAndRemove();
            _linearPath = null;
        }

        public override String getDefaultName()
        {
            return Resources.Boundary;
        }

        public override string ImageName => "Boundary.png";

        public double H
        {
            get => _H;
            set => setPropertyValue(nameof(H), value);
        }

        public bool IsOverflowExcluded
        {
            get => _IsOverflowExcluded;
            set => setPropertyValue(nameof(IsOverflowExcluded), value);
        }

        /// <summary>
        /// Raises a cloned copy of the vertices by _H and stitches it to the base ring. With a base
        /// point at Z 0 and H 0.8, the top point lands at Z 0.8.
        /// </summary>
        private void MakeWall(List<Point3D> vertices, out List<Point3D> pts, out List<IndexTriangle> triangles)
        {
            List<Point3D> vertices2 = new List<Point3D>(vertices.CloneListContent());
            vertices2.ForEach(p => p.Z += _H);
            MakeFlat(vertices, vertices2, out pts, out triangles);
        }

        /// <summary>
        /// The first ring fills indices 0..cnt-1 and the second fills cnt..2cnt-1, so both lists
        /// need the same count. Each edge becomes a quad of two triangles, and the last edge wraps
        /// to index 0. With cnt 4 and i 3, i2 is 0 and the triangles are (0,3,7) and (7,4,0).
        /// </summary>
        private void MakeFlat(List<Point3D> vertices1, List<Point3D> vertices2, out List<Point3D> pts, out List<IndexTriangle> triangles)
        {
            pts = new List<Point3D>();
            triangles = new List<IndexTriangle>();
            
            int cnt = vertices1.Count;
            pts.AddRange(vertices1.CloneListContent());
            pts.AddRange(vertices2.CloneListContent());
            
            for (int i = 0; i < cnt; i++)
            {
                int i2 = i == cnt - 1 ? 0 : i + 1;
                triangles.Add(new IndexTriangle(i2, i, cnt + i));
                triangles.Add(new IndexTriangle(cnt + i, cnt + i2, i2));
            }
        }

        private List<Entity> GetFakeObjects()
        {
            List<Entity> ret = new List<Entity>();
            //Прячем границу.
            List<Point3D> newPts = null;
            var cnt = _Vertices.Count;
            // zz reads the wall mesh, so this must run while _entity still holds that mesh, before
            // CreateEntity replaces it with the block reference.
            double zz = _entity.Vertices.Max(p => p.Z);

            //Двигаем линию вверх до "головы забора"
            List<Point3D> LL = _Vertices.CloneListContent();
            LL.ForEach((p) => p.Z = zz);
            if (IsVertexLoop)
                LL.Add(LL[0]);

            LinearPath ll = new LinearPath(LL);
            //Расширяем наружу по горизонтали
            double dd = Math.Max(_H / 3, 0.2);
            ICurve ll2 = ll.Offset(-dd, Vector3D.AxisZ, 0.01, true);
            ll.Dispose();
            // If Offset returns something other than a LinearPath, newPts stays null and no extra
            // meshes are built.
            ll = ll2 as LinearPath;
            if (ll != null)
            {
                // Dropping the closing duplicate leaves cnt top points, and dropping the offset
                // path's last point leaves newPts as the top ring followed by the offset ring.
                if (IsVertexLoop)
                    LL.RemoveAt(LL.Count - 1);
                newPts = LL; 
                newPts.AddRange(ll.Vertices);
                newPts.RemoveAt(newPts.Count - 1);
                ll.Dispose();
            }
        
            if (newPts != null && newPts.Count >= 2 * cnt)
            {
                // The offset ring is copied down to Z 0 and walled up by _H, which gives a second
                // wall beside the first.
                var list = newPts.GetRange(cnt, cnt).CloneListContent();
                list.ForEach(p => p.Z = 0);
                MakeWall(list, out var lpts, out var ltriangles);

                var mesh = new Mesh(lpts, ltriangles) {EntityData = this, LightWeight = true, LineWeight = Single.NaN };
                ret.Add(mesh);

                // Both rings sit at height zz, so this strip is flat and closes the gap between
                // the tops of the two walls.
                MakeFlat(
                         newPts.GetRange(0, cnt), 
                         newPts.GetRange(cnt, cnt),
                         out lpts, 
                         out ltriangles
                         );

                mesh = new Mesh(lpts, ltriangles) {EntityData = this, LightWeight = true, LineWeight = Single.NaN };
                ret.Add(mesh);
                
            }

            return ret;
        }

        private void RecreateEntity()
        {
            // The selection is read before ClearEntity sets _entity to null, so it can be applied
            // again to the new reference.
            var selected = _entity != null && _entity.Selected;
            ClearEntity();
            CreateEntity();
            if(selected)
            {
                SetSelectedEntity(selected);
            }
            AddToScene();
        }

        public override void ClearEntity()
        {
            _linearPath?.DisposeAndRemove();
            _entity?.DisposeAndRemove();
            _fake_entities.ForEach(o => o.DisposeAndRemove());
            _block?.DisposeAndRemove();
            _linearPath = null;
            _entity = null;
            _block = null;
            _fake_entities.Clear();
        }

        private LinearPath _linearPath;
        protected double _linearPathWidth = 2;

        private void CreateEntity()
        {
            if (_Vertices == null)
                return;

            // The first vertex is appended whatever IsVertexLoop says, so the outline is always
            // drawn closed.
            var linearPathPoints = new List<Point3D>(_Vertices) {_Vertices[0]};
            _linearPath = new LinearPath(linearPathPoints) {LineWeight = (float) _linearPathWidth, LineWeightMethod = colorMethodType.byEntity, EntityData = this};
            MakeWall(_Vertices, out var pts, out var triangles);
            // The mesh sits in _entity only long enough for GetFakeObjects to read its height;
            // after that it lives in the block, and _entity becomes the reference.
            _entity = new Mesh(pts, triangles) {EntityData = this, LightWeight = true, LineWeight = Single.NaN, Color = Color, ColorMethod = colorMethodType.byEntity};
            _fake_entities = GetFakeObjects();
            _fake_entities.ForEach(e =>
                {
                    e.Color = Color;
                    e.ColorMethod = colorMethodType.byEntity;
                }
            );
            // The block and its reference share getId() as their name, which is what ties the
            // reference to this content.
            _block = new devDept.Eyeshot.Block(getId());
            _linearPath.Color = Color;
            _block.Entities.Add(_linearPath);
            _block.Entities.Add(_entity);
            _block.Entities.AddRange(_fake_entities);
            _entity = new BlockReference(getId()) {EntityData = this, Color = Color};
            CreatePolygon();
        }

        public override void UpdateEntities()
        {
            RecreateEntity();
        }

        private void AddToScene()
        {
            if (_entity == null)
                return;
            _block.AddToModel();
            _entity.AddToModel();
        }

        public override async System.Threading.Tasks.Task PrepareCalculationPoints(
            CalculationMesh calcMesh, System.Threading.CancellationToken cancellationToken)
        {
            // Each polygon point is added to the mesh and its returned index is kept; the HashSet
            // drops repeated indices.
            CalcPoints =
                new HashSet<int>(new Utils.PointsEnumerable(Polygon).Select(p =>
                    calcMesh.AddPoint(p)));
            PointsForEntity.UnionWith(CalcPoints);

            // Fast mode skips both offset rings. Points offset by -1.0 feed only PointsForEntity,
            // while the ring offset by 1.0 is also kept as OuterLoop.
            if (!telrara.Buses.ParameterBus.getParameter("CalculationFast", false))
            {
                Utils.GetOffsetPolygonPoints(Polygon, -1.0d).ToList().ForEach(
                    p => PointsForEntity.Add(calcMesh.AddPoint(p)));


                OuterLoop = new HashSet<int>(Utils.GetOffsetPolygonPoints(Polygon, 1.0d).Select(p =>
                    calcMesh.AddPoint(p)));
                PointsForEntity.UnionWith(OuterLoop);
            }
        }
    }
}
