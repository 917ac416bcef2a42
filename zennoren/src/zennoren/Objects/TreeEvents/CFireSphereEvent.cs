/*
 * A danger event whose only behaviour beyond its name and icon is GenerateCalcTasks. With change
 * notifications off, it deletes all current children through a DELETE_OBJECT query on the message
 * bus. It then creates a CFireSphereCalcTask child.
 */
using telrara.Executors;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Properties;
using telrara.Buses;
using telrara.Objects;

namespace zennoren.Objects.TreeEvents
{
    public class CFireSphereEvent : CTreeEvent, IDangerEvent
    {
        public override string getDefaultName()
        {
            return Resources.FireSphere;
        }

        public override string ImageName
        {
            get
            {
                return "FireSphere.png";
            }
        }

        protected override void GenerateCalcTasks()
        {
            IsChangeNotificationEnabled = false;
            if (getChildCount() > 0)
            {
                CQuery q = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                q.setParameter("IsShowQueryDialog", false);
                q.setParameter("IsChangeCursorAfterDeleting", false);
                q.setParameter("Objects", getChildsCast<IObject>());
                q.setParameter("IsLockUndo", true);
                MessageBus.sendQuery(q);
            }
            Utils.CreateObject("CFireSphereCalcTask", this, Resources.OFP);
            IsChangeNotificationEnabled = true;
        }

        /// <summary>
        /// Settable number that this class itself never reads.
        /// </summary>
        public int NumberInReport { get; set; }

    }
}
