/*
 * Deletes the model objects named by a query and records the deletion so it can be undone. execute
 * first resolves the target list (an object list, then a list of IDs, then a single object or
 * group) and drops substances from mixed selections. It offers replacements for substances that
 * apparatuses still use and can ask the user to confirm. It then moves outdoor installations out
 * of deleted pipelines. Inside an undo transaction it reparents surviving children and registers
 * mementos, and only then does removeObjects run. The nextCursorObject field carries the cursor
 * target chosen during resolution into SetCursorAfterObjectIsDeleted.
 */
using telrara.Executors;
using telrara.Objects;
using telrara.Properties;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.People;
using zennoren.Objects;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using zennoren.Controls.Dialogs;
using System;
using zennoren.BaseClasses;

namespace zennoren.Executors
{
    public class DeleteObjectExecutor : CExecutor
    {
        /// <summary>
        /// Set only when the query names a single object or group. The other paths leave the value
        /// from an earlier call in place, and SetCursorAfterObjectIsDeleted reads it afterwards.
        /// </summary>
        protected IObject nextCursorObject;

        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)telrara.Data.CQueryType.DELETE_OBJECT);
        }

        public override bool isCreatable() { return true; }
        public override void execute(IQuery query)
        {
            if (query == null)
                return;

            // Targets are looked up in order: "Objects", then "ObjectsIDs", then "Object". The
            // first that yields a list wins, and the first two paths skip the isCanBeDeleted
            // checks.
            List<IObject> objListToRemove = query.getParameter<List<IObject>>("Objects", null);

            if (objListToRemove == null)
            {
                var objIDsListToRemove = query.getParameter<List<string>>("ObjectsIDs", null);
                if (objIDsListToRemove != null)
                {
                    // IDs that resolve to no object are skipped. The list is created only on the
                    // first hit, so if no ID resolves it stays null and the single-object path is
                    // tried.
                    foreach (var objID in objIDsListToRemove)
                    {
                        var obj = _model.getObjectById(objID);
                        if (obj != null)
                        {
                            if (objListToRemove == null)
                                objListToRemove = new List<IObject>();
                            objListToRemove.Add(obj);
                        }
                    }
                }
            }

            if (objListToRemove == null)
            {
                IObject objToRemove = query.getParameter<IObject>("Object", null);

                if (objToRemove == null)
                    return;

                if (!objToRemove.isCanBeDeleted())
                    return;


                objListToRemove = new List<IObject>();

                // From a group, only members that pass both delete checks are taken.
                // nextCursorObject ends up as the parent of the last accepted member.
                if (objToRemove is CGroupObject group)
                {
                    foreach (var item in group.getObjects())
                    {
                        if (item.isCanBeDeleted() && item.isCanBeDeletedByUser())
                        {
                            objListToRemove.Add(item);
                            nextCursorObject = item.getParent();
                        }
                    }
                }
                else
                {
                    // The empty list is handed to message subscribers to fill. The first entry
                    // they add becomes the next cursor target; otherwise the deleted object's
                    // parent is used.
                    List<IObject> nextBrauzeCursorObject = new List<IObject>();
                    telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.GET_NEXT_BROWSE_TREE_CURSOR_OBJECT_WHEN_CURSOR_IS_DELETED, nextBrauzeCursorObject);
                    objListToRemove.Add(objToRemove);

                    nextCursorObject = objToRemove.getParent();
                    if (nextBrauzeCursorObject.Any())
                        nextCursorObject = nextBrauzeCursorObject[0];
                }
            }

            // Reached with an empty list when a group had no deletable members or the caller
            // passed an empty list.
            if (!objListToRemove.Any())
            {
                CDialogRunner.show(() => MessageBox.Show("Нет объектов для удаления", Resources.DeletingObjectHeader, MessageBoxButton.OK, MessageBoxImage.Asterisk));
                return;
            }
            // Substances are deleted only when the whole selection is substances. In a mixed
            // selection such as {pipeline, gas}, the gas is dropped and only the pipeline goes on.
            if (objListToRemove.Any(x => !(x is ISubstance)))
                if (objListToRemove.Any(x => x is ISubstance))
                    objListToRemove.RemoveAll(x => x is ISubstance);

            var deletingSubstances = objListToRemove.Where(x => x is ISubstance).Cast<ISubstance>().ToList();
            if (deletingSubstances.Any())
            {
                // The substance grid is refilled before any replacement dialog is shown.
                telrara.Buses.MessageBus.sendQuery(new CQuery((int)zennoren.Info.ZennoRenQueryCode.FILL_SUBSTANCE_GRID));
                // Candidates are the remaining substances, excluding every one being deleted,
                // sorted by name. The query is lazy and runs again each time it is enumerated.
                var orderedSubstances = _model.getFirstObject<IFactory>().getDirectChildCast<ISubstanceManager>()
                    .getChildsCast<ISubstance>().Except(deletingSubstances).OrderBy(s => s.SubstanceName);

                var issueApparates = _model.getFirstObject<IFactory>().getDirectChildCast<IApparatesManager>().getChildsCast<IObjectWithSetSubstance>();

                foreach (var substance in deletingSubstances)
                {
                    var apparates = issueApparates.Where(x => x.Substance == substance).ToList();

                    if (apparates.Any())
                    {
                        // A replacement must be in the same category as the deleted substance: gas
                        // for gas, liquid for liquid, dust for dust, solid for solid.
                        var allowedSubstance = orderedSubstances.Where(s => ((substance is IGas && s is IGas)
                            || (substance is ILiquid && s is ILiquid)
                            || (substance is IDust && s is IDust)
                            || (substance is ISolid && s is ISolid)));

                        // With no same-category substance left, the user is told the substance is
                        // in use. It is taken off the delete list, so it stays in the model.
                        if (!allowedSubstance.Any())
                        {
                            CDialogRunner.show(() => MessageBox.Show("Горючая нагрузка " + substance.SubstanceName + " используется в модели."
                                + Environment.NewLine + "Удаление невозможно.", "Удаление горючей нагрузки", MessageBoxButton.OK, MessageBoxImage.Stop));
                            objListToRemove.Remove(substance);
                            continue;
                        }

                        // If the user picks a replacement, every apparatus that used the substance
                        // is switched to it. Cancelling keeps the substance out of the delete
                        // list, and the other targets go on.
                        if (!CDialogRunner.ask(() =>
                        {
                        var replacingDialog = new SubstanceReplaceDialog(substance, allowedSubstance);
                        if (replacingDialog.ShowDialog() == true)
                        {
                            apparates.ForEach(app =>
                            {
                                app.Substance = replacingDialog.SelectedSubstance as IBurnableSubstance;
                            });
                            return true;
                        }
                        return false;
                        }, false))
                        {
                            objListToRemove.Remove(substance);
                        }
                    }
                }
            }

            // Every target may have been withdrawn by the substance checks above.
            if (!objListToRemove.Any())
                return;

            // Confirmation is asked only when the caller sets IsShowQueryDialog and at least one
            // target is not a substance. For targets A and B, the text is the prompt resource
            // followed by " A, B?".
            if (!objListToRemove.All(x => x is ISubstance) && query.getParameter<bool>("IsShowQueryDialog", false))
            {
                var caption = Resources.DeletingObjectHeader;
                var msg = new StringBuilder();
                msg.Append(Resources.DeletingObjectQuery);

                for (int i = 0; i < objListToRemove.Count; i++)
                {
                    if (i == 0)
                        msg.Append(" " + objListToRemove[i].getName());
                    else
                        msg.Append(", " + objListToRemove[i].getName());
                }

                msg.Append("?");

                if (!CDialogRunner.ask(() => MessageBox.Show(msg.ToString(),
                  caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes, true))
                    return;
            }
            // The apparatus manager receives the outdoor installations moved out of deleted
            // pipelines and connections below. It is null if the model has no factory.
            var apparatuses = _model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>();

            foreach (var obj in objListToRemove)
            {
                if (obj is IPipeline || obj is IFlexibleConnection)
                {
                    //Для удаляемого трубопровода и клапана нас интересует не только возможность изменения их родителя, 
                    //но и возможностьение изменения родителя дочерних ОКЭ
                    //И если у них есть свои дочерние ОКЭ, то менять родителя будем в любом случае
                    var outdoorInstChildElems = obj.getChildCast<IOutdoorInstallation>();
                    if (outdoorInstChildElems != null)
                        outdoorInstChildElems.setParent(apparatuses);
                }
                else if (obj is IOutdoorInstallation)
                {
                    //Для удаляемого ОКЭ так же может быть дочерний трубопровод или клапан, 
                    //которые будут удалены вместе с ОКЭ. 
                    var pipelineChilds = obj.getChildCast<IPipeline>();
                    if (pipelineChilds != null)
                    {
                        var outdoorInstOfOutdoorInstChildElems = pipelineChilds.getChildCast<IOutdoorInstallation>();
                        if (outdoorInstOfOutdoorInstChildElems != null)
                            outdoorInstOfOutdoorInstChildElems.setParent(apparatuses);
                    }
                }
            }

            // Undo records are written only when IsLockUndo is not set and the model supports
            // transactions. removeObjects below runs in either case, outside this block.
            if (!query.getParameter<bool>("IsLockUndo", false) && _model is telrara.Model.ITransactionModel model)
            {
                using (telrara.Model.CStartTransactionModel.Transaction(model))
                {
                    // The returned collection is the set the reparenting and the undo records
                    // below work on, while removeObjects later gets the original list.
                    var objsToReturn = _model.GetRemovingObjects(objListToRemove);
                    _model.getObjectsLinkPropertyLinks(objsToReturn);
                    List<IObject> parentableChilds = new List<IObject>();
                    foreach (var obj in objsToReturn)
                    {
                        List<IObject> childs = new List<IObject>();
                        obj.getAllChilds(childs);
                        foreach (var child in childs)
                        {
                            // Collects descendants that are not themselves in the removed set, so
                            // they can be moved elsewhere.
                            if (!objsToReturn.Contains(child))
                                parentableChilds.Add(child);
                        }
                    }
                    foreach (var child in parentableChilds)
                    {
                        var tempParent = child.getParent();
                        // Walks up to the nearest ancestor that is not being removed. For C above
                        // A above B with only A removed, B moves under C. With no such ancestor,
                        // the child is left as it is.
                        while (tempParent != null && objsToReturn.Contains(tempParent))
                            tempParent = tempParent.getParent();
                        if (tempParent != null)
                        {
                            // The reparent memento is built and registered before setParent, so it
                            // is created while the child still has its old parent.
                            MementoPattern.ICaretaker objectReparentCaretaker = new MementoPattern.CCaretaker();
                            objectReparentCaretaker.Memento = new MementoPattern.CMemento(
                                new MementoPattern.Commands.CObjectReparentCommand(child));

                            telrara.Buses.MessageBus.sendMessage(
                                telrara.Buses.MessageDefinitions.RegisterMemento, objectReparentCaretaker);

                            child.setParent(tempParent);
                        }
                    }
                    {
                        // One memento covers the whole removed set.
                        MementoPattern.ICaretaker removeCaretaker = new MementoPattern.CCaretaker();
                        removeCaretaker.Memento = new MementoPattern.CMemento(
                            new MementoPattern.Commands.CCreateObjectCommand(objsToReturn));

                        telrara.Buses.MessageBus.sendMessage(
                            telrara.Buses.MessageDefinitions.RegisterMemento, removeCaretaker);

                        foreach (var removedObject in objsToReturn)
                        {
                            // The break means at most one people-recalculation memento is
                            // registered, however many people groups are removed.
                            if (removedObject is IPeopleGroup)
                            {
                                MementoPattern.ICaretaker recalcHumansCaretaker = new MementoPattern.CCaretaker();
                                recalcHumansCaretaker.Memento = new MementoPattern.CMemento(
                                    new MementoPattern.Commands.CActionCommand(
                                        () => telrara.Buses.MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.UPDATE_PEOPLE_CALCULATION_ONLY)));

                                telrara.Buses.MessageBus.sendMessage(
                                    telrara.Buses.MessageDefinitions.RegisterMemento, recalcHumansCaretaker);
                                break;
                            }
                        }
                    }
                }
            }

            _model.removeObjects(objListToRemove);

            // The cursor moves only when the caller asks for it, using the target chosen while the
            // list was resolved.
            if (query.getParameter<bool>("IsChangeCursorAfterDeleting", false))
                SetCursorAfterObjectIsDeleted();
        }

        /// <summary>
        /// Переход к другому объекту после удаления
        /// </summary>
        protected virtual void SetCursorAfterObjectIsDeleted()
        {
            // Prefers the first child of the saved target, but a substance in first place gives
            // way to the second child. Children [gas, tank] give tank, while [gas] alone leaves
            // the cursor on the target itself.
            if (nextCursorObject != null)
            {
                IObject objForCursor = null;
                var childs = nextCursorObject.getChildsCast<IObject>();
                if (childs.Any())
                {
                    objForCursor = childs[0];

                    if (objForCursor is ISubstance)
                        objForCursor = childs.Count > 1 ? childs[1] : null;
                }

                if (objForCursor == null)
                {
                    _model.Cursor.Object = nextCursorObject;
                    return;
                }
                else
                {
                    _model.Cursor.Object = nextCursorObject = objForCursor;
                    return;
                }
            }

            // With no saved target, the cursor goes to the model's first object, or to null when
            // the model has none.
            var cnt = _model.getAllObjects();
            if (cnt != null && cnt.Any())
                nextCursorObject = cnt.First();
            _model.Cursor.Object = nextCursorObject;
        }
    }
}
