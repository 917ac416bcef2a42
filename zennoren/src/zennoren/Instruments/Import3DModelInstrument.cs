/*
 * Opens the 3D model import window as a modal dialog from its menu item. The enabled state is
 * forced on, so the item stays available whatever state callers request.
 */
using telrara.Buses;
using telrara.Controls;
using telrara.Instruments;
using System.Windows;
using Import3DModel;

namespace zennoren.Instruments
{
    public class Import3DModelInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuImport3DModel");
            setToolTip("Import3DModel");
            setCheckCursor(true);
        }
        public override bool isCreatable()
        {
            return true;
        }

        public override void setEnabled(bool isEnabled)
        {
            // The requested value is ignored and true is always passed to the base.
            base.setEnabled(true);
        }

        public override void select()
        {
            base.select();

            var window = new Import3DModelWindow();

            // ShowDialog blocks until the import window closes.
            bool? res = window.ShowDialog();
        }
    }
}
