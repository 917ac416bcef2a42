/*
 * Sets up a loop-drawn creation tool for COutdoorInstallationSolid objects. The parent is always
 * the apparatus manager directly under the model's first factory.
 */
using telrara.Objects;
using zennoren.BaseClasses;

namespace zennoren.Instruments
{
    public class AddSolidInstrument : CZennoRenLoopCCWCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("COutdoorInstallationSolid");
            addComponentName("btnAddSolidStorage");
            addComponentName("mnuAddSolidStorage");
            setToolTip("AddSolidStorage");
        }

        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// The argument is ignored. The result is null when there is no factory or apparatus
        /// manager.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
            return findParent();
        }

        protected override IObject findParent()
        {
            return this._model.getFirstObject<IFactory>()?.getDirectChildCast<BaseClasses.Apparates.IApparatesManager>();
        }
    }
}
