using System.Windows;
using System.Windows.Controls;
using telrara.Objects;

namespace telrara.Controls
{
    /// <summary> A check box; a group whose members differ shows it undecided. </summary>
    public class BoolPropertyEditor : PropertyEditor
    {
        private CheckBox _checkBox;

        protected override FrameworkElement createValueControl()
        {
            _checkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
            // commit receives the text "True" or "False" for the property to parse.
            _checkBox.Click += (s, e) => commit(_checkBox.IsChecked == true ? "True" : "False");
            return _checkBox;
        }

        protected override void showValue(IProperty property)
        {
            var value = property.getValueAsObject();
            // An undefined group shows the indeterminate state, and a non-bool value shows
            // unchecked.
            _checkBox.IsChecked = property.IsUndefinedState ? (bool?)null : value is bool b && b;
        }
    }
}
