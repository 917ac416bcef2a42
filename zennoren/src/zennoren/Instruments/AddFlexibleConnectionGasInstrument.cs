/*
 * Creates a CFlexibleConnectionGas object on top of AddLoadingInstrument's behaviour, changing
 * only the registered names, the tooltip and the parent.
 */
#region Using directives

using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;

#endregion

namespace zennoren.Instruments
{
	/// <summary>Добавить гибкое соединение газа.</summary>
	public class AddFlexibleConnectionGasInstrument : AddLoadingInstrument
	{
		public override void initialize()
		{
			base.initialize();

			addClassName("CFlexibleConnectionGas");
			addComponentName("mnuAddFlexibleConnectionGas");
			addComponentName("btnAddFlexibleConnectionGas");
			setToolTip("AddFlexibleConnection");
		}

		/// <summary>
		/// Ignores obj: the parent is the IApparatesManager directly under the first IFactory, or
		/// null when the model has no IFactory.
		/// </summary>
		protected override IObject castToParent(IObject obj)
		{
			return _model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>();
		}
	}
}
