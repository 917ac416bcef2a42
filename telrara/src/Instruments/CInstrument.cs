using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using telrara.Controllers;
using telrara.Model;
using telrara.Objects;

namespace telrara.Instruments
{
    /// <summary>
    /// A tool of the main window: linked to the controls named by addComponentName, it runs
    /// select() when one is clicked and, with setCheckCursor(true), is enabled only while
    /// castToParent(current object) gives an object.
    /// </summary>
    public abstract class CInstrument : CComponent, IInstrument
    {
        private readonly List<object> _controls = new List<object>();
        protected object _linkedButton;
        protected object _linkedMenuItem;
        protected string _toolTipText;
        protected string _hotKeyToolTip;
        protected bool _isEnabled = true;
        protected bool _isCheckCursor;

        public virtual void select()
        {
        }

        protected void setToolTip(string resourceKey)
        {
            _toolTipText = resourceKey;
        }

        protected void setHotKeyToolTip(string hotKey)
        {
            _hotKeyToolTip = hotKey;
        }

        protected void setCheckCursor(bool isCheckCursor)
        {
            _isCheckCursor = isCheckCursor;
        }

        /// <summary> The tool tip: the text of the resource key, with the hot key in brackets. </summary>
        public string getToolTipText()
        {
            var text = string.IsNullOrEmpty(_toolTipText) ? string.Empty
                : telrara.Properties.Resources.ResourceManager.GetString(_toolTipText) ?? _toolTipText;
            return string.IsNullOrWhiteSpace(_hotKeyToolTip) ? text : text + " (" + _hotKeyToolTip + ")";
        }

        /// <summary> The object this instrument works on for the given current object; null disables it. </summary>
        protected virtual IObject castToParent(IObject obj)
        {
            return obj;
        }

        public override void linkWithControl(object control)
        {
            _controls.Add(control);
            if (control is MenuItem menuItem)
            {
                _linkedMenuItem = menuItem;
                menuItem.Click += (s, e) => select();
                if (!string.IsNullOrWhiteSpace(_hotKeyToolTip))
                    menuItem.InputGestureText = _hotKeyToolTip;
            }
            else if (control is ButtonBase button)
            {
                _linkedButton = button;
                button.Click += (s, e) => select();
                button.ToolTip = getToolTipText();
            }
            linkedControlEnabled(_isEnabled);
        }

        public virtual void setEnabled(bool isEnabled)
        {
            _isEnabled = isEnabled;
            if (_controls.Count > 0)
                linkedControlEnabled(isEnabled);
        }

        private void linkedControlEnabled(bool isEnabled)
        {
            foreach (var control in _controls)
                if (control is System.Windows.UIElement element)
                {
                    if (element.Dispatcher.CheckAccess())
                        element.IsEnabled = isEnabled;
                    else
                        element.Dispatcher.Invoke(new Action(() => element.IsEnabled = isEnabled));
                }
        }

        public virtual void UpdateState()
        {
            if (_isCheckCursor)
                setEnabled(castToParent(getCurrentObject()) != null);
        }

        public override void onCursorChanged()
        {
            UpdateState();
        }
    }
}
