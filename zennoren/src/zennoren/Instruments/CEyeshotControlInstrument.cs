/*
 * Base for instruments driven by an Eyeshot viewport toolbar button. Linking keeps the base class
 * behaviour, then stores a linked Eyeshot model as _viewportLayout and a linked toolbar button as
 * _button, whose clicks go to the derived LinkedButtonClick. Enabling acts only on that button,
 * marshalled to its dispatcher thread.
 */
using telrara.Executors;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using zennoren.Properties;
using System;
using System.Text;
using System.Windows.Controls;
using devDept.Eyeshot;
using System.Windows.Threading;
using telrara.Data;
using telrara.Instruments;
using telrara.Buses;

namespace zennoren.Instruments
{
    public abstract class CEyeshotControlInstrument : telrara.Instruments.CInstrument
    {
        public override bool isCreatable() 
        {
            return true;
        }

        protected devDept.Eyeshot.ToolBarButton _button;
        protected devDept.Eyeshot.Model _viewportLayout;

        public override void linkWithControl(object control)
        {
            base.linkWithControl(control);
            if (control is devDept.Eyeshot.Model)
            {
                _viewportLayout = control as devDept.Eyeshot.Model;
            }
            else if (control is devDept.Eyeshot.ToolBarButton)
            {
                _button = control as devDept.Eyeshot.ToolBarButton;
                if(_button != null)
                {
                    _button.Click += new devDept.Eyeshot.ToolBarButton.ClickEventHandler(LinkedButtonClick);
                    // Tool tip and hot key are read once, when the button is linked, from this
                    // project's resources, so setToolTip and setHotKeyToolTip must run before
                    // linking.
                    _button.ToolTipText = Resources.ResourceManager.GetString(_toolTipText);

                    if (!String.IsNullOrWhiteSpace(_hotKeyToolTip))
                    {
                        _button.ToolTipText = _button.ToolTipText + " (" + _hotKeyToolTip + ")";
                    }
                }
            }
        }

        public override void setEnabled(bool isEnabled)
        {
            // Off the button's thread, setEnabled re-enters itself through Invoke, where
            // CheckAccess is true; _isEnabled and other linked controls are left unchanged.
            if(_button != null && !_button.Dispatcher.CheckAccess())
            {
                _button.Dispatcher.Invoke(new Action<bool>(setEnabled), new object[] { isEnabled });
            }else
            {
                if (_button != null)
                {
                    _button.Enabled = isEnabled;
                }
            }
        }

        protected abstract void LinkedButtonClick(object sender, EventArgs e);
    }
}
