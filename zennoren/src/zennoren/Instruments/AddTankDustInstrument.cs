/*
 * Sets up a creation tool for CTankDust objects. It inherits the loading-tool behaviour and is
 * bound to one button and one menu item.
 */
using zennoren.BaseClasses;

namespace zennoren.Instruments
{
    public class AddTankDustInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CTankDust");
            addComponentName("btnAddTankDust");
            addComponentName("mnuAddTankDust");
            setToolTip("AddTankDust");
        }

    }
}
