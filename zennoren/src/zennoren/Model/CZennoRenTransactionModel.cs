using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;
using telrara.Buses;
using zennoren.Objects;
using zennoren.Info;

namespace zennoren.Model
{
    /// <summary>
    /// Transaction model that, after undo/redo or load, refreshes changed objects and gathers every
    /// substance under the factory's single substance manager.
    /// </summary>
    public class CZennoRenTransactionModel : CTransactionModel
    {
        /// <summary>
        /// Geometry is refreshed and risk areas re-queried per object before the base call, so
        /// listeners of the final change event see updated state.
        /// </summary>
        public override void AfterSetMemento(List<IObject> changed_objects)
        {
            foreach (var el in changed_objects)
            {
                if (el is IGraphicObject graphObj) graphObj.OnGeometryChange();
                MessageBus.sendQuery((int)ZennoRenQueryCode.GET_RISK_AREA_OF_INFLUENCE, "Object", el);
            }
            // Temporary entities are cleared by both request and response messages; only the first
            // changed object is reported afterwards, and an empty list sends no change event.
            MessageBus.sendMessage((int)ZennoRenMessageCode.DELETE_TEMP_ENTITY);
            MessageBus.sendMessage((int)ZennoRenMessageCode.TEMP_ENTITY_DELETED);
            base.AfterSetMemento(changed_objects);
            if (changed_objects.Count > 0)
            {
                MessageBus.sendMessage(MessageDefinitions.ObjectPropertyChanged, changed_objects[0]);
            }
        }

        public override void executeAfterLoad()
        {
            // Substances are merged into the manager before the base load step runs.
            MoveSubstancesToSubstanceManager();
            // The default objects come first: the factory's afterLoad moves an old map into the map territory manager.
            MessageBus.sendQuery((int)ZennoRenQueryCode.CHECK_DEFAULT_OBJECTS);
            base.executeAfterLoad();
        }

        /// <summary> After a project is opened, its substances missing from the substance databases are offered for copying. </summary>
        public override void openProject(string fileName)
        {
            base.openProject(fileName);
            MessageBus.sendMessage((int)ZennoRenMessageCode.CHECK_EXISTANCE_OF_SUBSTANCE_IN_PROJECT_AND_DB);
        }

        /// <summary>
        /// A new project holds the factory with the managers that the add-object instruments take as
        /// parents, and the default objects; it starts unchanged and with nothing to undo.
        /// </summary>
        public override void newProject()
        {
            base.newProject();
            var factory = Utils.CreateObject("CFactory", null);
            foreach (var manager in new[] { "CZonesManager", "CApparatesManager", "CSubstanceManager", "CPeopleManager", "CResultsManager" })
                Utils.CreateObject(manager, factory);
            MessageBus.sendQuery((int)ZennoRenQueryCode.CHECK_DEFAULT_OBJECTS);
            Cursor.Object = factory;
            clearUndo();
            ParameterBus.setParameter("IsModelChanged", false);
            MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
        }
        #region Work with SubstanceManager
        private void MoveSubstancesToSubstanceManager()
        {
            var factory = getFirstObject<IFactory>();
            var manager = factory?.getDirectChildCast<ISubstanceManager>();
            // Without a factory or a substance manager the model is left untouched.
            if (manager == null) return;

            //Ищем вещества, которые не лежат в подменеджере
            var substances = getObjectsCast<ISubstance>().Where(s => s.getParent() != manager);
            if (substances.Any())
            {
                // Reparenting below marks the model as changed, so the flag is read first and
                // written back at the end; loading alone does not leave the model dirty.
                bool isModelChanged = ParameterBus.getParameter("IsModelChanged", false); //Надо правильно сохранить флаг, т.к он будет изменён при перемещении
                var managerSubstancesList = manager.getChildsCast<ISubstance>();
                foreach (var substance in substances)
                {
                    var parent = substance.getParent();
                    //У вещества может не быть родителя. Тогда это вещество не используется в модели. Его просто удаляем
                    if (parent == null || !(parent is IObjectWithSetSubstance))
                    {
                        substance.Destroy();
                        _objects.Remove(substance);
                        continue;
                    }

                    //Ищем вещество с таким именем в SubstanceManager
                    var exist_substance = managerSubstancesList.Find
                    (
                        s => s.SubstanceName.Equals(substance.SubstanceName)
                    );
                    if (exist_substance != null)
                    {
                        var obj = parent as IObjectWithSetSubstance;
                        if (obj != null)
                        {
                            // Notifications are off while swapping so the swap raises no change
                            // events; the previous state is restored, not forced on.
                            bool primaryState = obj.IsChangeNotificationEnabled;
                            obj.IsChangeNotificationEnabled = false;
                            obj.Substance = exist_substance as IBurnableSubstance;
                            substance.setParent(null);
                            obj.IsChangeNotificationEnabled = primaryState;

                            substance.Destroy();
                            _objects.Remove(substance);
                        }
                    }
                    else //Перемещаем вещество в SubstanceManager
                    {
                        bool primaryState = parent.IsChangeNotificationEnabled;
                        parent.IsChangeNotificationEnabled = false;
                        substance.setParent(manager);
                        parent.IsChangeNotificationEnabled = primaryState;
                        // Added to the local list so later substances with the same name reuse
                        // this one.
                        managerSubstancesList.Add(substance);
                    }
                }
                ParameterBus.setParameter("IsModelChanged", isModelChanged);
            }
        }
        #endregion
    }
}
