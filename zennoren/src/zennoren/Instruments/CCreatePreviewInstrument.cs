/*
 * A check box instrument bound to the preview check box and menu item under the GeneratePreview
 * parameter; clicking either only sends an UPDATE_PREVIEW message on the bus.
 */
using zennoren.Properties;
using telrara.Executors;
using telrara.Instruments;
using telrara.Buses;
using telrara.Data;

namespace zennoren.Instruments
{
    public class CCreatePreviewInstrument : CCheckBoxInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("cbGeneratePreview");
            addComponentName("mnuGeneratePreview");
            setToolTip("GeneratePreview");
            setParameterName("GeneratePreview");

            setCheckCursor(false);
            // Starts checked, and with setCheckCursor(false) the cursor never disables it.
            _isChecked = true;
        }

        public override bool isCreatable() 
        {
            return true;
        }

        public override void select()
        {
            MessageBus.sendMessage((int)CQueryType.UPDATE_PREVIEW);
        }
    }
}
