/*
 * Sets up a creation tool for CDepressurizationIncident objects. The new object attaches to the
 * nearest object, going up from the current selection, that holds a vapour substance.
 */
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;

namespace zennoren.Instruments
{
    public class AddDepressurizationIncidentInstrument : CCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CDepressurizationIncident");
            addComponentName("mnuAddDepressurizationIncident");
            addComponentName("btnAddDepressurizationIncident");
            setCheckCursor(true);
        }

        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// Walks from obj up through getParent, one level at a time, until it finds an
        /// IObjectWithSubstance whose Substance is IVapor. It returns that object, or null when obj
        /// is null or no ancestor qualifies.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
            IObject result = obj;
            while (result != null)
            {
                if ((result is IObjectWithSubstance o) && (o.Substance is IVapor)) break;
                result = result.getParent();
            }
            return result;
        }

        protected override IObject findParent()
        {
            return castToParent(getCurrentObject());
        }
    }
}
