using System.Linq;
using System.Windows;
using System.Windows.Controls;
using telrara.Objects;

namespace telrara.Controls.PropertyEditors
{
    /// <summary> A link chosen from the property's Items by name (the empty first choice clears it). </summary>
    public class ComboBoxLinkPropertyEditor : PropertyEditor
    {
        private ComboBox _comboBox;
        private bool _isShowing;

        protected override FrameworkElement createValueControl()
        {
            _comboBox = new ComboBox { DisplayMemberPath = "Value", SelectedValuePath = "Key" };
            _comboBox.SelectionChanged += (s, e) =>
            {
                // _isShowing keeps the selection that showValue sets from being committed back as
                // an edit.
                if (!_isShowing && _comboBox.SelectedValue is string id)
                    commit(id);
            };
            return _comboBox;
        }

        protected override void showValue(IProperty property)
        {
            _isShowing = true;
            try
            {
                var items = (property as CComboBoxLinkProperty)?.Items ?? Enumerable.Empty<IObject>();
                // The empty first choice has the key string.Empty, so choosing it commits an empty
                // id. Null objects in Items are left out.
                _comboBox.ItemsSource = new[] { new System.Collections.Generic.KeyValuePair<string, string>(string.Empty, string.Empty) }
                    .Concat(items.Where(o => o != null).Select(o => new System.Collections.Generic.KeyValuePair<string, string>(o.getId(), o.getName()))).ToList();
                // An undefined state selects nothing. A property with no linked object selects the
                // empty first choice.
                _comboBox.SelectedValue = property.IsUndefinedState ? null : (property.getValueAsObject() as IObject)?.getId() ?? string.Empty;
            }
            finally
            {
                _isShowing = false;
            }
        }
    }
}
