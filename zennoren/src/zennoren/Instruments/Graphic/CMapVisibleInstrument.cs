/*
 * Checkbox instrument for map visibility, bound to btnMapVisible and kept under parameter
 * MapVisible. It is always creatable, and selecting it only posts
 * EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY with a null payload.
 */
using telrara.Buses;
using telrara.Controls;
using telrara.Instruments;

namespace zennoren.Instruments.Graphic
{
    class CMapVisibleInstrument : CCheckBoxInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnMapVisible");
            setParameterName("MapVisible");
            setToolTip("MapVisible");
            // The map starts shown.
            _isChecked = true;
        }
        public override bool isCreatable()
        {
            return true;
        }
        public override void select()
        {
            // Posts EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, the same message used by the risk
            // and underground-equipment toggles.
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, null);
        }
    }
}
