/*
 * Creates the single factory zone. findParent gives the factory's zones manager only while that
 * manager has no factory zone yet. castToParent ignores its argument and uses the same lookup.
 * After creation, every other industrial polygon zone in the model is moved under the new zone.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Zones;
using System.Linq;

namespace zennoren.Instruments
{
    public class AddFactoryZoneInstrument : CZennoRenLoopCCWCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CFactoryZone");
            addComponentName("btnAddFactoryZone");
            addComponentName("mnuAddFactoryZone");
            setToolTip("AddFactoryZone");
            setCheckCursor(true);
        }

        public override bool isCreatable()
        {
            return true;
        }

        protected override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            return findParent();
        }

        protected override telrara.Objects.IObject findParent()
        {
            // Null when there is no factory or no zones manager; it is also null once a factory
            // zone exists, so a second one gets no parent.
            var container = _model.getFirstObject<IFactory>()?.getDirectChildCast<IZonesManager>();
            if (container != null && container.getChild<IFactoryZone>() != null)
                return null;

            return container;
        }

        protected override telrara.Objects.IObject GetMainObjectCheckCorrect()
        {
            return null;
        }

        protected override void afterObjectCreate(telrara.Objects.IObject obj)
        {
            var zones = Model.getObjectsCast<IIndustrialPolygonZone>().Select(o => (telrara.Objects.IObject) o).ToList();
            // Example: the model holds zones A and B, and the new zone Z is itself an industrial
            // polygon zone. Z is first taken out of the list so it never becomes its own child,
            // and then A and B are reparented to Z.
            if (zones.Contains(obj))
            {
                zones.Remove(obj);
                foreach (var zone in zones) zone.setParent(obj);
            }

            base.afterObjectCreate(obj);
        }
    }
}
