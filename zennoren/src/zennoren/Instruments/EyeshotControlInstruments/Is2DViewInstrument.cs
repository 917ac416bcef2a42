/*
 * Toggle instrument bound to the viewport layout and the btn2D button, keeping its value under
 * parameter Is2DView and starting unchecked. Selecting it refreshes the instrument's state and
 * then posts EYESHOTVIEWPORTLAYOUT_UPDATE_2D3D_VIEW with a null payload.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses.Apparates;
using telrara.Helpers;
using System.Windows.Forms;
using System.Windows;
using System.Xml.Serialization;

namespace zennoren.Instruments.EyeshotControlInstruments
{
    public class Is2DViewInstrument : CEyeshotToggleInstrument
    {

        public override void initialize()
        {
            base.initialize();
            addComponentName("viewportLayout1");
            addComponentName("btn2D");
            setToolTip("Is2DView");
            setParameterName("Is2DView");
            IsChecked = false;
            setCheckCursor(false);
        }
        public override void select()
        {
            // The state is refreshed before the message is posted, so the 2D/3D update goes out
            // after the toggle has updated itself.
            UpdateState();
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_2D3D_VIEW, null);
        }
    }
}
