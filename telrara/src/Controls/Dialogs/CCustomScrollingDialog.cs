using System.Windows;
using System.Windows.Controls;

namespace telrara.Controls.Dialogs
{
    /// <summary>
    /// The content of a message window: a long text that scrolls, and the buttons added with
    /// addButton. A click on one sets Result and closes the window.
    /// </summary>
    public class CCustomScrollingDialog : UserControl
    {
        private readonly TextBox _message = new TextBox
        {
            IsReadOnly = true, TextWrapping = TextWrapping.Wrap, BorderThickness = new Thickness(0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        public CCustomScrollingDialog()
        {
            var layout = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(_buttons, Dock.Bottom);
            layout.Children.Add(_buttons);
            layout.Children.Add(_message);
            Content = layout;
        }

        public string Message
        {
            get => _message.Text;
            set => _message.Text = value;
        }

        public System.Windows.Forms.DialogResult Result { get; private set; } = System.Windows.Forms.DialogResult.None;

        /// <param name="isCancel"> Escape presses this button. </param>
        public void addButton(System.Windows.Forms.DialogResult result, bool isCancel, string text)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(6, 8, 0, 0), IsCancel = isCancel, IsDefault = _buttons.Children.Count == 0 };
            button.Click += (s, e) =>
            {
                Result = result;
                Window.GetWindow(this)?.Close();
            };
            _buttons.Children.Add(button);
        }
    }
}
