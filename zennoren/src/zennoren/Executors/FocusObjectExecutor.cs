/*
 * Moves the model cursor to the object or objects in a query's "Object" parameter and asks the 3D
 * view to look at the object's entity. Collections are reduced first: an empty one does nothing, a
 * single element is unwrapped, and several are wrapped in a new CGroupObject.
 */
using telrara.Common;
using telrara.Executors;
using telrara.Objects;
using System.Linq;
using zennoren.BaseClasses;
using devDept.Eyeshot.Entities;

namespace zennoren.Executors
{
    public class FocusObjectExecutor : CExecutor
    {
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT);
        }

        public override bool isCreatable() { return true; }
        public override void execute(IQuery query)
        {
            var obj = query.getParameter<object>("Object");
            if (obj == null)
                return;

            if (obj is System.Collections.Generic.IEnumerable<IObject> objec)
            {
                if (objec.Count() == 0)
                    return;
                if (objec.Count() == 1)
                    obj = objec.First();
                else
                    obj = new CGroupObject(objec);
            }

            var cursor = _model.Cursor.Object;

            // The comparison is by reference, so a freshly built group always counts as a change,
            // while focusing the current cursor object again does nothing.
            if (obj != cursor)
            {
                _model.Cursor.Object = obj as IObject;
                var entityObj = obj as IGraphicObject;
                // Only graphic objects that have an entity trigger the camera message; other
                // objects just move the cursor.
                if (entityObj != null)
                {
                    var entity = entityObj.GetEntity();
                    if (entity != null)
                        telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.EYESHOTVIEWPORTLAYOUT_LOOK_AT_ENTITY, entity);
                }
            }
        }
    }
}
