/*
 * Notifies listeners that the current object's properties changed, then sends
 * UPDATE_EVENTSTREE_STATE with that object as CurrentObject.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Executors;
using zennoren.BaseClasses;

namespace zennoren.Instruments
{
    public class UpdateEventsProbabilityInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuUpdateEventsProbability");
			addComponentName("btnUpdateEventsProbability");
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void select()
        {
            base.select();
            // The property change message goes out before the events tree query, and each send
            // fetches the current object separately.
            MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, getCurrentObject());

			CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.UPDATE_EVENTSTREE_STATE);
			query.setParameter("CurrentObject", getCurrentObject());
			MessageBus.sendQuery(query);
		}
    }
}
