using System.Windows;
using System.Windows.Controls;
using telrara.Objects;

namespace telrara.Controls
{
    /// <summary> The value as read-only text and a "..." button that edits it in a dialog. </summary>
    public abstract class TextButtonPropertyEditor : PropertyEditor
    {
        private TextBlock _text;

        protected abstract void onButtonClick();

        protected override FrameworkElement createValueControl()
        {
            _text = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            return withButton(_text, onButtonClick);
        }

        protected override void showValue(IProperty property)
        {
            _text.Text = shownText(property);
            _text.ToolTip = _text.Text;
        }
    }
}
