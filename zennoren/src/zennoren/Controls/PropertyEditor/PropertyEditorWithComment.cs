/*
 * Edits a linked property in a text box and shows a coloured comment. The comment classifies a
 * double value against two limits derived from the property's Tag. Text is committed on Return or
 * lost focus through OnValueChanged into the Value setter. That setter parses directly and, on
 * failure, sends PROPERTY_EDITOR_NEEDS_FOCUS over MessageBus with the property instead of showing
 * a parse error. TextProperty is refreshed when a property is linked and after each successful
 * parse, while CommentText and CommentFontColor recompute from the current value on every read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using telrara.Buses;
using telrara.Common;
using telrara.Controls.PropertyEditors;
using telrara.Objects;
using telrara.Properties;

namespace zennoren.Controls.PropertyEditor {

    public partial class PropertyEditorWithComment : UserControl, IPropertyEditor {

        /// <summary>
        /// Registered under the name "Value", it holds the formatted text pushed by SetValue; the
        /// CLR Value property does not read it and asks the linked property each time instead.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Value", typeof(string), typeof(PropertyEditorWithComment), new UIPropertyMetadata(string.Empty));

        private IProperty _linkedProperty;

        #region Constructor

        public PropertyEditorWithComment() {
            InitializeComponent();
            DataContext = this;
        }
        #endregion
        #region Event Handlers

        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key != Key.Return) return;
            e.Handled = true;
            OnValueChanged(sender);
        }

        /// <summary>
        /// A null CaretBrush restores the default caret that LostFocus hid.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e) {
            if (sender is TextBox txtBox) txtBox.CaretBrush = null;
            e.Handled = true;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e) {

            // The value is committed first. The selection is then cleared and the caret painted
            // fully transparent (alpha 0), so an unfocused box shows neither a selection nor a
            // caret.
            OnValueChanged(sender);
            e.Handled = true;
            if (sender is TextBox txtBox) {
                txtBox.SelectionStart = 0;
                txtBox.SelectionLength = 0;
                txtBox.CaretBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            }
        }

        /// <summary>
        /// Commits only when the text differs from the current formatted value, so an unchanged box
        /// is not reparsed.
        /// </summary>
        private void OnValueChanged(object sender) {

            var txt = sender as TextBox;
            if (txt != null) {

                if (!string.Equals(Value, txt.Text)) Value = txt.Text;
            }
        }
        #endregion
        #region IPropertyEditor Members

        public IProperty LinkedProperty {
            get => _linkedProperty;
            set {
                _linkedProperty = value;
                // Pushes the new property's formatted text into TextProperty at once, before any
                // edit.
                SetValue(TextProperty, Value);
            }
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
                var ret = new ToolTip {
                    Content = tt
                };
                return ret;
            }
        }

        public string Value {
            get {
                if (_linkedProperty == null) {
                    return string.Empty;
                }
                // No undefined-state check is made; a linked property always yields its formatted
                // string.
                return _linkedProperty.ToFormattedString();
            }
            set {
                var str = value;
                if (_linkedProperty != null) {
                    // Blank input for a double property always shows an error box and leaves the
                    // value unchanged; there is no undefined-state exception in this setter.
                    if (_linkedProperty.ValueType == typeof(double) && (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str))) {
                        MessageBox.Show(string.Format("{0}\n{1}. {2}",
                        telrara.Properties.Resources.IncorrectValueError,
                        _linkedProperty.LinkedObject.getName(),
                        _linkedProperty.DisplayName), telrara.Properties.Resources.Error,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    } else {
                        // parse sets the value without a memento step. On success the user change
                        // is reported and TextProperty refreshed; on failure the property is
                        // announced with PROPERTY_EDITOR_NEEDS_FOCUS and the typed text is left in
                        // the box.
                        if (_linkedProperty.parse(str)) {
                            _linkedProperty.onValueChangedByUser();
                            SetValue(TextProperty, Value);
                        } else {
                            MessageBus.sendMessage((int)zennoren.Info.ZennoRenMessageCode.PROPERTY_EDITOR_NEEDS_FOCUS, _linkedProperty);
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

        public double MinWidthEditField {
            get {
                if (_linkedProperty == null) {
                    // 0 sets no minimum width when unlinked.
                    return 0;
                }

                return _linkedProperty.MinWidthEditField;
            }
        }

        public TextWrapping PropertyTextWrapping {
            get {
                if (_linkedProperty == null) {
                    return TextWrapping.NoWrap;
                }
                return _linkedProperty.TextWrapping;
            }
        }

        public bool PropertyAcceptsReturn {
            get {
                if (_linkedProperty == null) {
                    return false;
                }
                return _linkedProperty.AcceptsReturn;
            }
        }

        public string CommentText {

            get {

                // A comment is produced only for a linked CDoubleProperty with a non-zero Tag and
                // a value that is not NaN. The limits are 1/Tag and 100/Tag: with Tag = 10 they
                // are 0.1 and 10. A value of 20 gives the text for exceeding 10, and 5 the text
                // for exceeding 0.1 but not 10. A value of 0.1 itself gives the "not exceeding
                // 0.1" text because the comparisons are strict.
                if (_linkedProperty != null
                    && _linkedProperty.Tag != 0
                    && _linkedProperty is CDoubleProperty prop
                    && !double.IsNaN(prop.getValue())) {

                    var very_low_limit = 1d / _linkedProperty.Tag;
                    var high_limit = 100d / _linkedProperty.Tag;
                    var value = prop.getValue();

                    if (value > high_limit) return "превышает " + high_limit.ToStringScientific() + " год⁻¹";
                    else if (value > very_low_limit) return "превышает " + very_low_limit.ToStringScientific() + " год⁻¹ (но не превышает " + high_limit.ToStringScientific() + " год⁻¹)";
                    else return "не превышает " + very_low_limit.ToStringScientific() + " год⁻¹";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a colour name string such as "Red" for the three bands of CommentText: above
        /// 100/Tag red, above 1/Tag orange, otherwise green. When no band applies it returns black.
        /// </summary>
        public string CommentFontColor {

            get {

                if (_linkedProperty != null
                    && _linkedProperty.Tag != 0
                    && _linkedProperty is CDoubleProperty prop) {

                    var very_low_limit = 1d / _linkedProperty.Tag;
                    var high_limit = 100d / _linkedProperty.Tag;
                    // NaN is not filtered here; every comparison with NaN is false, so an
                    // undefined value falls through to green.
                    var value = prop.getValue();

                    if (value > high_limit) return nameof(Colors.Red);
                    else if (value > very_low_limit) return nameof(Colors.Orange);
                    else return nameof(Colors.Green);
                }

                return nameof(Colors.Black);
            }
        }
        #endregion
    }
}
