using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using telrara.Model;

namespace telrara.Objects
{
    /// <summary>
    /// The base of every model object. initialize() declares its properties (addProperty); the
    /// object sits in a tree (parent, children), and joining a parent that belongs to a model
    /// registers it in that model. Clone() copies it with its children: a new object of the same
    /// class, initialised, with the property values copied and a new id.
    /// </summary>
    public abstract class CObject : IObject, ICloneable
    {
        private static int _lastNumericId;

        private string _id = Guid.NewGuid().ToString("N");
        private int _numericId = Interlocked.Increment(ref _lastNumericId);
        private readonly List<IProperty> _properties = new List<IProperty>();
        private List<IObject> _childs = new List<IObject>();
        private bool _isCanBeDeletedByUser = true;
        protected string _name;
        protected IObject _parent;
        protected ITransactionModel _model;

        public ITransactionModel Model
        {
            get => _model;
            set => _model = value;
        }

        public bool IsChangeNotificationEnabled { get; set; } = true;
        /// <summary> New objects are named "default name N". </summary>
        public bool IsNameIndexEnabled { get; set; } = true;
        public virtual bool IsTreeNodeExpandByDefault => false;

        /// <summary> Whether views show the object. </summary>
        public virtual bool isVisible()
        {
            return true;
        }

        /// <summary> The object that becomes current when a project is opened. </summary>
        public virtual bool isDefaultSelectedObject()
        {
            return false;
        }

        #region Identity and name
        public string getId()
        {
            return _id;
        }

        public void setId(string id)
        {
            _id = id;
        }

        public virtual string getName()
        {
            return _name ?? string.Empty;
        }

        public void setName(string name)
        {
            if (getProperty("Name") != null)
                setPropertyValue("Name", name);
            else
                _name = name;
        }

        public string Name
        {
            get => getName();
            set => setName(value);
        }

        public virtual string getDefaultName()
        {
            return GetType().Name;
        }

        /// <summary> With IsNameIndexEnabled, names the object "default name N" with the next N free among the model's objects of its class. </summary>
        public void updateNameIndex()
        {
            if (!IsNameIndexEnabled)
                return;
            var baseName = getDefaultName();
            var pattern = new Regex("^" + Regex.Escape(baseName) + " (\\d+)$");
            int max = 0;
            var others = _model?.getAllObjects() ?? new List<IObject>();
            foreach (var other in others)
                if (other != this && other.GetType() == GetType())
                {
                    var match = pattern.Match(other.getName());
                    if (match.Success && int.TryParse(match.Groups[1].Value, out var n))
                        max = Math.Max(max, n);
                }
            var name = getName();
            var own = pattern.Match(name);
            if (own.Success && !others.Any(o => o != this && o.GetType() == GetType() && o.getName() == name))
                return;
            setName(baseName + " " + (max + 1));
        }

        public override string ToString()
        {
            return getName();
        }
        #endregion

        #region Life
        /// <summary> Declares the properties; subclasses call base.initialize() first. </summary>
        public virtual void initialize()
        {
            if (string.IsNullOrEmpty(_name))
                _name = getDefaultName();
            addProperty(new CStringProperty("Name", this, nameof(_name)) { DisplayName = telrara.Properties.Resources.Name, Category = "00_Identification", Order = -1000 });
            addProperty(new CIntProperty("NumericID", this, nameof(_numericId))
            {
                DisplayName = "ID",
                Category = "00_Identification",
                Order = -999,
                IsReadOnly = true,
                IsSerializable = false
            });
        }

        public virtual bool isCreatable()
        {
            return false;
        }

        /// <summary> The parent this object takes when created while obj is current: by default obj itself. </summary>
        public virtual IObject castToParent(IObject obj = null)
        {
            return obj;
        }

        public virtual bool isCanBeDeleted()
        {
            return true;
        }

        public virtual bool isCanBeDeletedByUser()
        {
            return _isCanBeDeletedByUser;
        }

        public void setCanBeDeletedByUser(bool isCanBeDeletedByUser)
        {
            _isCanBeDeletedByUser = isCanBeDeletedByUser;
        }

        public virtual void beforeRemove(List<IObject> removingObjects)
        {
        }

        /// <summary> Runs after the project was opened, when every object and its property values are in place. </summary>
        public virtual void afterLoad()
        {
        }

        /// <summary> The object leaves the model; it may come back by undo, so it keeps its properties and children. </summary>
        public virtual void Destroy()
        {
        }
        #endregion

        #region Tree
        public IObject getParent()
        {
            return _parent;
        }

        /// <summary>
        /// Moves the object under the parent (null: detaches it). Both child lists follow; a parent
        /// that belongs to a model registers the object (and its descendants) there.
        /// </summary>
        public virtual void setParent(IObject parent)
        {
            if (parent == _parent)
            {
                if (parent?.Model != null && !parent.Model.containsObject(this))
                    parent.Model.addObject(this);
                return;
            }
            var oldParent = _parent as CObject;
            if (oldParent != null)
                oldParent._childs.Remove(this);
            _parent = parent;
            if (parent is CObject newParent)
            {
                if (!newParent._childs.Contains(this))
                    newParent._childs.Add(this);
                if (newParent.Model != null)
                {
                    _model = newParent.Model;
                    if (!_model.containsObject(this))
                        _model.addObject(this);
                }
                newParent.afterAddChild(this);
            }
            oldParent?.afterRemoveChild();
            afterSetParent();
        }

        /// <summary> Detaches the child (its parent becomes null). </summary>
        public virtual void removeChild(IObject child)
        {
            if (child != null && child.getParent() == this)
                child.setParent(null);
        }

        public void sortChild(Comparison<IObject> comparison)
        {
            _childs = _childs.OrderBy(c => c, Comparer<IObject>.Create(comparison)).ToList();
        }

        protected virtual void afterAddChild(IObject child)
        {
        }

        public virtual void afterRemoveChild()
        {
        }

        public virtual void afterSetParent()
        {
        }

        public int getChildCount()
        {
            return _childs.Count;
        }

        public List<T> getChildsCast<T>()
        {
            return _childs.OfType<T>().ToList();
        }

        public void getAllChilds(List<IObject> childs)
        {
            foreach (var child in _childs.ToList())
            {
                childs.Add(child);
                child.getAllChilds(childs);
            }
        }

        public void getAllChildsCast<T>(List<T> childs, Func<T, bool> filter = null)
        {
            var all = new List<IObject>();
            getAllChilds(all);
            childs.AddRange(all.OfType<T>().Where(c => filter == null || filter(c)));
        }

        public List<T> GetAllChildsCast<T>()
        {
            var result = new List<T>();
            getAllChildsCast(result);
            return result;
        }

        public List<IObject> getAllChildsByClassNames(IEnumerable<string> classNames, bool isRecursive = true)
        {
            var names = new HashSet<string>(classNames);
            var candidates = new List<IObject>();
            if (isRecursive)
                getAllChilds(candidates);
            else
                candidates.AddRange(_childs);
            return candidates.Where(c => names.Contains(c.GetType().Name)).ToList();
        }

        public IObject getChild<T>()
        {
            var level = new List<IObject>(_childs);
            while (level.Count > 0)
            {
                var found = level.FirstOrDefault(c => c is T);
                if (found != null)
                    return found;
                level = level.SelectMany(c => c.getChildsCast<IObject>()).ToList();
            }
            return null;
        }

        public T getChildCast<T>()
        {
            return getChild<T>() is T found ? found : default(T);
        }

        public T getDirectChildCast<T>()
        {
            return _childs.OfType<T>().FirstOrDefault();
        }

        public T getObject<T>()
        {
            return getObjectCast<T>();
        }

        public IObject getObject(Func<IObject, bool> predicate)
        {
            for (IObject o = this; o != null; o = o.getParent())
                if (predicate(o))
                    return o;
            return null;
        }

        public T getObjectCast<T>()
        {
            return getObject(o => o is T) is T found ? found : default(T);
        }
        #endregion

        #region Properties
        /// <summary> Adds the property (a property of the same name is replaced in its place). </summary>
        public void addProperty(IProperty property)
        {
            if (property.LinkedObject == null)
                property.LinkedObject = this;
            var index = _properties.FindIndex(p => p.Name == property.Name);
            if (index >= 0)
                _properties[index] = property;
            else
                _properties.Add(property);
        }

        public void removeProperty(string name)
        {
            _properties.RemoveAll(p => p.Name == name);
        }

        public void delProperty(string name)
        {
            removeProperty(name);
        }

        public IProperty getProperty(string name)
        {
            return _properties.FirstOrDefault(p => p.Name == name);
        }

        public T getProperty<T>() where T : class, IProperty
        {
            return _properties.OfType<T>().FirstOrDefault();
        }

        public IProperty[] getProperties()
        {
            return _properties.ToArray();
        }

        /// <summary> Sets a property's value (converted to its type); false when there is no such property or the value is refused. </summary>
        public bool setPropertyValue(string name, object value)
        {
            var property = getProperty(name);
            return property != null && property.setValue(value);
        }

        public bool setPropertyValue<T>(string name, T value)
        {
            return setPropertyValue(name, (object)value);
        }

        public T getPropertyValue<T>(string name)
        {
            var value = getProperty(name)?.getValueAsObject();
            if (value is T typed)
                return typed;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            return default(T);
        }

        /// <summary> Updates which properties are shown or editable; with bWithChilds, the children's too. </summary>
        public virtual void UpdatePropertiesCondition(bool bWithChilds = false)
        {
            if (bWithChilds)
                foreach (var child in _childs.ToList())
                    child.UpdatePropertiesCondition(true);
        }

        /// <summary> Copies every property value to the object's property of the same name. </summary>
        public virtual void copyPropertyValues(IObject copyObject)
        {
            copyPropertyValues(copyObject, new string[0]);
        }

        public void copyPropertyValues(IObject copyObject, string[] excludedProperties)
        {
            foreach (var property in _properties.ToList())
            {
                if (excludedProperties.Contains(property.Name) || property.Name == "NumericID")
                    continue;
                copyObject.getProperty(property.Name)?.restoreValue(property.getCopyValueAsObject());
            }
        }
        #endregion

        #region Clone
        /// <summary> A copy of this object alone: a new object of the class, initialised, with this one's property values and a new id. </summary>
        public virtual object cloneSelf()
        {
            var copy = (CObject)Activator.CreateInstance(GetType(), true);
            copy._model = _model;
            copy.IsChangeNotificationEnabled = false;
            copy.initialize();
            copyPropertyValues(copy);
            copy._name = _name;
            copy.IsChangeNotificationEnabled = IsChangeNotificationEnabled;
            return copy;
        }

        /// <summary> A copy of this object with copies of its children, under no parent. </summary>
        public virtual object Clone()
        {
            var copy = (IObject)cloneSelf();
            foreach (var child in _childs.ToList())
                if (child is ICloneable cloneable && cloneable.Clone() is IObject childCopy)
                    childCopy.setParent(copy);
            return copy;
        }
        #endregion
    }
}
