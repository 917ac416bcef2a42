/*
 * A CLiquidFireEvent variant for armature fire that overrides only the default name and icon file
 * and inherits everything else.
 */
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CArmatureFireEvent : CLiquidFireEvent
    {
        public override string getDefaultName()
        {
            return Resources.ArmatureFire;
        }

        public override string ImageName
        {
            get
            {
                return "ArmatureFireEvent.png";
            }
        }
    }
}
