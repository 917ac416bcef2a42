using telrara.Objects;
using zennoren.BaseClasses.Apparates;

namespace zennoren.Instruments
{
	/// <summary>Добавить магистраль жидкости.</summary>
	public class AddMagistralLiquidInstrument : AddMagistralBaseInstrument
	{
		public override void initialize()
		{
			base.initialize();

			setToolTip("AddMagistralLiquid");
			addClassName("CMagistralLiquid");
			addComponentName("btnAddMagistralLiquid");
			addComponentName("mnuAddMagistralLiquid");
		}

		/// <summary>если текущий объект - магистраль жидкости, то она и будет родителем</summary>
		protected override IObject castToParent(IObject obj)
		{
			// If the current object is a liquid pipeline, the new one is nested inside it.
			// Otherwise it goes to the apparatus manager.
			if (obj is IMagistralLiquid)
				return obj;
			return base.castToParent(obj);
		}
	}
}
