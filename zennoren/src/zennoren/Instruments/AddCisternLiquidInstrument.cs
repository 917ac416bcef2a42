/*
 * Creates a CCisternLiquid object through the loading flow of AddLoadingInstrument; its class name
 * contains "Liquid", so an empty liquid pipeline or liquid flexible connection that is current can
 * become its parent.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Zones;

namespace zennoren.Instruments
{
    public class AddCisternLiquidInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CCisternLiquid");
            addComponentName("btnAddCistern");
            addComponentName("mnuAddCistern");
            setToolTip("AddCistern");
        }
    }
}
