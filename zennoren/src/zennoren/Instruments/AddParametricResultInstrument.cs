/*
 * Creates a CParametricResult as soon as the tool is selected, then opens the dialog for choosing
 * the apparatuses to report on. The parent is the IResultsManager under the first IFactory, and it
 * is created on demand if missing. The creation, the dialog and the ObjectListChanged message all
 * run inside one model transaction.
 */
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Results;
using zennoren.Controls.PropertyEditors;

namespace zennoren.Instruments
{
	/// <summary>
	/// Добавить параметрический результат.
	/// </summary>
	public class AddParametricResultInstrument : CCreateObjectInstrument
	{
		public override bool isCreatable()
		{
			return true;
		}

		public override void initialize()
		{
			base.initialize();

			addClassName("CParametricResult"); 
			addComponentName("btnAddParametricResult");
			addComponentName("mnuAddParametricResult");
			setToolTip("AddParametricResult");

			setCheckCursor(false);
		}

		protected override IObject castToParent(IObject obj)
		{
			// If no results manager exists, a CResultsManager is created under the first IFactory,
			// so resolving the parent can itself add an object to the model.
			IObject _parent = _model.getFirstObject<IFactory>()?.getDirectChildCast<IResultsManager>();
			if (_parent == null)
				_parent = Utils.CreateObject("CResultsManager", _model.getFirstObject<IFactory>());

			return _parent;
		}

		protected override IObject findParent()
		{
			// castToParent does not use its argument, so null is passed.
			return castToParent(null);
		}

		public override void select()
		{
			// Nothing happens for models that are not an ITransactionModel.
			if (_model is ITransactionModel transModel)
				using (CStartTransactionModel.Transaction(transModel))
				{
					List<IObject> lst = CreateObjects();
					transModel.SetMemento(lst);
					IObject parRes = lst.FirstOrDefault();
					if (parRes is IParametricResult)
					{
						// The property editor is built only to reuse its dialog: it is bound to
						// the new object's ApparatesToGenerateReports property, and its button
						// handler is called directly with a null event argument.
						IProperty prp = parRes.getProperty("ApparatesToGenerateReports");
						if (prp != null)
						{
							var pe = new ApparatesToGenerateReportsPropertyEditor
							{
								LinkedProperty = prp
							};
							pe.BtnOpenDialog_Click(this, null);
						}
					}
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, null);
				}
		}
	}
}
