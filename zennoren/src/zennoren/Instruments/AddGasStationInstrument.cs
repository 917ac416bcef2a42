/*
 * Creates a CGasStation under the IApparatesManager of the first IFactory. Both castToParent and
 * findParent resolve to that same object regardless of the selection, and the new station is moved
 * to the mouse position after creation.
 */
#region Using directives

using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;

#endregion

namespace zennoren.Instruments
{
	/// <summary>Добавить газовую станцию.</summary>
	public class AddGasStationInstrument : AddLoadingInstrument
	{
		public override void initialize()
		{
			base.initialize();

			addClassName("CGasStation");
			addComponentName("btnAddGasStation");
			addComponentName("mnuAddGasStation");
			setToolTip("AddGasStation");
		}

		/// <summary>
		/// Replaces the inherited step entirely, because base.afterObjectCreate is not called; the
		/// only post-creation step is moving the station to the current mouse position.
		/// </summary>
		protected override void afterObjectCreate(IObject obj)
		{
			LocateObjectToMousePosition(obj);
		}

		protected override IObject castToParent(IObject obj)
		{
			return _model.getFirstObject<IFactory>()
				?.getDirectChildCast<IApparatesManager>();
		}

		protected override IObject findParent()
		{
			return _model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>();
		}
	}
}
