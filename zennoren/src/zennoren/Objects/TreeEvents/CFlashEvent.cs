/*
 * An event-tree danger event for flash fire that creates a CFlashCalcTask child. It also provides
 * the initiation point and distance table used by that calculation. PrepareCalculationPoints first
 * runs ClarifyInitPoint, which takes the incident's InitPoint or, when a liquid fire event sits
 * under the CCloudBranching found by getObject, the flowing incident's risk polygon centre. The
 * private flag recorded there makes DistancesFromInitPoint return the matching table, so the
 * property is only consistent after that preparation step.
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
    public class CFlashEvent : CTreeEvent, IDangerEvent
    {
        /// <summary>
        /// Records whether InitPoint is the risk polygon centre. It is cleared on each
        /// ClarifyInitPoint call and read by DistancesFromInitPoint.
        /// </summary>
        private bool _isInitPointByRiskPolygon = false;

        public override string getDefaultName()
        {
            return Resources.FlashFire;
        }

        public override string ImageName
        {
            get
            {
                return "FlashEvent.png";
            }
        }

        public override async Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken)
        {
            ClarifyInitPoint();
            // The base preparation runs only after the initiation point has been settled.
            await base.PrepareCalculationPoints(calcMesh, cancellationToken);
        }

        public Point3D InitPoint { get; private set; }

        private void ClarifyInitPoint()
        {
            _isInitPointByRiskPolygon = false;


            // A linear flowing incident leaves InitPoint unchanged and the flag false, so the
            // incident's own distance table is used.
            if (getObjectCast<CFlowingIncident>() is ILinearIncident)
                return;

            InitPoint = getObjectCast<IIncident>()?.InitPoint;

            var objEvent = getObject<CCloudBranching>();               //для простых событий ищем разлив
            if (objEvent != null)
            {
                // Only a CLiquidFireEvent among the danger events moves the point to the risk
                // polygon centre.
                if (objEvent.GetAllChildsCast<IDangerEvent>().Any(x => x is CLiquidFireEvent))
                {
                    InitPoint = objEvent.getObjectCast<CFlowingIncident>().CenterOfRiskPolygon;
                    _isInitPointByRiskPolygon = true;
                }
            }
        }

        /// <summary>
        /// Selects between two precomputed tables on the flag, so it reflects the most recent
        /// ClarifyInitPoint run.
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
            // Change notifications are suspended during child deletion and task creation and
            // restored afterwards.
            IsChangeNotificationEnabled = false;
            if (getChildCount() > 0)
            {
                // The query deletes all current children with no dialog or cursor change and with
                // IsLockUndo set.
                CQuery q = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                q.setParameter("IsShowQueryDialog", false);
                q.setParameter("IsChangeCursorAfterDeleting", false);
                q.setParameter("Objects", getChildsCast<IObject>());
                q.setParameter("IsLockUndo", true);
                MessageBus.sendQuery(q);
            }
            // The new task is created with the OFPFlash resource string.
            Utils.CreateObject("CFlashCalcTask", this, Resources.OFPFlash);
            IsChangeNotificationEnabled = true;
        }
        public int NumberInReport { get; set; }
    }
}
