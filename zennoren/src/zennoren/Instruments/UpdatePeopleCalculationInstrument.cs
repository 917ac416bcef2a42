/*
 * People-only recalculation: after hiding object descriptions, select asks whether the people
 * distributions are correct and, only if they are, queries UPDATE_PEOPLE_CALCULATION_ONLY under a
 * locked cursor.
 */
using telrara.Buses;
using telrara.Executors;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using telrara.Properties;
using zennoren.BaseClasses;
using zennoren.Controls;
using zennoren.Objects;

namespace zennoren.Instruments
{
    public class UpdatePeopleCalculationInstrument : CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuUpdatePeopleCalculation");
			addComponentName("btnUpdatePeopleCalculation");
			setToolTip("UpdatePeopleCalculation");
            setHotKeyToolTip("F7");
            setCheckCursor(true);
        }
        public override bool isCreatable()
        {
            return true;
        }
        protected override IObject castToParent(IObject obj)
        {
            // Ignores obj and yields the first factory only once it is calculated; with no
            // factory, or an uncalculated one, the result is null.
            IFactory position = _model.getFirstObject<IFactory>();
            return position != null && position.IsCalculated
                ? position
                : null;
        }
        public override void select()
        {
            base.select();

            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.HIDE_ALL_OBJECTS_DESCRIPTIONS);
            CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.CHECK_IS_PEOPLE_DISTRIBUTIONS_CORRECT);
            MessageBus.sendQuery(query);

            // A missing IsPeopleDistributionsCorrect answer counts as false and ends the run.
            if (!query.getParameter("IsPeopleDistributionsCorrect", false))
                return;

            // The lock is not stored in a variable, but the using block still releases it after
            // the query.
            using (telrara.Helpers.CLockCursor.Lock(_model.Cursor))
            {
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.UPDATE_PEOPLE_CALCULATION_ONLY);
            }
        }
    }
}
