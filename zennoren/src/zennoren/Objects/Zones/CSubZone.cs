/*
 * A sub-zone polygon that registers its outline points in the calculation mesh. Unless fast
 * calculation is on, it also registers offset points and an outer loop. During calculation it adds
 * every mesh point that the zones manager assigned to it.
 */
using telrara.Common;
using telrara.Helpers;
using telrara.Objects;
using devDept.Eyeshot;
using zennoren.BaseClasses.Graphic;
using zennoren.BaseClasses.Zones;
using zennoren.BaseClasses;
using zennoren.Properties;
using System.Collections.Generic;
using telrara.Buses;
using System;
using zennoren.BaseClasses.Calculation;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using static zennoren.Utils;

namespace zennoren.Objects.Zones
{
	public class CSubZone : CIndustrialPolygonZone, ISubZone
	{
		public override string getDefaultName() => Resources.SubZone;
		public override string ImageName => "SubZone.png";


		public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
		{
			CalcPoints = new HashSet<int>(from p in new PointsEnumerable(Polygon) select calcMesh.AddPoint(p));

			PointsForEntity.UnionWith(CalcPoints);

			// With CalculationFast true, only the polygon's own points are registered, and
			// OuterLoop is not filled.
			if (!ParameterBus.getParameter<bool>("CalculationFast", false))
			{

				GetOffsetPolygonPoints(Polygon, -1, 2).ToList().ForEach(p => {
					PointsForEntity.Add(calcMesh.AddPoint(p));
				});

				OuterLoop = new HashSet<int>(from p in GetOffsetPolygonPoints(Polygon, 1, 3) select calcMesh.AddPoint(p));

				PointsForEntity.UnionWith(OuterLoop);
			}

		}

		public override async Task Calculate(CancellationToken cancellationToken)
		{
			var zonesByPoints = _model.getFirstObject<IFactory>().getDirectChildCast<CZonesManager>().ZonesByPoints;
			// ZonesByPoints has one entry per mesh point and is filled by the zones manager before
			// its children calculate, so i is used as a mesh point index.
			for (int i = 0; i < zonesByPoints.Count; i++)
			{
				if (zonesByPoints[i] == this)
				{
					PointsForEntity.Add(i);
				}
			}
			await base.Calculate(cancellationToken);
		}
	}
}
