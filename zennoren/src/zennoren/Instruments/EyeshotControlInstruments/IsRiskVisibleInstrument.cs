/*
 * Toggle instrument bound to the viewport layout and the btnRiskVisibility button, keeping its
 * value under parameter IsRiskVisible and starting unchecked with the check cursor off. Selecting
 * it posts EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY with a null payload, the same message the
 * map and underground-equipment checkboxes send.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using System.Windows.Forms;
using zennoren.BaseClasses.Apparates;
using telrara.Helpers;

namespace zennoren.Instruments.EyeshotControlInstruments
{
    public class IsRiskVisibleInstrument : CEyeshotToggleInstrument
    {
        public override void initialize()
        {
            base.initialize();
            // The viewport layout is registered first and the button second, the same order the 2D
            // toggle uses.
            addComponentName("viewportLayout1");
            addComponentName("btnRiskVisibility");
            setToolTip("IsRiskVisibleToolTip");
            setParameterName("IsRiskVisible");
            // Unlike the 2D toggle, select here does not call UpdateState before posting.
            IsChecked = false;
            setCheckCursor(false);
        }
        public override void select()
        {
            // This only posts EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY. The checked state is left
            // to the base toggle class.
            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_UPDATE_SELECTED_ENTITY, null);
        }
    }
}
