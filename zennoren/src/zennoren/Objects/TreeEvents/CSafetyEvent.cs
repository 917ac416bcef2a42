/*
 * Defines a tree event whose Calculate only runs CalculateThis on a thread-pool task, so, unlike
 * the base, it neither calculates children nor calls CalculateAfterChilds.
 */
using telrara.Objects;
using zennoren.BaseClasses;
using System.Threading;
using System.Threading.Tasks;
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CSafetyEvent : CTreeEvent
    {
        public override string ImageName => "SafetyEvent.png";

        public override string getDefaultName()
        {
            return Resources.SafetyEvent;
        }

        public override async Task Calculate(CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                CalculateThis();
            }, cancellationToken);
        }
    }
}
