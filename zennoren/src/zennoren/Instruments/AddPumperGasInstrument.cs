/*
 * Creates a CPumperGas object, adding its class, button, menu item and tooltip names to
 * AddLoadingInstrument's behaviour.
 */
#region Using directives

#endregion

namespace zennoren.Instruments
{
	/// <summary>Добавить нагнетатель газа.</summary>
	public class AddPumperGasInstrument : AddLoadingInstrument
	{
		public override void initialize()
		{
			base.initialize();

			addClassName("CPumperGas");
			addComponentName("btnAddPumperGas");
			addComponentName("mnuAddPumperGas");
			setToolTip("AddPumperGas");
		}
	}
}
