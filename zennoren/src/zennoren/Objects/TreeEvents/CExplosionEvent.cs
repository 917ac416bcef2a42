/*
 * An event-tree danger event that creates a CExplosionCalcTask child and supplies the initiation
 * point and the per-point distances that the calculation works from. Before calculation points are
 * prepared, ClarifyInitPoint chooses the point. It uses the incident's own InitPoint, or the
 * centre of the flowing incident's risk polygon when the CCloudBranching found by getObject has a
 * CLiquidFireEvent among its danger events. The flag set there selects which distance table
 * DistancesFromInitPoint returns, so ClarifyInitPoint must run before that property is read.
 * GenerateCalcTasks deletes existing children and then creates the task.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;
using devDept.Geometry;
using zennoren.BaseClasses.Incidents;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Objects.Incidents;
using zennoren.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zennoren.BaseClasses.Calculation;
using System.Threading;
using zennoren.BaseClasses;

namespace zennoren.Objects.TreeEvents
{
    public class CExplosionEvent : CTreeEvent, IDangerEvent
    {
        /// <summary>
        /// True only when InitPoint came from the risk polygon centre. It is reset at the start of
        /// every ClarifyInitPoint call.
        /// </summary>
        private bool _isInitPointByRiskPolygon = false;

        public override string getDefaultName()
        {
            return Resources.ExplosionEvent;
        }

        public override string ImageName
        {
            get
            {
                return "ExplosionEvent.png";
            }
        }

        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            ClarifyInitPoint();
            // The point is settled before the base preparation runs, so anything the base reads
            // through InitPoint or the distances sees the updated choice.
            await base.PrepareCalculationPoints(calcMesh, cancellationToken);
        }

        public Point3D InitPoint { get; private set; }

        private void ClarifyInitPoint()
        {
            _isInitPointByRiskPolygon = false;

            // For a linear flowing incident the method returns with the flag false and InitPoint
            // left as it was.
            if (getObjectCast<CFlowingIncident>() is ILinearIncident)
                return;
            InitPoint = getObjectCast<IIncident>()?.InitPoint;

            var objEvent = getObject<CCloudBranching>();     //для простых событий ищем разлив
            if (objEvent != null)
            {
                // The switch to the polygon centre happens only if some danger event under the
                // cloud branching is a liquid fire; otherwise the incident's InitPoint stays.
                if (objEvent.GetAllChildsCast<IDangerEvent>().Any(x => x is CLiquidFireEvent))      //если есть разлив, то задаём точку иниц.п разлива
                {
                    InitPoint = objEvent.getObjectCast<CFlowingIncident>().CenterOfRiskPolygon;
                    _isInitPointByRiskPolygon = true;
                }
            }


        }

        /// <summary>
        /// Returns the incident's distances from its InitPoint, or the distances from the risk
        /// polygon centre when the flag is set, matching whichever point ClarifyInitPoint chose.
        /// </summary>
        public Dictionary<Point2D, List<double>> DistancesFromInitPoint           //расстояния до потока в точках
        {
            get
            {
                if (!_isInitPointByRiskPolygon)
                    return getObjectCast<CIncident>().DistancesFromInitPoint;
                else
                    return getObjectCast<CFlowingIncident>().DistancesFromCenterOfRiskPolygon;
            }
        }

        protected override void GenerateCalcTasks()
        {
            // Notifications stay off while children are deleted and the task is created, and are
            // turned back on at the end.
            IsChangeNotificationEnabled = false;
            if (getChildCount() > 0)
            {
                // Existing children are removed through a DELETE_OBJECT query with no dialog, no
                // cursor change and IsLockUndo set.
                CQuery q = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                q.setParameter("IsShowQueryDialog", false);
                q.setParameter("IsChangeCursorAfterDeleting", false);
                q.setParameter("Objects", getChildsCast<IObject>());
                q.setParameter("IsLockUndo", true);
                MessageBus.sendQuery(q);
            }
            Utils.CreateObject("CExplosionCalcTask", this, Resources.OFPExplosion);
            IsChangeNotificationEnabled = true;
        }
        public int NumberInReport { get; set; }

    }
}
