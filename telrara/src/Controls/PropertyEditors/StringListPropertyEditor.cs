using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telrara.Objects;

namespace telrara.Controls.PropertyEditors
{
    /// <summary> A text typed or chosen from the earlier values (Items); a new committed text joins them. </summary>
    public class StringListPropertyEditor : ComboBoxPropertyEditor
    {
        protected override FrameworkElement createValueControl()
        {
            var combo = (ComboBox)base.createValueControl();
            // Editable, so a text outside Items can be typed.
            combo.IsEditable = true;
            combo.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                    commitTyped();
            };
            // Leaving the box commits the typed text the same way Enter does.
            combo.LostFocus += (s, e) => commitTyped();
            return combo;
        }

        protected override IEnumerable<string> getItems(IProperty property)
        {
            return (property as CStringListProperty)?.Items ?? Enumerable.Empty<string>();
        }

        private void commitTyped()
        {
            var property = LinkedProperty as CStringListProperty;
            var text = _comboBox.Text ?? string.Empty;
            // An unchanged text commits nothing, so losing focus after Enter does not commit the
            // same text twice.
            if (property == null || text == shownText(property))
                return;
            // An empty text is committed but not added to Items. A text already in Items is not
            // added again.
            if (text.Length > 0 && !property.Items.Contains(text))
                property.Items.Add(text);
            commit(text);
        }
    }
}
