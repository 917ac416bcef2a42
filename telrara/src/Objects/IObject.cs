using System;
using System.Collections.Generic;
using telrara.Model;

namespace telrara.Objects
{
    /// <summary> A node of the model: identity, name, place in the object tree and its properties. </summary>
    public interface IObject
    {
        ITransactionModel Model { get; set; }
        string getId();
        string getName();
        void setName(string name);
        string Name { get; set; }
        string getDefaultName();
        bool IsChangeNotificationEnabled { get; set; }
        bool IsNameIndexEnabled { get; set; }
        bool IsTreeNodeExpandByDefault { get; }
        bool isVisible();
        bool isDefaultSelectedObject();

        #region Tree
        IObject getParent();
        void setParent(IObject parent);
        void removeChild(IObject child);
        void sortChild(Comparison<IObject> comparison);
        int getChildCount();
        List<T> getChildsCast<T>();
        /// <summary> Appends all descendants, depth first. </summary>
        void getAllChilds(List<IObject> childs);
        void getAllChildsCast<T>(List<T> childs, Func<T, bool> filter = null);
        List<T> GetAllChildsCast<T>();
        List<IObject> getAllChildsByClassNames(IEnumerable<string> classNames, bool isRecursive = true);
        /// <summary> The first descendant of type T (children first). </summary>
        IObject getChild<T>();
        T getChildCast<T>();
        /// <summary> The first child of type T. </summary>
        T getDirectChildCast<T>();
        /// <summary> This object or its nearest ancestor of type T. </summary>
        T getObject<T>();
        IObject getObject(Func<IObject, bool> predicate);
        T getObjectCast<T>();
        #endregion

        #region Properties
        void addProperty(IProperty property);
        void removeProperty(string name);
        IProperty getProperty(string name);
        T getProperty<T>() where T : class, IProperty;
        IProperty[] getProperties();
        bool setPropertyValue(string name, object value);
        bool setPropertyValue<T>(string name, T value);
        T getPropertyValue<T>(string name);
        void UpdatePropertiesCondition(bool bWithChilds = false);
        #endregion

        #region Life
        void initialize();
        bool isCreatable();
        IObject castToParent(IObject obj = null);
        bool isCanBeDeleted();
        bool isCanBeDeletedByUser();
        /// <summary> Adds to the list the objects that go when this one is deleted. </summary>
        void beforeRemove(List<IObject> removingObjects);
        void afterLoad();
        void Destroy();
        #endregion
    }
}
