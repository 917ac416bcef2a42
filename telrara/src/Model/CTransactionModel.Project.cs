using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Buses;
using telrara.Executors;
using telrara.Info;
using telrara.Objects;
using telrara.Project;

namespace telrara.Model
{
    /// <summary> The project file of the model (save, open, new), the cascade of link deletions, and copies of objects. </summary>
    public partial class CTransactionModel
    {
        /// <summary> Writes every object of the model to the file (CProjectFile); the project then is that file and unchanged. </summary>
        public virtual void saveProject(string fileName)
        {
            MessageBus.sendMessage(MessageDefinitions.ProjectSaving, fileName);
            CProjectFile.save(getAllObjects(), fileName);
            ParameterBus.setParameter("ProjectFileName", fileName);
            ParameterBus.setParameter("ProjectName", System.IO.Path.GetFileNameWithoutExtension(fileName));
            ParameterBus.setParameter("IsModelChanged", false);
        }

        /// <summary>
        /// Replaces the model's objects by those of the file: each is created by the factory (so it is
        /// initialised), put under its parent with its id, then the saved property values are read in
        /// with change notification off; then executeAfterLoad().
        /// </summary>
        public virtual void openProject(string fileName)
        {
            var records = CProjectFile.read(fileName);
            PauseTimeAutoSaveProject();
            try
            {
                clearModel();
                var factory = new CObjectFactory { Model = this };
                factory.initialize();
                var created = new Dictionary<string, IObject>();
                var loaded = new List<KeyValuePair<IObject, CProjectFile.Record>>();
                foreach (var record in records)
                {
                    IObject parent = null;
                    if (!string.IsNullOrEmpty(record.ParentId) && !created.TryGetValue(record.ParentId, out parent))
                        continue;
                    var obj = factory.createObject(new CCreateObjectArgs { ClassName = record.ClassName });
                    if (obj == null)
                        continue;
                    obj.IsChangeNotificationEnabled = false;
                    (obj as CObject)?.setId(record.Id);
                    created[record.Id] = obj;
                    if (parent != null)
                        obj.setParent(parent);
                    else
                        addObject(obj);
                    loaded.Add(new KeyValuePair<IObject, CProjectFile.Record>(obj, record));
                }
                foreach (var pair in loaded)
                    foreach (var value in pair.Value.Properties)
                        readValue(pair.Key, value.Key, value.Value);
                foreach (var pair in loaded)
                    pair.Key.IsChangeNotificationEnabled = true;
                ParameterBus.setParameter("ProjectFileName", fileName);
                ParameterBus.setParameter("ProjectName", System.IO.Path.GetFileNameWithoutExtension(fileName));
                executeAfterLoad();
                Cursor.Object = getAllObjects().FirstOrDefault(o => o.isDefaultSelectedObject());
                clearUndo();
                ParameterBus.setParameter("IsModelChanged", false);
            }
            finally
            {
                ResumeTimeAutoSaveProject();
            }
            MessageBus.sendMessage(MessageDefinitions.ProjectLoaded, fileName);
            MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
        }

        /// <summary> Sets a saved value; a value that cannot be read is logged and the property keeps its default. </summary>
        private static void readValue(IObject obj, string name, string text)
        {
            var property = obj.getProperty(name);
            try
            {
                if (property == null || property.parse(text))
                    return;
            }
            catch (Exception ex)
            {
                LogBus.addRecord(MessagePriority.Warning, ex.Message);
            }
            LogBus.addRecord(MessagePriority.Warning, string.Format("{0} ({1}): the saved value of {2} was not read", obj.getName(), obj.getId(), name));
        }

        /// <summary> Empties the model: a new project without a file. </summary>
        public virtual void newProject()
        {
            clearModel();
            clearUndo();
            ParameterBus.setParameter("ProjectFileName", string.Empty);
            ParameterBus.setParameter("ProjectName", null);
            ParameterBus.setParameter("IsModelChanged", false);
            MessageBus.sendMessage(MessageDefinitions.ProjectLoaded, string.Empty);
            MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
        }

        private void clearModel()
        {
            Cursor.Object = null;
            List<IObject> old;
            lock (_objects)
            {
                old = _objects.ToList();
                _objects.Clear();
                _idCache.Clear();
            }
            foreach (var obj in old)
                obj.Destroy();
            clearUndo();
        }

        /// <summary> Runs every object's afterLoad() once the project is read. </summary>
        public virtual void executeAfterLoad()
        {
            foreach (var obj in getAllObjects())
                obj.afterLoad();
        }

        /// <summary>
        /// Adds to the list, with their descendants, until nothing more is added: the owners of link
        /// properties (isRemoveOwnerWithLinkedObject) whose linked object is in the list, and the
        /// linked objects of links (IsRemoveLinkedObject) whose owner is in the list.
        /// </summary>
        public void getObjectsLinkPropertyLinks(List<IObject> objects)
        {
            bool added;
            do
            {
                added = false;
                foreach (var owner in getAllObjects())
                    foreach (var link in owner.getProperties().OfType<CLinkProperty>())
                    {
                        var linked = link.getValue();
                        if (linked == null || !containsObject(linked))
                            continue;
                        if (link.isRemoveOwnerWithLinkedObject && objects.Contains(linked) && !objects.Contains(owner))
                            added |= addWithChilds(objects, owner);
                        else if (link.IsRemoveLinkedObject && objects.Contains(owner) && !objects.Contains(linked))
                            added |= addWithChilds(objects, linked);
                    }
            }
            while (added);
        }

        private static bool addWithChilds(List<IObject> objects, IObject obj)
        {
            var subtree = new List<IObject> { obj };
            obj.getAllChilds(subtree);
            objects.AddRange(subtree.Where(o => !objects.Contains(o)));
            return true;
        }

        /// <summary> Prepares a copy (Clone) for the model: a new id if its id is taken, the next free name index, and registration. </summary>
        public void updateCopyObjectParameters(IObject obj)
        {
            if (obj is CObject copy)
            {
                var taken = getObjectById(copy.getId());
                if (taken != null && taken != copy)
                    copy.setId(System.Guid.NewGuid().ToString("N"));
                copy.Model = this;
                copy.updateNameIndex();
            }
            addObject(obj);
        }
    }
}
