/*
 * Sets up a creation tool for CEvaporationSurface objects that may only belong to a liquid
 * technical apparatus. The tool starts only when such an apparatus is selected. The parent is the
 * selection, or else the first liquid apparatus in the model.
 */
using telrara.Instruments;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;

namespace zennoren.Instruments
{
    public class AddEvaporationSurfaceInstrument : CCreateObjectInstrument 
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CEvaporationSurface");
            addComponentName("mnuAddEvaporationSurface");
            addComponentName("btnAddEvaporationSurface"); 
            setToolTip("AddEvaporationSurface");
            setCheckCursor(true);
        }



        public override bool isCreatable() 
        {
            return true;
        }

        /// <summary>
        /// Returns obj itself, not the cast result, and only when obj can be viewed as an
        /// ITechApparateLiquid. Otherwise it returns null.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
            if (obj == null) return null;
            if (obj.getObjectCast<ITechApparateLiquid>() == null) return null;
            return obj;
        }

        protected override IObject findParent()
        {
            // If the selection is not a liquid apparatus, the model's first liquid apparatus is
            // used instead.
            IObject result = getCurrentObject().getObjectCast<ITechApparateLiquid>();
            if( result == null )
            {
                result = _model.getFirstObject<ITechApparateLiquid>();
            }
            return result;
        }

        /// <summary>
        /// This override is empty and does not call base, so no post-creation step from the base
        /// class runs for this tool.
        /// </summary>
        protected override void afterObjectCreate(IObject obj)
        {         
        }

        /// <summary>
        /// When nothing is selected, or the selection is not a liquid apparatus, the base select is
        /// skipped and the tool does nothing.
        /// </summary>
        public override void select()
        {
            var obj = getCurrentObject();
            if (obj == null) return;
            if (obj.getObjectCast<ITechApparateLiquid>() == null) return;
            base.select();
        }
    }
}
