/*
 * Sets up a creation tool for CTankSphericalGas objects. It keeps the behaviour of
 * AddLoadingInstrument and binds the tool to one button and one menu entry.
 */
using zennoren.BaseClasses;

namespace zennoren.Instruments
{
    public class AddTankSphericalGasInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CTankSphericalGas");
            addComponentName("btnAddTankSphericalGas");
            addComponentName("mnuAddTankSphericalGas");
            setToolTip("AddTankSpherical");
        }

    }
}
