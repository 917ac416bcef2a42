/*
 * A danger event for a horizontal burner whose calculation set-up lives in GenerateCalcTasks. With
 * change notifications switched off, it sends a DELETE_OBJECT query for all current children, then
 * creates a CHorizontalBurnerCalcTask child with the OFP resource string.
 */
using telrara.Executors;
using zennoren.BaseClasses.TreeEvents;
using zennoren.Properties;
using telrara.Buses;
using telrara.Objects;

namespace zennoren.Objects.TreeEvents
{
    public class CHorizontalBurnerEvent : CTreeEvent, IDangerEvent
    {
        public override string getDefaultName()
        {
            return Resources.HorizontalBurnerEvent;
        }

        public override string ImageName
        {
            get
            {
                return "HorizontalBurnerEvent.png";
            }
        }

        protected override void GenerateCalcTasks()
        {
            IsChangeNotificationEnabled = false;
            // The delete query is sent only when children exist. It runs without a dialog or
            // cursor change and with IsLockUndo set.
            if (getChildCount() > 0)
            {
                CQuery q = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                q.setParameter("IsShowQueryDialog", false);
                q.setParameter("IsChangeCursorAfterDeleting", false);
                q.setParameter("Objects", getChildsCast<IObject>());
                q.setParameter("IsLockUndo", true);
                MessageBus.sendQuery(q);
            }
            Utils.CreateObject("CHorizontalBurnerCalcTask", this, Resources.OFP);
            IsChangeNotificationEnabled = true;
        }

        /// <summary>
        /// Settable number that nothing in this class reads.
        /// </summary>
        public int NumberInReport { get; set; }
    }
}
