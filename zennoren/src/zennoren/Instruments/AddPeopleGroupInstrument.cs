/*
 * Sets up a creation tool for CPeopleGroup objects. Selecting the tool creates them at once under
 * the first factory's people manager. The creation runs inside one model transaction, the result
 * is saved as a memento, and a query is sent to validate how people are distributed.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;

namespace zennoren.Instruments
{
    public class AddPeopleGroupInstrument : CCreateObjectInstrument
    {
        public override bool isCreatable()
        {
            return true;
        }
        public override void initialize()
        {
            base.initialize();
            addClassName("CPeopleGroup");
            addComponentName("btnAddPeopleGroup");
            addComponentName("mnuAddPeopleGroup");
            setToolTip("AddPeopleGroup");
            setCheckCursor(false);
        }
        /// <summary>
        /// Returns the people manager reached from obj through getObjectCast, or null for a null
        /// obj.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
            if (obj == null) return null;
            return obj.getObjectCast<IPeopleManager>();
        }
        protected override IObject findParent()
        {
            return this._model.getFirstObject<IFactory>()?.getDirectChildCast<IPeopleManager>();
        }
        /// <summary>
        /// base.select is not called, so creation happens only through this path. If the model is
        /// not an ITransactionModel, selecting the tool does nothing.
        /// </summary>
        public override void select()
        {
            if(_model is ITransactionModel t) 
            {
                // Creating the objects, recording the memento and sending the validation query all
                // happen inside one transaction scope.
                using (CStartTransactionModel.Transaction(t)) 
                {
                    var list = CreateObjects();
                    t.SetMemento(list);
                    MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS);
                }
            }
        }
    }
}
