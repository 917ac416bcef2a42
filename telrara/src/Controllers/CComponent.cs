using System.Collections.Generic;
using telrara.Model;
using telrara.Objects;

namespace telrara.Controllers
{
    /// <summary>
    /// What instruments and views share: the model, the names of the main window's controls to link
    /// to, and the model's current object.
    /// </summary>
    public abstract class CComponent : IComponent
    {
        private readonly List<string> _componentNames = new List<string>();
        protected IModel _model;

        public IModel Model
        {
            get => _model;
            set => _model = value;
        }

        public virtual bool isCreatable()
        {
            return false;
        }

        public virtual void initialize()
        {
        }

        protected void addComponentName(string name)
        {
            if (!_componentNames.Contains(name))
                _componentNames.Add(name);
        }

        public List<string> getComponentNames()
        {
            return _componentNames;
        }

        public virtual void linkWithControl(object control)
        {
        }

        public abstract void onCursorChanged();

        public virtual IObject getCurrentObject()
        {
            return _model?.Cursor?.Object;
        }

        /// <summary> Makes the object the model's current one (unless the cursor is locked). </summary>
        public virtual void setCurrentObject(IObject obj)
        {
            if (_model?.Cursor != null)
                _model.Cursor.Object = obj;
        }
    }
}
