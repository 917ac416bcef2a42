/*
 * Deletes the current object, or the deletable members of a selected group, through a
 * DELETE_OBJECT query with a confirmation dialog. castToParent decides on each cursor change
 * whether anything can be deleted, and select applies the same test to group members. Only the
 * topmost selected objects are sent, with polygon zones under them passed to ObjectsDeleteProtect
 * during the query; afterwards the factory or its people manager is cleared and the map refreshed.
 */
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;
using System;
using telrara.Buses;
using telrara.Objects;
using System.Collections.Generic;
using System.Linq;
using zennoren.BaseClasses.People;

namespace zennoren.Instruments
{
    public class DeleteObjectInstrument : telrara.Instruments.CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("btnDeleteObject");
            addComponentName("mnuDeleteObject");
            setToolTip("Delete");
            setHotKeyToolTip("Delete");
            setCheckCursor(true);
        }

        public override bool isCreatable() 
        {
            return true;
        }
        
        public override void select()
        {
            // Guards on the flag set by UpdateState, so a call while disabled does nothing.
            if (!_isEnabled)
            {
                return;
            }

            base.select();
            var obj = getCurrentObject();
            if (obj == null)
            {
                return;
            }

            var objects = new List<IObject> ();
            var gObj = obj as CGroupObject;
            if (gObj != null)
            {
                foreach (var o in gObj.getObjects())
                {
                    var _obj = castToParent(o);
                    if (_obj != null && o.isCanBeDeletedByUser())
                        objects.Add(o);
                }
            }else
            {
                objects.Add(obj);
            }
     
            // Keeps only topmost objects: one whose ancestor is also selected is dropped, so
            // selecting object P and its child C queues only P.
            var parents = new List<IObject>();
            foreach (var o in objects)
            {
                var needAddParent = true;
                var parent = o.getParent();
                // An outdoor installation with an Inlet skips the ancestor search and is always
                // kept.
                if(o is IOutdoorInstallation && (o as IOutdoorInstallation).Inlet != null)
                {
                    parent = null;
                }
                while (parent != null)
                {
                    if(objects.Find(i=>parent == i ) != null)
                    {
                        needAddParent = false;
                        break;
                    }
                    parent = parent.getParent();
                }
                if (needAddParent)
                {
                    parents.Add(o);
                }
            }

            // Polygon zones nested under a queued object but not queued themselves are gathered
            // for ObjectsDeleteProtect, whose scope covers the delete query.
            var resultZones = new List<IObject>();
            foreach (var item in parents)
            {
                var zones = new List<IIndustrialPolygonZone>();
                item.getAllChildsCast(zones);
                foreach (var zone in zones)
                {
                    if (!parents.Contains(zone))
                    {
                        resultZones.Add(zone);
                    }
                }
            }
            using (_model.ObjectsDeleteProtect(resultZones))
            {
                if (parents.Count == 1)
                {
                    var deletingObject = new telrara.Executors.CQuery((int) telrara.Data.CQueryType.DELETE_OBJECT);
                    deletingObject.setParameter("Object", parents[0]);
                    deletingObject.setParameter("IsShowQueryDialog", true);
                    deletingObject.setParameter("IsChangeCursorAfterDeleting", true);
                    MessageBus.sendQuery(deletingObject);
                } else if (parents.Count > 1)
                {
                    // Several objects are sorted by name before being sent as the Objects list;
                    // with none, no query is sent.
                    parents.Sort((x, y) => { return x.getName().CompareTo(y.getName()); });

                    var deletingObject = new telrara.Executors.CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                    deletingObject.setParameter("Objects", parents);
                    deletingObject.setParameter("IsShowQueryDialog", true);
                    deletingObject.setParameter("IsChangeCursorAfterDeleting", true);
                    MessageBus.sendQuery(deletingObject);
                }
            }

            // All is true on an empty list, so when nothing was queued only the people manager is
            // cleared.
            if (parents.All(x => x is IPeopleGroup || x is IPeopleZoneDistribution))
            {
                _model.getFirstObject<IFactory>()?.getDirectChildCast<IPeopleManager>().Clear();
            }else
            {
                _model.getFirstObject<IFactory>().Clear();
            }

            MessageBus.sendMessage(MessageDefinitions.ModelChanged);

            MessageBus.sendMessage((int)telrara.Data.CQueryType.SHOW_MAP);
        }

        /// <summary>
        /// Null disables the tool. A group qualifies when any member does, checked recursively;
        /// otherwise, including a group with no qualifying member, the object must be deletable by
        /// the user and, unless it is itself an IObjectWithSubstance, its IObjectWithSubstance cast
        /// must not use the standard events tree.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            var gObj = obj as CGroupObject;
            if (gObj != null)
            {
                var result = false;
                foreach (var o in gObj.getObjects())
                {
                    result = castToParent(o) != null;
                    if (result)
                        break;
                }
                if (result)
                    return obj;
            }

            if (!obj.isCanBeDeletedByUser())
                return null;

            if (!(obj is IObjectWithSubstance))
            {
                IObjectWithSubstance parent = obj.getObjectCast<IObjectWithSubstance>();
                if (parent != null && parent.IsUsingStandardEventsTree)
                    return null;
            }

            return obj;
        }
    }
}
