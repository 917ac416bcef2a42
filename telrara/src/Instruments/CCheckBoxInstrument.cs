using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using telrara.Buses;

namespace telrara.Instruments
{
    /// <summary>
    /// A toggle kept in a ConfigBus setting (setParameterName): a click flips it, writes the
    /// setting and then runs select().
    /// </summary>
    public class CCheckBoxInstrument : CInstrument
    {
        protected bool _isChecked;
        private string _parameterName;

        protected void setParameterName(string name)
        {
            _parameterName = name;
        }

        public override void initialize()
        {
            base.initialize();
        }

        /// <summary> Reads the setting (the initial _isChecked is its default) and shows it on the linked control. </summary>
        public override void linkWithControl(object control)
        {
            if (_parameterName != null)
                _isChecked = ConfigBus.getParameter(_parameterName, _isChecked);
            if (control is ToggleButton toggle)
            {
                toggle.IsChecked = _isChecked;
                toggle.Click += (s, e) => setChecked(toggle.IsChecked == true);
                toggle.ToolTip = getToolTipText();
            }
            else if (control is MenuItem menuItem)
            {
                menuItem.IsCheckable = true;
                menuItem.IsChecked = _isChecked;
                menuItem.Click += (s, e) => setChecked(menuItem.IsChecked);
            }
            else
                base.linkWithControl(control);
        }

        /// <summary> Sets the state, writes it to the setting and runs select(). </summary>
        public void setChecked(bool isChecked)
        {
            _isChecked = isChecked;
            if (_parameterName != null)
                ConfigBus.setParameter(_parameterName, isChecked);
            select();
        }
    }
}
