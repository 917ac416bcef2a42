/*
 * A CLiquidFireEvent variant with its own name and icon that overrides AssociatedCalcTaskName to
 * return CSolidFireCalcTask. Everything else is inherited.
 */
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CSolidFireEvent : CLiquidFireEvent
    {
        public override string getDefaultName()
        {
            return Resources.SolidFire;
        }

        public override string ImageName
        {
            get
            {
                return "SolidFire.png";
            }
        }

        protected override string AssociatedCalcTaskName
        {
            get
            {
                return "CSolidFireCalcTask";
            }
        }
    }
}
