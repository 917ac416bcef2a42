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
    public abstract class CCursorView : CComponent
    {
        public override void initialize()
        {
            MessageBus.subscribeToMessage(MessageDefinitions.CursorChanged, _ => onCursorChanged());
        }

        /// <summary> The current object changed: the view's controls are shown only while there is one. </summary>
        public override void onCursorChanged()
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
    }
}
