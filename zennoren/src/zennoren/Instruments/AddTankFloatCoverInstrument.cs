/*
 * Creates a CTankFloatCoverLiquid tank through the loading flow; its class name contains "Liquid",
 * so an empty liquid pipeline or liquid flexible connection that is current can become its parent.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Zones;

namespace zennoren.Instruments
{
    public class AddTankFloatCoverInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CTankFloatCoverLiquid");
            addComponentName("mnuAddTankFloatCover");
            addComponentName("btnAddTankFloatCover");
            setToolTip("AddTankFloatCover");
        }
    }
}
