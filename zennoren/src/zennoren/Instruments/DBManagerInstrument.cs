/*
 * Opens the database manager dialog for the substance of the current object, from a menu item or
 * button. Although it checks the cursor, setEnabled always passes true, so its controls stay
 * enabled; the dialog may receive null when no substance is found.
 */
using telrara.Objects;
using devDept.Eyeshot.Entities;
using zennoren.Objects;
using telrara.Buses;
using zennoren.Controls.Single.Dialogs;
using telrara.Data;

namespace zennoren.Instruments
{
    public class DBManagerInstrument : telrara.Instruments.CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuDBManager");
            addComponentName("btnDBManager");
            setToolTip("DB");
            setCheckCursor(true);
        }

        public override bool isCreatable() 
        {
            return true;
        }

        public override void setEnabled(bool isEnabled)
        {
            base.setEnabled(true);
        }
        
        public override void select() 
        { 
            base.select();

            var substance = getCurrentObject()?.getObjectCast<IObjectWithSubstance>()?.Substance;
            if(substance == null)
            {
                // Falls back to the object itself cast as a burnable substance.
                substance = getCurrentObject()?.getObjectCast<zennoren.Objects.IBurnableSubstance>();
            }

            DBManagerSingleWindow.Show_dialog(substance);
        }
    }
}
