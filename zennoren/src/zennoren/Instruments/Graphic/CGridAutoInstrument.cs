using telrara.Buses;
using telrara.Controls;
using telrara.Instruments;
using System.Windows.Forms;
using telrara.Objects;
using devDept.Geometry;


namespace zennoren.Instruments.Graphic
{
    /// <summary>
    /// Checkbox for automatic grid. It starts unchecked.
    /// </summary>
    class CGridAutoInstrument : CCheckBoxInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnGridAuto");
            setParameterName("GridAuto");
            setToolTip("GridAuto");
            _isChecked = false;
        }
        public override bool isCreatable()
        {
            return true;
        }
        public override void select()
        {
            // Unlike the show/hide checkboxes, base.select is not called here. Grid auto posts the
            // same EYESHOTVIEWPORTLAYOUT_GRID_CHANGE as grid snap.
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_GRID_CHANGE, null);
        }
    }
}
