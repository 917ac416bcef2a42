/*
 * Creates a CMapTerritory as soon as the tool is selected, without any drawing, under the first
 * IMapTerritoryManager in the model. The creation runs inside a model transaction and is recorded
 * with SetMemento.
 */
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using telrara.Instruments;
using telrara.Buses;

namespace zennoren.Instruments
{
	/// <summary>Добавить область карты подстилающей поверхности.</summary>
	public class AddMapTerritoryInstrument : CCreateObjectInstrument
	{
		public override bool isCreatable()
		{
			return true;
		}

		public override void initialize()
		{
			base.initialize();

			addClassName("CMapTerritory");
			addComponentName("btnAddMapTerritory");
			addComponentName("mnuAddMapTerritory");
			setToolTip("AddMapTerritory");
			setCheckCursor(false);
		}

		/// <summary>
		/// A null obj yields null through the null-conditional call.
		/// </summary>
		protected override IObject castToParent(IObject obj)
		{
			return obj?.getObjectCast<IMapTerritoryManager>(); 
		}

		protected override IObject findParent()
		{
			return _model.getFirstObject<IMapTerritoryManager>();
		}

		public override void select()
		{
			// If the model is not an ITransactionModel, selecting the tool does nothing; the
			// transaction scope ends when the using block is left.
			if (_model is ITransactionModel transModel)
			using (CStartTransactionModel.Transaction(transModel))
			{
				var lstObjs = CreateObjects();
				transModel.SetMemento(lstObjs);
				// Синхронизируем карты
				MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS);
			}
		}
	}
}
