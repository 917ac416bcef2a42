using System.Collections.Generic;
using System.Linq;

namespace telrara.Objects
{
    /// <summary>
    /// Several selected objects shown as one: its properties are those that all members have
    /// (rebuilt by Update()), and an edit of one of them goes to every member.
    /// </summary>
    public class CGroupObject : CObject
    {
        private readonly List<IObject> _objects = new List<IObject>();

        public CGroupObject()
        {
            IsNameIndexEnabled = false;
        }

        public CGroupObject(IEnumerable<IObject> objects) : this()
        {
            foreach (var obj in objects)
                addObject(obj, false);
            Update();
        }

        public IObject[] getObjects()
        {
            return _objects.ToArray();
        }

        public void addObject(IObject obj, bool isUpdate = true)
        {
            if (obj != null && obj != this && !_objects.Contains(obj))
                _objects.Add(obj);
            if (isUpdate)
                Update();
        }

        public void removeObject(IObject obj)
        {
            _objects.Remove(obj);
            Update();
        }

        public void clear()
        {
            _objects.Clear();
            Update();
        }

        /// <summary> Rebuilds the group's properties: one for each property that every member has with the same type. </summary>
        public void Update()
        {
            foreach (var property in getProperties())
                removeProperty(property.Name);
            if (_objects.Count == 0)
                return;
            foreach (var property in _objects[0].getProperties())
            {
                if (!property.IsVisibleForGroupObject)
                    continue;
                var members = _objects.Select(o => o.getProperty(property.Name)).ToList();
                if (members.All(m => m != null && m.GetType() == property.GetType() && m.IsVisibleForGroupObject))
                    addProperty(property.createGroupProperty(this, members));
            }
        }

        public override string getName()
        {
            return _objects.Count == 1 ? _objects[0].getName() : "Группа объектов (" + _objects.Count + ")";
        }

        public override string getDefaultName()
        {
            return "Группа объектов";
        }

        public override bool isCanBeDeleted()
        {
            return _objects.Any(o => o.isCanBeDeleted());
        }

        public override bool isCanBeDeletedByUser()
        {
            return _objects.Any(o => o.isCanBeDeletedByUser());
        }
    }
}
