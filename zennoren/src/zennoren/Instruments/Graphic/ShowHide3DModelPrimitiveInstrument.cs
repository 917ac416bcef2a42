/*
 * Checkbox instrument bound to btn3DModelShowHidePrimitive and kept under parameter
 * ShowHide3DModelPrimitive. It is always creatable. Selecting it runs the base checkbox handling
 * and then posts EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY with a null payload.
 */
using telrara.Instruments;
using telrara.Buses;

namespace zennoren.Instruments.Graphic
{
    class ShowHide3DModelPrimitiveInstrument : CCheckBoxInstrument
    {
        public override bool isCreatable()
        {
            return true;
        }

        public override void initialize()
        {
            base.initialize();
            addComponentName("btn3DModelShowHidePrimitive");
            setParameterName("ShowHide3DModelPrimitive");
            setToolTip("ShowHide3DModelPrimitive");
            // Starts checked.
            _isChecked = true;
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
