/*
 * Checkbox instrument for grid snapping, bound to btnGridSnap and kept under parameter GridSnap.
 * It is always creatable, and selecting it only posts EYESHOTVIEWPORTLAYOUT_GRID_CHANGE with a
 * null payload.
 */
using telrara.Buses;
using telrara.Controls;
using telrara.Instruments;
using System.Windows.Forms;
using telrara.Objects;
using devDept.Geometry;

namespace zennoren.Instruments.Graphic
{
    class CGridSnapInstrument : CCheckBoxInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnGridSnap");
            setParameterName("GridSnap");
            setToolTip("GridSnap");
            // Snap starts checked. Grid auto starts unchecked, although both send the same
            // grid-change message.
            _isChecked = true;
        }
        public override bool isCreatable()
        {
            return true;
        }
        public override void select()
        {
            // Posts the same EYESHOTVIEWPORTLAYOUT_GRID_CHANGE as grid auto, without calling
            // base.select.
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_GRID_CHANGE, null);
        }
    }
}
