/*
 * Edits a linked property through a text box backed by PIndustryValuePropertyEditDialog. Typed
 * text reaches the Value setter on Return or lost focus. There, blank input for a double-typed
 * property is ignored or reported, and any other input is parsed with a memento and reported as a
 * user change. The browse button builds the tool window first so the dialog can be given it as
 * OwnerWindow. It raises PropertyChanged for Value only when the window returns true.
 */
using telrara.Buses;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using telrara.Properties;
using zennoren.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace zennoren.Controls.PropertyEditor {

    public partial class PIndustryValuePropertyEditor : UserControl, IPropertyEditor, System.ComponentModel.INotifyPropertyChanged {

        /// <summary>
        /// Null until LinkedProperty is assigned; the getters below then return empty, null, false
        /// or -1.
        /// </summary>
        private IProperty _linkedProperty;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds only for an undefined value on a CGroupObject; in that case an empty commit from
        /// the box returns without touching the value.
        /// </summary>
        public bool IsUndefinedState { get { return _linkedProperty != null && _linkedProperty.IsUndefinedState && _linkedProperty.LinkedObject is CGroupObject; } }

        protected virtual void OnPropertyChanged(string propertyName) {

            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                var e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        public PIndustryValuePropertyEditor() {
            InitializeComponent();
            // The control itself as data context lets the XAML bind directly to Value,
            // IsPropertyEnabled and the other members.
            DataContext = this;
        }

        #region Event Handlers

        private void btnBrowse_Click(object sender, RoutedEventArgs e) {

            var wnd = new Window {
                Title = @"Свойство : " + _linkedProperty.DisplayName,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                Width = double.NaN,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = ParameterBus.getParameter("MainWindow", default(Window))
            };
            // The cast yields null when the linked property is not a CDoubleProperty. The window
            // reference is handed to the editor before the editor becomes the window's content.
            var editor = new PIndustryValuePropertyEditDialog(LinkedProperty.LinkedObject, LinkedProperty as CDoubleProperty) { OwnerWindow = wnd };
            wnd.Content = editor;
            // Escape closes the window with no DialogResult, which ShowDialog reports as false, so
            // no notification follows.
            wnd.PreviewKeyUp += (snd, ev) => {
                if (ev.Key == Key.Escape) {
                    ev.Handled = true;
                    wnd.Close();
                }
            };
            var test = wnd.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true triggers the refresh of
            // the bound Value text.
            if (test.HasValue && test.Value == true) OnPropertyChanged("Value");
        }

        private void txtValue_KeyDown(object sender, KeyEventArgs e) {
            // Return is always marked handled, even when the text is unchanged, so the key goes no
            // further along the routed event path.
            if (e.Key != Key.Return) return;
            var le = sender as TextBox;
            if (le != null && Value != le.Text) Value = le.Text;
            e.Handled = true;
        }

        private void txtValue_LostFocus(object sender, RoutedEventArgs e) {
            // Comparing with the current formatted text avoids reparsing, and recording a memento,
            // when focus leaves an unedited box.
            if (Value != txtValue.Text) Value = txtValue.Text;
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

                var ret = new ToolTip() { Content = tt };

                return ret;
            }
        }

        public string Value {
            get {
                if (_linkedProperty == null) {
                    return string.Empty;
                }
                // Null keeps the box empty for an undefined value; an empty commit is then ignored
                // by the setter when IsUndefinedState holds.
                if (_linkedProperty.IsUndefinedState) {
                    return null;
                }
                return _linkedProperty.ToFormattedString();
            }
            set {
                var str = value;
                if (_linkedProperty != null) {
                    // Blank input on a double property takes one of two paths. Empty text in the
                    // undefined group state returns without change. Any other blank text shows an
                    // error box with the object name and the property name and keeps the old
                    // value.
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
                        // parseWithCheckSetMemento decides acceptance; on success the property is
                        // notified of a user edit.
                        if (_linkedProperty.parseWithCheckSetMemento(str)) {
                            _linkedProperty.onValueChangedByUser();
                        } else {
                            if (!string.IsNullOrEmpty(_linkedProperty.GetParseError()))
                                MessageBox.Show(_linkedProperty.GetParseError(), telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                            // After a rejected parse the box is rewritten with the current value,
                            // so the invalid text does not stay visible.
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
