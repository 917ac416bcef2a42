using System.Collections.Generic;
using telrara.Buses;
using telrara.Controllers;
using telrara.Model;
using telrara.Objects;

namespace telrara.Views
{
    /// <summary>
    /// A view that follows the model's current object: CMainController creates it (when
    /// isCreatable()), gives it the model, calls initialize() and links it to the main window's
    /// controls named by addComponentName. It hears MessageDefinitions.CursorChanged and calls
    /// onCursorChanged(); subclasses subscribe to the other messages that concern them.
    /// </summary>
    public abstract class CCursorView : IComponent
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
            MessageBus.subscribeToMessage(MessageDefinitions.CursorChanged, _ => onCursorChanged());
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

        /// <summary> The current object changed: the view's controls are shown only while there is one. </summary>
        public virtual void onCursorChanged()
        {
            setControlsVisible(getCurrentObject() != null);
        }

        /// <summary> Shows the view's data again. </summary>
        public virtual void update()
        {
            setControlsVisible(getCurrentObject() != null);
        }

        protected virtual void setControlsVisible(bool isVisible)
        {
        }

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
