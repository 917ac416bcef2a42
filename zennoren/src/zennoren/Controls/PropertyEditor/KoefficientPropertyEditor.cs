/*
 * Shows a coefficient property as a computed number and edits it through
 * KoefficientPropertyDialog. Setting LinkedProperty keeps the property only if it is a
 * CKoefficientProperty, then rebinds the control. The browse button passes the display name,
 * tooltip and current value to the dialog. When the dialog is accepted, its result is stored, a
 * user change is reported and PropertyChanged is raised for DoubleValue.
 */
using System.Windows;
using System.Windows.Controls;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using zennoren.Controls.Dialogs;
using zennoren.Objects.Properties;
using ToolTip = System.Windows.Controls.ToolTip;

namespace zennoren.Controls.PropertyEditor {
    public partial class KoefficientPropertyEditor : UserControl, IPropertyEditor, System.ComponentModel.INotifyPropertyChanged {

        private CKoefficientProperty _linkedProperty;

        #region INotifyPropertyChanged Members


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Constructor

        public KoefficientPropertyEditor() {

            InitializeComponent();
        }
        #endregion
        #region Event Handlers

        private void btnBrowse_Click(object sender, RoutedEventArgs e) {

            // Without a linked property there is nothing to seed the dialog with, so the click
            // does nothing.
            if (_linkedProperty == null) return;

            var dialog = new KoefficientPropertyDialog(_linkedProperty.DisplayName, _linkedProperty.ToolTip, _linkedProperty.getValue());
            if (dialog.ShowDialog() is true) {

                _linkedProperty.setValue(dialog.Value);
                _linkedProperty.onValueChangedByUser();
                // DoubleValue is derived from the stored value, so its binding must be told to
                // refresh after setValue.
                OnPropertyChanged(nameof(DoubleValue));
            }
        }
        #endregion
        #region IPropertyEditor Members

        public IProperty LinkedProperty {
            get => _linkedProperty;
            set {
                // Any other property type becomes null here, so the editor then behaves as
                // unlinked. Clearing DataContext before setting it back to this makes WPF
                // re-evaluate every binding against the new property; assigning the same object
                // again would not.
                _linkedProperty = value as CKoefficientProperty;
                DataContext = null;
                DataContext = this;
            }
        }

        public string PropertyName => _linkedProperty == null ? string.Empty : _linkedProperty.DisplayName;

        public string DoubleValue {

            get {
                if (_linkedProperty == null) return string.Empty;
                // Empty when no conversion function is set; otherwise the function maps the stored
                // value to the number that is displayed.
                if (_linkedProperty.OptionToValueFunc == null) return string.Empty;
                return _linkedProperty.OptionToValueFunc(_linkedProperty.getValue()).ToString();
            }
        }

        public bool IsPropertyEnabled => _linkedProperty != null && !_linkedProperty.IsReadOnly;

        /// <summary>
        /// NaN rather than -1 marks an unlinked editor here.
        /// </summary>
        public double WidthEditField => _linkedProperty == null ? double.NaN : _linkedProperty.WidthEditField;

        public ToolTip PropertyToolTip {
            get {
                ToolTip ret;
                if (_linkedProperty != null)
                    if (!string.IsNullOrWhiteSpace(_linkedProperty.ToolTip)) {
                        ret = new ToolTip();
                        ret.Content = _linkedProperty.ToolTip;
                    }
                    else ret = null;
                else ret = null;
                return ret;
            }
        }

        #endregion
    }
}
