using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using telrara.Controls.PropertyEditors;

namespace telrara.Controls
{
    /// <summary> One column of the property bar: the editors one under another, in a frame named "border". </summary>
    public class CategoryPanel : UserControl, ICategoryPanel
    {
        private readonly StackPanel _editors = new StackPanel();

        public CategoryPanel()
        {
            Width = 320;
            var border = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 1, 0), Child = _editors };
            NameScope.SetNameScope(this, new NameScope());
            RegisterName("border", border);
            Content = border;
        }

        public UIElementCollection Editors => _editors.Children;

        public void addPropertyEditor(UIElement editor)
        {
            if (editor != null)
                _editors.Children.Add(editor);
        }
    }
}
