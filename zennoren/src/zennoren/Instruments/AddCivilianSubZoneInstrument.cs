/*
 * Sets up a creation tool for CCivilianSubZone objects drawn as a vertex loop. The cursor check is
 * turned off. Whatever is selected, the parent is always the zones manager directly under the
 * model's first factory.
 */
using telrara.Buses;
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;
using zennoren.BaseClasses.People;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;

namespace zennoren.Instruments
{
    public class AddCivilianSubZoneInstrument : CZennoRenLoopCCWCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CCivilianSubZone");
            addComponentName("btnAddCivilianSubZone");
            addComponentName("mnuAddCivilianSubZone");
            setToolTip("AddCivilianSubZone");
            setCheckCursor(false);
        }

        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// The argument is ignored. The result is the same as findParent, including null when no
        /// factory or zones manager exists.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
            return findParent();
        }

        protected override IObject findParent()
        {
            return this._model.getFirstObject<IFactory>()?.getDirectChildCast<IZonesManager>();
        }
    }
}
