/*
 * Creates a liquid station under the factory's apparates manager and, after creation, only
 * positions it at the mouse location.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;

namespace zennoren.Instruments
{
    public class AddLiquidStationInstrument : AddLoadingInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CLiquidStation");
            addComponentName("btnAddLiquidStation");
            addComponentName("mnuAddLiquidStation");
            setToolTip("AddLiquidStation");
        }

        protected override void afterObjectCreate(telrara.Objects.IObject obj)
        {
            // The base post-creation handling is replaced entirely by positioning at the mouse.
            LocateObjectToMousePosition(obj);
        }

        protected override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            // Both parent lookups return the apparates manager, or null without a factory. As a
            // result castToParent never nests the station in a pipeline, although Activate can
            // still join it to a pipeline that was selected before.
            return _model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>();
        }

        protected override telrara.Objects.IObject findParent()
        {
            return _model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>();
        }
    }
}
