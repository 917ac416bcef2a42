/*
 * Toolbar check box for the GridShow parameter, checked by default and always creatable; selecting
 * it sends a grid-change message to the viewport layout.
 */
using telrara.Buses;
using telrara.Instruments;

namespace zennoren.Instruments.Graphic.Editing
{
	class CGridShowInstrument: CCheckBoxInstrument
	{
		public override void initialize()
		{
			base.initialize();
			addComponentName("btnGridShow");
			setParameterName("GridShow");
			setToolTip("GridShow");
			_isChecked = true;
		}

		public override bool isCreatable()
		{
			return true;
		}

		public override void select()
		{
			MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_GRID_CHANGE);
		}
	}
}
