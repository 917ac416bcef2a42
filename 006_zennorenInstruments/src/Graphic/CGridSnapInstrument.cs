using telrara.Buses;
using telrara.Components;
using telrara.Controls;
using telrara.Instruments;
using zennoren.BaseClasses.Risks;
using zennoren.Aliases.BaseClasses;
using zennoren.Commands.Risks;
using System.Windows.Forms;
using telrara.Language;
using telrara.Objects;
using devDept.Geometry;

namespace zennoren.Instruments.Graphic
{
    /// <summary>
    /// Checkbox for snapping to the grid. It starts checked.
    /// </summary>
    class CGridSnapInstrument : CCheckBoxInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnGridSnap");
            setParameterName("GridSnap");
            setToolTip("GridSnap");
            _isChecked = true;
        }
        public override bool isCreatable()
        {
            return true;
        }
        public override void select()
        {
            // Posts the same message 4100 as grid auto, without calling base.select.
            MessageBus.sendMessage(4100, null);
        }
    }
}
