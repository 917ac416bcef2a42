/*
 * Creates a liquid flexible connection through the loading flow, but always places it under the
 * factory's apparates manager.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Zones;
using telrara.Buses;
using telrara.Objects;

namespace zennoren.Instruments
{
    public class AddFlexibleConnectionLiquidInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CFlexibleConnectionLiquid");
            addComponentName("mnuAddFlexibleConnectionLiquid");
            addComponentName("btnAddFlexibleConnectionLiquid");
            setToolTip("AddFlexibleConnection");
        }

        protected override IObject castToParent(IObject obj)
        {
            // The object under the cursor is ignored, so the base rule that nests liquid objects
            // in an empty pipeline never applies here. The base findParent also reaches this
            // override, and the result is null without a factory.
            return _model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>();
        }
    }
}
