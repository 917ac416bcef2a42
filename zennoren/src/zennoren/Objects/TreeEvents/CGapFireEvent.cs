/*
 * A CLiquidFireEvent variant for gap fire that replaces only the default name and icon file.
 */
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CGapFireEvent : CLiquidFireEvent
    {
        public override string getDefaultName()
        {
            return Resources.GapFire;
        }

        public override string ImageName
        {
            get
            {
                return "GapFireEvent.png";
            }
        }
    }
}
