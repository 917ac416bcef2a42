using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telrara.Controls.PropertyEditors;
using telrara.Objects;

namespace telrara.Controls
{
    /// <summary>
    /// The property editor: the property's name (with its unit) and its value. This one edits the
    /// value as text, committed on Enter or on leaving the box through the property's
    /// parseWithCheckSetMemento (an undo step); subclasses put another value control in.
    /// </summary>
    public class PropertyEditor : UserControl, IPropertyEditor
    {
        private IProperty _linkedProperty;
        private readonly ColumnDefinition _valueColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        protected readonly TextBlock _label = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(2, 0, 4, 0) };
        protected readonly FrameworkElement _valueControl;
        private TextBox _textBox;
        private string _shownText;

        public PropertyEditor()
        {
            var grid = new Grid { Margin = new Thickness(2), MinHeight = 26 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(_valueColumn);
            grid.Children.Add(_label);
            _valueControl = createValueControl();
            Grid.SetColumn(_valueControl, 1);
            grid.Children.Add(_valueControl);
            Content = grid;
        }

        public IProperty LinkedProperty
        {
            get => _linkedProperty;
            set
            {
                _linkedProperty = value;
                refresh();
            }
        }

        /// <summary> Shows the linked property's name, unit, tool tip, read-only state and value again. </summary>
        public void refresh()
        {
            var property = _linkedProperty;
            _label.Text = property == null ? string.Empty
                : string.IsNullOrEmpty(property.MeasureUnit) ? property.DisplayName : property.DisplayName + ", " + property.MeasureUnit;
            ToolTip = string.IsNullOrWhiteSpace(property?.ToolTip) ? null : property.ToolTip;
            _valueControl.IsEnabled = property != null && !property.IsReadOnly;
            _valueColumn.Width = property != null && property.WidthEditField > 0 ? new GridLength(property.WidthEditField) : new GridLength(1, GridUnitType.Star);
            _valueColumn.MinWidth = property != null && property.MinWidthEditField > 0 ? property.MinWidthEditField : 0;
            if (property != null)
                showValue(property);
        }

        /// <summary> The property's value as shown: empty for a group whose members differ. </summary>
        protected static string shownText(IProperty property)
        {
            return property.IsUndefinedState ? string.Empty : property.ToFormattedString();
        }

        /// <summary> The control with a "..." button on its right that runs the action. </summary>
        protected static FrameworkElement withButton(FrameworkElement control, System.Action click)
        {
            var panel = new DockPanel();
            var button = new Button { Content = "...", MinWidth = 25 };
            button.Click += (s, e) => click();
            DockPanel.SetDock(button, Dock.Right);
            panel.Children.Add(button);
            panel.Children.Add(control);
            return panel;
        }

        protected virtual FrameworkElement createValueControl()
        {
            _textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            _textBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return && !_textBox.AcceptsReturn)
                    commitText();
            };
            _textBox.LostFocus += (s, e) => commitText();
            return _textBox;
        }

        protected virtual void showValue(IProperty property)
        {
            _shownText = shownText(property);
            _textBox.Text = _shownText;
            if (property is CStringProperty text)
            {
                _textBox.AcceptsReturn = text.AcceptsReturn;
                _textBox.TextWrapping = text.TextWrapping;
            }
        }

        /// <summary> Commits the text only when the user changed it, so a rounded display never overwrites the value. </summary>
        private void commitText()
        {
            if (_linkedProperty != null && _textBox.Text != _shownText)
                commit(_textBox.Text);
        }

        /// <summary> A user edit: the property parses the text (with an undo step); a refused value is reported and the old one shown again. </summary>
        protected void commit(string text)
        {
            var property = _linkedProperty;
            if (property == null || property.IsReadOnly)
                return;
            if (property.parseWithCheckSetMemento(text))
                property.onValueChangedByUser();
            else if (!string.IsNullOrEmpty(property.GetParseError()))
                MessageBox.Show(property.GetParseError(), telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Warning);
            showValue(property);
        }
    }
}
