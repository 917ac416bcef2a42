/*
 * Keeps the model's object list under a lock, with an id cache, delete protection and the undo and
 * redo stacks of memento groups. Records arrive through SetMemento, called directly or through the
 * RegisterMemento message, and collect in the open transaction. beginTransaction and
 * endTransaction nest by a depth counter, and only the outermost end pushes the group. Undo and
 * Redo move one group between the two stacks and set a replay flag so that records made while
 * restoring are not kept again. A timer, paused by a counter while a project loads, runs autoSave
 * through ThreadHelper.RunInMainThreadWait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MementoPattern;
using MementoPattern.Commands;
using telrara.Buses;
using telrara.Helpers;
using telrara.Objects;

namespace telrara.Model
{
    /// <summary>
    /// The model with undo and redo. Changes are recorded as mementos, grouped by the open
    /// transaction; each undo or redo replays one group. The project is saved every N minutes when
    /// it has a file and has changed.
    /// </summary>
    public partial class CTransactionModel : ITransactionModel
    {
        /// <summary>
        /// Every access locks on the list itself, and the getters return copies so callers can walk
        /// them without the lock.
        /// </summary>
        protected List<IObject> _objects = new List<IObject>();
        /// <summary>
        /// Used by getObjectByIdCached; an entry counts only while its object is still in _objects,
        /// so removing objects needs no cache cleanup.
        /// </summary>
        private readonly Dictionary<string, IObject> _idCache = new Dictionary<string, IObject>();
        /// <summary>
        /// Each entry is one undo step holding all caretakers of one transaction in recording
        /// order; the last entry is undone next.
        /// </summary>
        private readonly List<List<ICaretaker>> _undo = new List<List<ICaretaker>>();
        private readonly List<List<ICaretaker>> _redo = new List<List<ICaretaker>>();
        /// <summary>
        /// Objects that GetRemovingObjects skips while an ObjectsDeleteProtect scope is open.
        /// </summary>
        private readonly HashSet<IObject> _deleteProtected = new HashSet<IObject>();
        /// <summary>
        /// Not null only between the outermost beginTransaction and its endTransaction.
        /// </summary>
        private List<ICaretaker> _transaction;
        private int _transactionDepth;
        /// <summary>
        /// True while a group is restored, so SetMemento drops the records that the restore itself
        /// produces.
        /// </summary>
        private bool _isReplaying;
        private System.Timers.Timer _autoSaveTimer;
        /// <summary>
        /// Count of open PauseTimeAutoSaveProject calls; the timer runs only at zero.
        /// </summary>
        private int _autoSavePauses;

        public CTransactionModel()
        {
            MessageBus.subscribeToMessage(MessageDefinitions.RegisterMemento, arg => SetMemento(arg as ICaretaker));
            MessageBus.subscribeToMessage(MessageDefinitions.SetCursorObject, arg => Cursor.Object = arg as IObject);
            // A property change of one of its objects changes the project, also where no undo record is kept.
            MessageBus.subscribeToMessage(MessageDefinitions.PropertyValueChanged, arg =>
            {
                // Changes to properties of objects belonging to another model are ignored.
                if ((arg as IProperty)?.LinkedObject?.Model == this)
                    setModelChanged();
            });
        }

        public CCursor Cursor { get; } = new CCursor();

        #region Objects
        public T getFirstObject<T>() where T : class
        {
            lock (_objects)
                return _objects.OfType<T>().FirstOrDefault();
        }

        public IObject getFirstObject(string className)
        {
            // Compares the runtime type's short name exactly, so an object of a derived class does
            // not match its base class's name.
            lock (_objects)
                return _objects.FirstOrDefault(o => o.GetType().Name == className);
        }

        public List<T> getObjectsCast<T>()
        {
            lock (_objects)
                return _objects.OfType<T>().ToList();
        }

        public List<IObject> getAllObjects()
        {
            lock (_objects)
                return _objects.ToList();
        }

        public List<IObject> getObjectsByClassNames(List<string> classNames)
        {
            lock (_objects)
                return _objects.Where(o => classNames.Contains(o.GetType().Name)).ToList();
        }

        /// <summary>
        /// A linear scan; the result is null when no object has the id.
        /// </summary>
        public IObject getObjectById(string id)
        {
            lock (_objects)
                return _objects.FirstOrDefault(o => o.getId() == id);
        }

        public IObject getObjectByIdCached(string id)
        {
            lock (_objects)
            {
                // A cached object that has left the model is not returned; the lookup falls back
                // to a scan and the entry is refreshed.
                if (_idCache.TryGetValue(id, out var obj) && _objects.Contains(obj))
                    return obj;
                obj = getObjectById(id);
                // Misses are not cached, so an id that appears later is found on the next call.
                if (obj != null)
                    _idCache[id] = obj;
                return obj;
            }
        }

        public bool containsObject(IObject obj)
        {
            lock (_objects)
                return _objects.Contains(obj);
        }

        /// <summary> Adds the object and its descendants that are not in the model yet. </summary>
        public virtual void addObject(IObject obj)
        {
            var all = new List<IObject> { obj };
            obj.getAllChilds(all);
            lock (_objects)
                foreach (var o in all)
                    if (!_objects.Contains(o))
                    {
                        o.Model = this;
                        _objects.Add(o);
                    }
        }

        /// <summary> The objects, all their descendants, and what their beforeRemove() adds (with its descendants). </summary>
        public List<IObject> GetRemovingObjects(List<IObject> objects)
        {
            var result = new List<IObject>();
            var pending = new List<IObject>(objects);
            // pending grows while it is walked, because beforeRemove can add objects, so an index
            // loop is used instead of foreach, which would throw on the change.
            for (int i = 0; i < pending.Count; i++)
            {
                var all = new List<IObject> { pending[i] };
                pending[i].getAllChilds(all);
                // Delete-protected objects are left out, but each of their descendants is still
                // checked on its own.
                foreach (var obj in all.Where(o => !result.Contains(o) && !isDeleteProtected(o)).ToList())
                {
                    result.Add(obj);
                    var added = new List<IObject>();
                    // Objects named by beforeRemove join pending, and their own subtrees are
                    // collected later in the loop.
                    obj.beforeRemove(added);
                    pending.AddRange(added);
                }
            }
            return result;
        }

        /// <summary> Removes the objects (not protected ones) with their descendants, detached from their parents. </summary>
        public virtual void removeObjects(List<IObject> objects)
        {
            var removing = GetRemovingObjects(objects);
            // Only the roots of the removed set are detached; for example, removing A with child B
            // detaches A, and B keeps its link to A.
            foreach (var obj in removing)
                if (obj.getParent() == null || !removing.Contains(obj.getParent()))
                    obj.setParent(null);
            lock (_objects)
                foreach (var obj in removing)
                    _objects.Remove(obj);
            // Destroy runs after the objects have left the list, so lookups on this model no
            // longer find them.
            foreach (var obj in removing)
                obj.Destroy();
            // The cursor is cleared when it pointed at a removed object; CCursor ignores this
            // while it is locked.
            if (removing.Contains(Cursor.Object))
                Cursor.Object = null;
            setModelChanged();
            MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
        }

        /// <summary>
        /// Disposing the result lifts the protection, and null input protects nothing. Protection
        /// is a set, not a count, so disposing any scope unprotects its objects even when another
        /// open scope also listed them.
        /// </summary>
        public IDisposable ObjectsDeleteProtect(IEnumerable<IObject> objects)
        {
            var list = objects?.Where(o => o != null).ToList() ?? new List<IObject>();
            lock (_deleteProtected)
                foreach (var o in list)
                    _deleteProtected.Add(o);
            return new CDisposableAction(() =>
            {
                lock (_deleteProtected)
                    foreach (var o in list)
                        _deleteProtected.Remove(o);
            });
        }

        public bool isDeleteProtected(IObject obj)
        {
            lock (_deleteProtected)
                return _deleteProtected.Contains(obj);
        }
        #endregion

        #region Undo / redo
        public void beginTransaction()
        {
            // Only the outermost begin opens a group. For example, after two begins and one end
            // the group stays open.
            if (_transactionDepth++ == 0)
                _transaction = new List<ICaretaker>();
        }

        public void endTransaction()
        {
            // An end without a matching begin is ignored, and inner ends only lower the depth.
            if (_transactionDepth == 0 || --_transactionDepth > 0)
                return;
            var transaction = _transaction;
            _transaction = null;
            // An empty transaction adds no undo step and leaves the redo stack as it is.
            if (transaction.Count > 0)
                pushUndo(transaction);
        }

        public void SetMemento(ICaretaker caretaker)
        {
            // Records made during Undo or Redo are dropped, as are caretakers without a memento.
            if (caretaker?.Memento == null || _isReplaying)
                return;
            if (_transaction != null)
                _transaction.Add(caretaker);
            else
                pushUndo(new List<ICaretaker> { caretaker });
        }

        public void SetMemento(List<IObject> createdObjects)
        {
            // The command records the objects' current parents, so undo removes the objects and
            // redo puts them back under those parents.
            SetMemento(new CCaretaker { Memento = new CMemento(new CCreateObjectCommand(createdObjects)) });
        }

        private void pushUndo(List<ICaretaker> group)
        {
            _undo.Add(group);
            // A new change discards everything that could have been redone.
            _redo.Clear();
            setModelChanged();
            MessageBus.sendMessage(MessageDefinitions.ModelChanged);
        }

        public bool Undo()
        {
            return replay(_undo, _redo, true);
        }

        public bool Redo()
        {
            return replay(_redo, _undo, false);
        }

        private bool replay(List<List<ICaretaker>> from, List<List<ICaretaker>> to, bool isUndo)
        {
            if (from.Count == 0)
                return false;
            var group = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            var changed = new List<IObject>();
            _isReplaying = true;
            try
            {
                // Undo restores a group's records last to first and redo first to last; for
                // example, records A then B undo as B, A and redo as A, B.
                var ordered = isUndo ? Enumerable.Reverse(group) : group;
                foreach (var caretaker in ordered)
                    foreach (var obj in caretaker.Memento.restore())
                        if (!changed.Contains(obj))
                            changed.Add(obj);
            }
            finally
            {
                _isReplaying = false;
            }
            to.Add(group);
            setModelChanged();
            AfterSetMemento(changed);
            MessageBus.sendMessage(MessageDefinitions.ModelChanged);
            return true;
        }

        public List<string> GetUndoCommandNames()
        {
            return commandNames(_undo);
        }

        public List<string> GetRedoCommandNames()
        {
            return commandNames(_redo);
        }

        private static List<string> commandNames(List<List<ICaretaker>> stack)
        {
            // Lists the newest step first. Each step is named by joining its non-empty record
            // names, so a step made only of action commands yields an empty string.
            return Enumerable.Reverse(stack).Select(g => string.Join(", ", g.Select(c => c.Memento.Name).Where(n => !string.IsNullOrEmpty(n)))).ToList();
        }

        /// <summary> Runs after an undo or redo with the objects it changed. </summary>
        public virtual void AfterSetMemento(List<IObject> changed_objects)
        {
            // Each changed object gets ObjectPropertyReloaded, then a single ObjectListChanged
            // covers objects that were created or removed.
            foreach (var obj in changed_objects)
                MessageBus.sendMessage(MessageDefinitions.ObjectPropertyReloaded, obj);
            MessageBus.sendMessage(MessageDefinitions.ObjectListChanged);
        }

        protected void clearUndo()
        {
            _undo.Clear();
            _redo.Clear();
        }
        #endregion

        /// <summary>
        /// Static: the changed flag is one ParameterBus setting shared by every model.
        /// </summary>
        protected static void setModelChanged()
        {
            ParameterBus.setParameter("IsModelChanged", true);
        }

        #region Auto-save
        /// <summary> Saves the project every given number of minutes; 0 turns auto-save off. </summary>
        public void SetTimeAutoSaveProject(int minutes)
        {
            // The previous timer is disposed first, so repeated calls do not leave two timers
            // running.
            _autoSaveTimer?.Dispose();
            _autoSaveTimer = null;
            if (minutes <= 0)
                return;
            // Converts minutes to milliseconds, so 5 gives 300000; AutoReset makes the timer
            // repeat.
            _autoSaveTimer = new System.Timers.Timer(minutes * 60000.0) { AutoReset = true };
            // System.Timers.Timer raises Elapsed on a pool thread, so the save is handed to
            // ThreadHelper.RunInMainThreadWait.
            _autoSaveTimer.Elapsed += (s, e) => ThreadHelper.RunInMainThreadWait(autoSave);
            // A timer created during a pause stays off until the last resume.
            _autoSaveTimer.Enabled = _autoSavePauses == 0;
        }

        /// <summary>
        /// 0 when auto-save is off.
        /// </summary>
        public double AutoSaveIntervalMilliseconds => _autoSaveTimer?.Interval ?? 0;

        public void PauseTimeAutoSaveProject()
        {
            _autoSavePauses++;
            if (_autoSaveTimer != null)
                _autoSaveTimer.Enabled = false;
        }

        public void ResumeTimeAutoSaveProject()
        {
            // Extra resumes are ignored, so the count never drops below zero.
            if (_autoSavePauses > 0)
                _autoSavePauses--;
            if (_autoSaveTimer != null && _autoSavePauses == 0)
                _autoSaveTimer.Enabled = true;
        }

        /// <summary> Saves the project to its file when it has one and has changed since the last save. </summary>
        public void autoSave()
        {
            var fileName = ParameterBus.getParameter("ProjectFileName", string.Empty);
            // The pause is checked again because a tick may already be queued when a pause begins;
            // with no file or no change, nothing is saved.
            if (_autoSavePauses == 0 && !string.IsNullOrEmpty(fileName) && ParameterBus.getParameter("IsModelChanged", false))
                saveProject(fileName);
        }
        #endregion
    }
}
