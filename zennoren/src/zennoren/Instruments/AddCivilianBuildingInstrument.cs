/*
 * Sets up a creation tool for CCivilianBuilding objects that are drawn as a loop of vertices. The
 * vertices can also be supplied from code. Duplicate points are dropped before the base creation
 * step. The new object is always placed under the zones manager of the model's first factory.
 */
using System.Collections.Generic;
using telrara.Objects;
using devDept.Geometry;
using zennoren.BaseClasses;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Zones;

namespace zennoren.Instruments
{
    public class AddCivilianBuildingInstrument : CZennoRenLoopCCWCreateObjectInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addClassName("CCivilianBuilding");
            addComponentName("btnAddCivilianBuilding");
            addComponentName("mnuAddCivilianBuilding");
            setToolTip("AddCivilianBuilding"); 
            setCheckCursor(true);
        }

        /// <summary>
        /// Replaces the inherited vertex list with the supplied points, then calls Deactivate
        /// directly, with no mouse input involved.
        /// </summary>
        public void CreateObjectFromParams(List<Point3D> vertices)
        {
            _vertices = vertices;
            Deactivate();
        }
        protected override void afterObjectCreate(IObject obj)
        {
            // Duplicate points are removed first, so the base handling never works with repeated
            // vertices.
            _vertices = EyeShotEntityHelper.GetUniqPoints(_vertices);
            base.afterObjectCreate(obj);
        }
        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// The clicked object is ignored. The parent comes from findParent, and is null when the
        /// model has no factory or that factory has no zones manager.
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
