/*
 * Duplicates the current object, or the qualifying members of a selected group, inside one model
 * transaction. castToParent rules out managers, the factory, stations, substances, incidents and
 * people distributions; select clears every events tree, clones the topmost objects, runs the
 * copy-parameter update on them, gives them their originals' parents, shifts each copy by half its
 * largest entity size, corrects pipelines and hands the copies to the transaction. The cursor then
 * moves to the copies, and people-related validation and notifications follow.
 */
using telrara.Objects;
using devDept.Eyeshot.Entities;
using zennoren.BaseClasses;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using System.Windows.Input;
using telrara.Executors;
using telrara.Instruments;
using telrara.Data;
using telrara.Buses;
using devDept.Geometry;

namespace zennoren.Instruments
{
    public class DuplicateObjectInstrument : telrara.Instruments.CPushButtonInstrument
    {
        public override void initialize()
        {
            base.initialize();
            addComponentName("mnuDuplicateObject");
            addComponentName("btnDuplicateObject");
            setToolTip("Duplicate");
            setHotKeyToolTip("Ctrl+D");
            setCheckCursor(true);
        }

        public override bool isCreatable() 
        {
            return true;
        }

        /// <summary>
        /// Returns null to disable the tool. A group qualifies when any member qualifies, tested
        /// recursively; a group with none falls through to the type checks below.
        /// </summary>
        protected override IObject castToParent(IObject obj)
        {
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

            if (obj == null)
            {
                return null;
            }

            if(obj is IFactory)
            {
                return null;
            }

            if (obj is IMapTerritoryManager)
            {
                return null;
            }

            if (obj is IZonesManager || obj is IFactoryZone)
            {
                return null;
            }

            if (obj is IApparatesManager || obj is IFuelStation || obj is IFuelStationSection)
            {
                return null;
            }

            if(obj is ISubstance)
            {
                return null;
            }

            if (obj.getObjectCast<IIncident>() != null)
            {
                return null;
            }

            if (obj.getObjectCast<ISubstanceManager>() != null)
            {
                return null;
            }

            if (obj is IPeopleManager || obj is IPeopleZoneDistribution)
            {
                return null;
            }

            return obj;
        }
        public override void select()
        {
            if (!_isEnabled)
            {
                return;
            }

            base.select();

            // Without a transaction model select does nothing beyond base.select.
            var modelTransaction = _model as telrara.Model.ITransactionModel;
            if(modelTransaction != null)
            {
                // The transaction scope is disposed on every exit, including the early return
                // below.
                using (telrara.Model.CStartTransactionModel.Transaction(modelTransaction))
                {
                    // Events trees of every substance-bearing object under the factory are cleared
                    // before any copying, even if nothing is then duplicated.
                    var factory = _model.getFirstObject<IFactory>();
                    if(factory != null)
                    {
                        var objectWithSubstances = new List<IObjectWithSubstance>();
                        factory.getAllChildsCast(objectWithSubstances);
                        objectWithSubstances.ForEach(x=>x.ClearEventsTree());
                    }

                    IObject obj = getCurrentObject();
                    if (obj == null)
                    {
                        return;
                    }

                    var objects = new List<IObject>();
                    var gObj = obj as CGroupObject;
                    // Group members are filtered with castToParent; a single current object is
                    // taken without a second check.
                    if (gObj != null)
                    {
                        foreach (var o in gObj.getObjects())
                        {
                            var _obj = castToParent(o);
                            if (_obj != null)
                                objects.Add(o);
                        }
                    }
                    else
                    {
                        objects.Add(obj);
                    }


                    // Keeps only topmost objects: one whose ancestor is also in the list is left
                    // out, so with a parent P and its child C selected only P is cloned.
                    var objects2 = new List<IObject>();
                    bool updatePeopleManager = false;
                    foreach (var o in objects)
                    {
                        var needAddParent = true;
                        var parent = o.getParent();
                        while (parent != null)
                        {
                            if (objects.Find(i => parent == i) != null)
                            {
                                needAddParent = false;
                                break;
                            }
                            parent = parent.getParent();
                        }
                        if (needAddParent)
                        {
                            objects2.Add(o);
                        }
                    }

                    List<IObject> objects3 = new List<IObject>();
                    var copy_groups = new List<KeyValuePair<IPeopleGroup, IPeopleGroup>>();
                    foreach (var o in objects2)
                    {
                        // Set when any top object is a people group or a zone; it later triggers
                        // people-distribution validation and a list-changed message.
                        updatePeopleManager |= o is IPeopleGroup || o is IZone;

                        // Each object must implement ICloneable and clone to an IObject; originals
                        // and copies of people groups are paired so distribution properties can be
                        // copied across at the end.
                        var obj_copy = (o as ICloneable).Clone() as IObject;
                        if (o is IPeopleGroup peopleGroup)
                        {
                            copy_groups.Add(new KeyValuePair<IPeopleGroup, IPeopleGroup>(peopleGroup, obj_copy as IPeopleGroup));
                        }
                        obj_copy.UpdatePropertiesCondition(false);
                        UpdateUniqueNames(obj_copy);

                        // A copy of an object hanging on a flexible connection is attached to the
                        // connection's parent instead of the connection.
                        if (o.getParent() is IFlexibleConnection)
                        {
                            obj_copy.setParent(o.getParent().getParent());
                        }
                        else
                        {
                            obj_copy.setParent(o.getParent());
                        }
                        objects3.Add(obj_copy);
                    }

                    foreach (var item in objects3)
                    {
                        List<IObject> _objs = new List<IObject>();
                        item.getAllChilds(_objs);
                        _objs.Add(item);

                        // The offset is half the largest box width and height over all point and
                        // polyline entities of the copy and its descendants: sizes 10×4 and 6×8
                        // give a shift of (5, 4). With no entities the copy stays at the original
                        // position.
                        double xOffset = 0;
                        double yOffset = 0;
                        foreach (IObject obj_ in _objs)
                        {
                            IGraphicObject obj1 = obj_ as IGraphicObject;
                            if (obj1 != null)
                            {
                                Size3D size = null;
                                // Entities are updated before BoxSize is read.
                                obj1.UpdateEntities();
                                var pointObj = obj1 as IPointObject;
                                if (pointObj != null && pointObj.GetEntity() != null)
                                {
                                    size = pointObj.GetEntity().BoxSize;
                                }
                                else
                                {
                                    var polylineObj = obj1 as IPolylineObject;
                                    if (polylineObj != null && polylineObj.GetEntity() != null)
                                    {
                                        size = polylineObj.GetEntity().BoxSize;
                                    }
                                }
                                // Only the largest half-size per axis is kept, so the biggest
                                // entity sets the shift.
                                if (size != null)
                                {
                                    xOffset = Math.Max(xOffset, size.X / 2.0);
                                    yOffset = Math.Max(yOffset, size.Y / 2.0);
                                }
                            }
                        }
                        // The same translation moves every point location and polyline vertex in
                        // place, then each object's entities are updated.
                        var trform = new devDept.Geometry.Translation(xOffset, yOffset, 0);
                        foreach (IObject obj_ in _objs)
                        {
                            var pointObj = obj_ as IPointObject;
                            if (pointObj != null)
                            {
                                pointObj.Location.TransformBy(trform);
                                pointObj.UpdateEntities();
                            }else
                            {
                                var polylineObj = obj_ as IPolylineObject;
                                if (polylineObj != null)
                                {
                                    polylineObj.Vertices.ForEach(v => v.TransformBy(trform));
                                    polylineObj.UpdateEntities();
                                }
                            }
                        }

                        foreach (IObject obj_ in _objs)
                        {
                            IPipeline pipeline = obj_ as IPipeline;
                            if (pipeline != null)
                            {
                                // Moved pipelines are sent for correction, one query each.
                                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.CORRECT_PIPELINES, "Object", pipeline);
                            }
                        }
                    }

                    // Registers the full list of copies with the transaction model after all moves
                    // and corrections.
                    modelTransaction.SetMemento(objects3);

                    // At most one extra memento is registered, for the first copied people group,
                    // and its action re-runs people-distribution validation.
                    foreach (IObject o in objects3)
                    {
                        if (o is IPeopleGroup)
                        {
                            MementoPattern.CCaretaker caretaker = new MementoPattern.CCaretaker();
                            caretaker.Memento = new MementoPattern.CMemento(new MementoPattern.Commands.CActionCommand(() =>
                            {
                                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS);
                            }));
                            MessageBus.sendMessage(MessageDefinitions.RegisterMemento, caretaker);
                            break;
                        }
                    }

                    var groupObject = obj as CGroupObject;
                    if (groupObject != null)
                    {
                        // A selected group is refilled with the copies, and only the last
                        // addObject call passes true; otherwise the map switches to the single
                        // copy.
                        groupObject.clear();
                        foreach (var o in objects3)
                        {
                            groupObject.addObject(o, o == objects3[objects3.Count - 1]);
                        }
                    }else
                    {
                        MessageBus.sendQuery((int)telrara.Data.CQueryType.SWITCH_MAP_TO_SINGLE_MAP, "Object", objects3[0]);
                    }

                    MessageBus.sendMessage(MessageDefinitions.ObjectPropertyReloaded);
                    // Validation runs before the copied groups take over their originals' zone
                    // distribution properties.
                    if (updatePeopleManager)
                    {
                        MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS);
                    }
                    foreach (var copy_group in copy_groups)
                    {
                        copy_group.Value.CopyPeopleZoneDistributionProperties(copy_group.Key);
                    }

                    if(updatePeopleManager)
                    {
                        MessageBus.sendMessage(MessageDefinitions.ObjectListChanged, this);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the model's copy-parameter update to the object first and then to every
        /// descendant getAllChilds collects.
        /// </summary>
        private void UpdateUniqueNames(IObject obj)
        {
            var list = new List<IObject>();
            obj.getAllChilds(list);
            list.Insert(0, obj);
            foreach (var o in list)
            {
                _model.updateCopyObjectParameters(o);
            }
        }
    }
}
