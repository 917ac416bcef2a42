/*
 * Creates a CTankFixedCoverGas tank through the loading flow; its class name contains "Gas", so an
 * empty gas pipeline or gas flexible connection that is current can become its parent.
 */
namespace zennoren.Instruments
{
    public class AddTankFixedCoverGasInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CTankFixedCoverGas");
            addComponentName("btnAddTankFixedCoverGas");
            addComponentName("mnuAddTankFixedCoverGas");
            setToolTip("AddTankFixedCoverGas");
        }
    }
}
