/*
 * Edits one linked property through a text box and a modal dialog. Typed text is committed on
 * Return or when focus leaves, through the Value setter. For a double-typed property that setter
 * rejects blank input. Other input is parsed with a memento and reported to the property as a user
 * change; if parsing fails, the box is restored to the current value. The browse button opens a
 * HoursInYearDialog for the property's linked object in a tool window. If that window is accepted,
 * PropertyChanged is raised for Value so the bound text re-reads the property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telrara.Buses;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using telrara.Properties;
using zennoren.Controls.Dialogs;

namespace zennoren.Controls.PropertyEditor {

    public partial class HoursInYearPropertyEditor : UserControl, IPropertyEditor, System.ComponentModel.INotifyPropertyChanged {

        /// <summary>
        /// The property being edited; null until LinkedProperty is assigned, and the getters below
        /// then fall back to empty, null, false or -1.
        /// </summary>
        private IProperty _linkedProperty;


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True only for a linked property whose value is undefined and whose owner is a
        /// CGroupObject; the Value setter uses it to accept an empty string silently instead of
        /// reporting an error.
        /// </summary>
        public bool IsUndefinedState { get { return _linkedProperty != null && _linkedProperty.IsUndefinedState && _linkedProperty.LinkedObject is CGroupObject; } }

        protected virtual void OnPropertyChanged(string propertyName) {

            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                var e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        public HoursInYearPropertyEditor() {

            InitializeComponent();
            // Using the control itself as data context lets the XAML bind straight to Value and
            // the other members, and lets PropertyChanged refresh those bindings.
            DataContext = this;
        }

        #region Event Handlers

        private void btnBrowse_Click(object sender, RoutedEventArgs e) {

            // The dialog window is owned by the window stored under "MainWindow" in ParameterBus,
            // centred on it and sized to its content.
            var wnd = new Window {
                Title = @"Свойство : " + _linkedProperty.DisplayName,
                Content = new HoursInYearDialog(LinkedProperty.LinkedObject),
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                Width = double.NaN,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = ParameterBus.getParameter("MainWindow", default(Window))
            };
            // Escape closes the window without setting DialogResult, so ShowDialog does not return
            // true and no notification follows; marking the key handled keeps it from reaching
            // other handlers.
            wnd.PreviewKeyUp += (snd, ev) => {
                if (ev.Key == Key.Escape) {

                    ev.Handled = true;
                    wnd.Close();
                }
            };
            // Only an accepted dialog raises PropertyChanged for Value, making the text box
            // re-read the formatted value the dialog may have written.
            if (wnd.ShowDialog() is true) OnPropertyChanged("Value");
        }

        /// <summary>
        /// Commits only on Return, and only when the text differs from the current formatted value,
        /// so Return on unchanged text neither reparses nor records a change.
        /// </summary>
        private void txtValue_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key != Key.Return) return;
            var le = sender as TextBox;
            if (le != null) {
                if (Value != le.Text) {
                    Value = le.Text;
                }
            }
        }

        /// <summary>
        /// Commits when focus leaves. For an undefined group value the getter returns null and the
        /// box shows an empty string, so the comparison differs, and the setter then returns early
        /// because an empty string is accepted in that state.
        /// </summary>
        private void txtValue_LostFocus(object sender, RoutedEventArgs e) {

            if (Value != txtValue.Text) {
                Value = txtValue.Text;
            }
        }
        #endregion
        #region IPropertyEditor Members

        public IProperty LinkedProperty {
            get { return _linkedProperty; }
            set { _linkedProperty = value; }
        }

        public string PropertyName {
            get {
                if (_linkedProperty == null) {
                    return string.Empty;
                }
                return _linkedProperty.DisplayName;
            }
        }

        public ToolTip PropertyToolTip {
            get {
                if (_linkedProperty == null) {
                    return null;
                }
                var tt = _linkedProperty.ToolTip;
                if (string.IsNullOrWhiteSpace(tt)) {
                    return null;
                }
                var ret = new ToolTip();
                ret.Content = tt;
                return ret;
            }
        }

        /// <summary>
        /// Null for an undefined value leaves the text box blank instead of showing a formatted
        /// default.
        /// </summary>
        public string Value {
            get {
                if (_linkedProperty == null) {
                    return string.Empty;
                }
                if (_linkedProperty.IsUndefinedState) {
                    return null;
                }
                return _linkedProperty.ToFormattedString();
            }
            set {
                var str = value;
                if (_linkedProperty != null) {
                    // Blank input is never parsed for a double-typed property. An empty string is
                    // ignored when IsUndefinedState holds; any other blank input shows an error
                    // naming the object and the property, and the value stays unchanged.
                    if (_linkedProperty.ValueType == typeof(double) && (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str))) {
                        if (string.IsNullOrEmpty(str) && IsUndefinedState) {
                            return;
                        }
                        MessageBox.Show(string.Format("{0}\n{1}. {2}",
                        telrara.Properties.Resources.IncorrectValueError,
                        _linkedProperty.LinkedObject.getName(),
                        _linkedProperty.DisplayName), telrara.Properties.Resources.Error,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    } else {
                        // On success the value is set with a memento and the property is told the
                        // change came from the user. On failure any parse error is shown and the
                        // box is reset to the current value, discarding the typed text.
                        if (_linkedProperty.parseWithCheckSetMemento(str)) {
                            _linkedProperty.onValueChangedByUser();
                        } else {
                            if (!string.IsNullOrEmpty(_linkedProperty.GetParseError()))
                                MessageBox.Show(_linkedProperty.GetParseError(), telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                            txtValue.Text = Value;
                        }
                    }
                }
            }
        }

        public bool IsPropertyEnabled {
            get {
                if (_linkedProperty == null) {
                    return false;
                }
                return !_linkedProperty.IsReadOnly;
            }
        }

        /// <summary>
        /// -1 marks an editor with no linked property.
        /// </summary>
        public double WidthEditField {
            get {
                if (_linkedProperty == null) {
                    return -1;
                }
                return _linkedProperty.WidthEditField;
            }
        }
        #endregion
    }
}
