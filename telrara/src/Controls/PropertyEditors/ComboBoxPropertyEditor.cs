using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using telrara.Objects;

namespace telrara.Controls.PropertyEditors
{
    /// <summary>
    /// A choice from the property's items (CComboBoxProperty: the shown texts; CListSelectProperty:
    /// its list); the chosen text is committed.
    /// </summary>
    public class ComboBoxPropertyEditor : PropertyEditor
    {
        protected ComboBox _comboBox;
        private bool _isShowing;

        protected override FrameworkElement createValueControl()
        {
            _comboBox = new ComboBox { VerticalContentAlignment = VerticalAlignment.Center };
            _comboBox.SelectionChanged += (s, e) =>
            {
                // Only a chosen list item is committed. The flag skips the selection changes made
                // by showValue itself.
                if (!_isShowing && _comboBox.SelectedItem is string text)
                    commit(text);
            };
            return _comboBox;
        }

        protected virtual IEnumerable<string> getItems(IProperty property)
        {
            switch (property)
            {
                case CComboBoxProperty combo:
                    // For CComboBoxProperty, the keys of Items are the shown texts.
                    return combo.Items.Keys;
                case CListSelectProperty list:
                    return list.Items;
                default:
                    return Enumerable.Empty<string>();
            }
        }

        protected override void showValue(IProperty property)
        {
            _isShowing = true;
            try
            {
                _comboBox.ItemsSource = getItems(property).ToList();
                var text = shownText(property);
                _comboBox.SelectedItem = null;
                // A value that is not among the items leaves no item selected.
                _comboBox.SelectedItem = _comboBox.Items.Contains(text) ? text : null;
                // The text is set too, so a value outside the list is still shown.
                _comboBox.Text = text;
            }
            finally
            {
                _isShowing = false;
            }
        }
    }
}
