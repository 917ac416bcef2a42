/*
 * Declares the model that objects and property parsers query: finding objects by id, type or class
 * name, registering and removing them, protecting objects from deletion and controlling the
 * auto-save timer. CObject.setParent calls containsObject before addObject, so it adds only
 * objects the model does not yet hold.
 */
using System;
using System.Collections.Generic;
using telrara.Objects;

namespace telrara.Model
{
    /// <summary> The model: every object of the project (a flat list over the object trees) and the current object. </summary>
    public interface IModel
    {
        CCursor Cursor { get; }
        T getFirstObject<T>() where T : class;
        IObject getFirstObject(string className);
        List<T> getObjectsCast<T>();
        List<IObject> getAllObjects();
        List<IObject> getObjectsByClassNames(List<string> classNames);
        /// <summary>
        /// The id-based parsers resolve their text through this. A null result makes the
        /// multi-object choice drop that id and makes the property link fail to parse.
        /// </summary>
        IObject getObjectById(string id);
        IObject getObjectByIdCached(string id);
        bool containsObject(IObject obj);
        void addObject(IObject obj);
        void removeObjects(List<IObject> objects);
        List<IObject> GetRemovingObjects(List<IObject> objects);
        void getObjectsLinkPropertyLinks(List<IObject> objects);
        void updateCopyObjectParameters(IObject obj);
        IDisposable ObjectsDeleteProtect(IEnumerable<IObject> objects);
        bool isDeleteProtected(IObject obj);
        void SetTimeAutoSaveProject(int minutes);
        void PauseTimeAutoSaveProject();
        void ResumeTimeAutoSaveProject();
    }
}
