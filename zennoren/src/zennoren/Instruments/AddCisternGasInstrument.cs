/*
 * Sets up a creation tool for CCisternGas objects. It keeps the behaviour inherited from
 * AddLoadingInstrument and binds the tool to one button and one menu item.
 */
using zennoren.BaseClasses;

namespace zennoren.Instruments
{
    public class AddCisternGasInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CCisternGas");
            addComponentName("btnAddCisternGas");
            addComponentName("mnuAddCisternGas");
            setToolTip("AddCistern");
        }
        
    }
}
