/*
 * WPF editor row for one linked property. The XAML binds to this control's own properties, and
 * each of them reads through the linked IProperty, falling back to empty, null, -1 or disabled
 * when nothing is linked. Text is committed through Value on Return or on losing focus. The browse
 * button calls a virtual hook that is empty here, so a derived editor supplies the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zennoren.Controls.PropertyEditor
{
    /// <summary>
    /// Interaction logic for QjPropertyEditor.xaml
    /// </summary>
    public partial class QjPropertyEditor : UserControl, telrara.Controls.PropertyEditors.IPropertyEditor, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public QjPropertyEditor()
        {
            InitializeComponent();
            // Bindings resolve against the control itself rather than an outside view model.
            DataContext = this;
        }

        protected telrara.Objects.IProperty _linkedProperty;
        public telrara.Objects.IProperty LinkedProperty
        {
            get
            {
                return _linkedProperty;
            }
            set
            {
                _linkedProperty = value;
                // Setting DataContext to null and back forces every binding to re-read, because
                // the derived getters raise no change notifications of their own.
                DataContext = null;
                DataContext = this;
            }
        }

        public string PropertyName
        {
            get
            {
                return _linkedProperty == null ? string.Empty : _linkedProperty.DisplayName;
            }
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Return commits; any other key leaves the text uncommitted until the box loses
            // focus.
            if (e.Key != Key.Return) return;
            var tb = sender as TextBox;
            if (tb != null) Value = tb.Text;
        }

        public string Value
        {
            get
            {
                // Shows the property's formatted text, not its raw value.
                return _linkedProperty == null ? string.Empty : _linkedProperty.ToFormattedString();
            }
            set
            {
                var val = value;
                if (_linkedProperty == null) return;
                // As in PropertyEditorWithComment: the user-change callback runs only for text
                // that parses; otherwise the editor asks for focus on this property.
                if (_linkedProperty.parse(val))
                    _linkedProperty.onValueChangedByUser();
                else
                    telrara.Buses.MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.PROPERTY_EDITOR_NEEDS_FOCUS, _linkedProperty);
            }
        }

        public ToolTip PropertyToolTip
        {
            get
            {
                if (_linkedProperty != null && !string.IsNullOrWhiteSpace(_linkedProperty.ToolTip))
                {
                    var tip = new ToolTip();
                    tip.Content = _linkedProperty.ToolTip;
                    return tip;
                }
                else
                    return null;
            }
        }

        public bool IsPropertyEnabled
        {
            get
            {
                // Disabled both when nothing is linked and when the property is read-only.
                return _linkedProperty != null && !_linkedProperty.IsReadOnly;
            }
        }

        public double WidthEditField
        {
            get
            {
                // -1 is returned when nothing is linked.
                return _linkedProperty == null ? -1 : _linkedProperty.WidthEditField;
            }
        }

        private void txtValue_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null) Value = tb.Text;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            ShowFireFrequencyDialog();
        }

        /// <summary>
        /// Empty here; btnBrowse_Click relies on derived editors overriding it to show their own
        /// dialog.
        /// </summary>
        protected virtual void ShowFireFrequencyDialog()
        {
        }
    }
}
