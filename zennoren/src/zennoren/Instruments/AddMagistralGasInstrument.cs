using telrara.Objects;
using zennoren.BaseClasses.Apparates;

namespace zennoren.Instruments
{
	/// <summary>Добавить магистраль газа.</summary>
	public class AddMagistralGasInstrument : AddMagistralBaseInstrument
	{
		public override void initialize()
		{
			base.initialize();

			setToolTip("AddMagistralGas");
			addClassName("CMagistralGas");
			addComponentName("btnAddMagistralGas");
			addComponentName("mnuAddMagistralGas");
		}

		/// <summary>если текущий объект - магистраль газа, то она и будет родителем</summary>
		protected override IObject castToParent(IObject obj)
		{
			// If the current object is a gas pipeline, the new one is nested inside it. Otherwise
			// it goes to the apparatus manager.
			if (obj is IMagistralGas)
				return obj;
			return base.castToParent(obj);
		}
	}
}
