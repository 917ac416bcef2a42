/*
 * Creates a CPumperLiquid object, adding its class, button, menu item and tooltip names to the
 * behaviour inherited from AddLoadingInstrument.
 */
#region Using directives

#endregion

namespace zennoren.Instruments
{
	/// <summary>Добавить нагнетатель жидкости.</summary>
	public class AddPumperLiquidInstrument : AddLoadingInstrument
	{
		public override void initialize()
		{
			base.initialize();

			addClassName("CPumperLiquid");
			addComponentName("btnAddPumperLiquid");
			addComponentName("mnuAddPumperLiquid");
			setToolTip("AddPumperLiquid");
		}
	}
}
