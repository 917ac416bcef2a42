/*
 * Creates an industrial building inside the model's first factory zone and removes repeated
 * outline points before the base creation step. Whenever the linked button's tooltip opens, it is
 * rebuilt so that it shows the current enabled state.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Zones;
using System.Windows.Controls;
using telrara.Properties;

namespace zennoren.Instruments
{
    public class AddIndustrialBuildingInstrument : CZennoRenLoopCCWCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CIndustrialBuilding");
            addComponentName("btnAddIndustrialBuilding");
            addComponentName("mnuAddIndustrialBuilding");
            setToolTip("AddIndustrialBuilding");
            setCheckCursor(true);
        }

        public override void linkWithControl(object control)
        {
            base.linkWithControl(control);
            // Only controls that are a ButtonBase get this dynamic tooltip.
            if (control is System.Windows.Controls.Primitives.ButtonBase)
                ((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTipOpening += OnLinkedButtonToolTipOpening;
        }

        private void OnLinkedButtonToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Rebuilt on every opening. When enabled, it is the localized text plus the hotkey in
            // parentheses, if the hotkey is not blank. When disabled, it is the text, a separator
            // line and a note that the object's boundary must be given first.
            var myTooltip = Resources.ResourceManager.GetString(_toolTipText);
            if (_isEnabled)
            {
                if (!string.IsNullOrWhiteSpace(_hotKeyToolTip))
                    myTooltip += $" ({_hotKeyToolTip})";
            }
            else
            {
                myTooltip += "\n―――";

                myTooltip += "\nСначала необходимо указать границу объекта";
            }

            ((System.Windows.Controls.Primitives.ButtonBase)_linkedButton).ToolTip = myTooltip;
        }

        protected override void afterObjectCreate(telrara.Objects.IObject obj)
        {
            // Repeated vertices are dropped before base.afterObjectCreate runs.
            _vertices = EyeShotEntityHelper.GetUniqPoints(_vertices);
            base.afterObjectCreate(obj);
        }

        public override bool isCreatable()
        {
            return true;
        }

        protected override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            return findParent();
        }

        protected override telrara.Objects.IObject findParent()
        {
            // Null when the model has no factory zone.
            return _model.getFirstObject<IFactoryZone>();
        }
    }
}
