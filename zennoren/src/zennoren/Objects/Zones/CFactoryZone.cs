/*
 * Models a factory territory polygon whose name is hidden and not auto-indexed. Its own
 * calculation points are only the polygon samples that lie outside every child industrial polygon
 * zone, so they cover the open ground between buildings. In non-fast mode it also adds inner and
 * outer offset contours, then lets the children register their own points. Calculate collects the
 * mesh indices the zones manager maps to this object before running the base calculation.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using telrara.Buses;
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Zones;
using static zennoren.Utils;

namespace zennoren.Objects.Zones
{
    public class CFactoryZone : CIndustrialPolygonZone, IFactoryZone
    {
        #region constructors

        public CFactoryZone()
        {
            // Default names for this zone get no numeric index.
            IsNameIndexEnabled = false;
        }

        #endregion

        #region methods

        public override void initialize()
        {
            base.initialize();
            // The name property is hidden from the property view for this zone.
            getProperty("Name").IsVisible = false;
        }

        public override string getDefaultName()
        {
            return Properties.Resources.FactoryTerritory;
        }

        #endregion



        #region polygon object
        #region image

        public override string ImageName => "FactoryZone.png";

        #endregion

        #region calculation methods

        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            // The children are materialized once because the filter below is lazy and checks every
            // child for every sample point.
            var buildings = getChildsCast<IIndustrialPolygonZone>().ToList();

            // массив не вошедших в застройку точек
            var calcPoints = new PointsEnumerable(Polygon).Where(p => !buildings.Any(b => b.IsPointInside(p)));

            // A sample point inside any child building is dropped. A point covered by no child
            // becomes a mesh index here.
            CalcPoints = new System.Collections.Generic.HashSet<int>(calcPoints.Select(p => calcMesh.AddPoint(p)));
            PointsForEntity.UnionWith(CalcPoints);

            // Fast mode skips both offset contours, exactly as in the civilian sub-zone.
            if (!ParameterBus.getParameter("CalculationFast", false))
            {
                // массив точек контура отступающего внутрь застройки
                var OInners = Utils.GetOffsetPolygonPoints(Polygon, -1.0, 2.0).ToList();
                OInners.ForEach(p => PointsForEntity.Add(calcMesh.AddPoint(p)));

                var OOuters = Utils.GetOffsetPolygonPoints(Polygon, 1.0, 3.0);
                OuterLoop = new System.Collections.Generic.HashSet<int>(OOuters.Select(p => calcMesh.AddPoint(p)));
                PointsForEntity.UnionWith(OuterLoop);
            }


            // Children register their points after this zone's own points are already in the mesh.
            await ((ICalculatingObject)this).PrepareCalculationPointsOfChilds(this, calcMesh, cancellationToken);
        }
        #endregion


        public override async Task Calculate(CancellationToken cancellationToken)
        {

            // The list is indexed by mesh point. Every index holding this object is added to
            // PointsForEntity.
            var pointsByObjects = getObjectCast<CZonesManager>().ZonesByPoints;
            for (var i = 0; i < pointsByObjects.Count; i++)
            {
                if (pointsByObjects[i] == this)
                    PointsForEntity.Add(i);
            }
            await base.Calculate(cancellationToken);
        }
        #endregion
    }
}
