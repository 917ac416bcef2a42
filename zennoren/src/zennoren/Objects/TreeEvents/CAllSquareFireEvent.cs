/*
 * A CLiquidFireEvent variant that supplies only its own default name and icon file; all other
 * behaviour is inherited unchanged.
 */
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CAllSquareFireEvent : CLiquidFireEvent
    {
        public override string getDefaultName()
        {
            return Resources.AllSquareFire;
        }

        public override string ImageName
        {
            get
            {
                return "AllSquareFireEvent.png";
            }
        }
    }
}
