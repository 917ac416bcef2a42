using telrara.Buses;
using telrara.Commands;
using telrara.Components;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses.Risks;
using zennoren.Commands.Risks;
using System.Windows.Forms;
using zennoren.GeneralView.EyeshotViev;
using zennoren.BaseClasses.Hierarchy;
using zennoren.BaseClasses.Apparates;
using telrara.Helpers;
using telrara.Language;

namespace zennoren.Instruments.EyeshotControlInstruments
{
    /// <summary>
    /// Toggle for showing risks in the viewport. It starts unchecked and keeps its state under the
    /// parameter name IsRiskVisible.
    /// </summary>
    public class IsRiskVisibleInstrument : CEyeshotToggleInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("viewportLayout1");
            addComponentName("btnRiskVisibility");
            setToolTip("IsRiskVisibleToolTip");
            setParameterName("IsRiskVisible");
            IsChecked = false;
            setCheckCursor(false);
        }
        public override void select()
        {
            // This only posts message 4104. The checked state is left to the base toggle class.
            MessageBus.sendMessage(4104, null);
        }
    }
}
