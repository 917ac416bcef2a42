/*
 * Checkbox instrument bound to btnIsHideUnderGroundApparates and kept under parameter
 * IsHideUnderGroundApparates. It is always creatable. Selecting it runs the base checkbox handling
 * and then posts EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY with a null payload.
 */
using telrara.Instruments;
using telrara.Buses;

namespace zennoren.Instruments.Graphic
{
    class IsHideUnderGroundApparatesInstrument : CCheckBoxInstrument
    {
        public override bool isCreatable()
        {
            return true;
        }

        public override void initialize()
        {
            base.initialize();
            addComponentName("btnIsHideUnderGroundApparates");
            setParameterName("IsHideUnderGroundApparates");
            setToolTip("IsHideUnderGroundApparates");
            // Starts unchecked.
            _isChecked = false;
        }

        public override void select()
        {
            // Base handling runs before EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY is posted. Keep
            // this order.
            base.select();
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, null);
        }
    }
}
