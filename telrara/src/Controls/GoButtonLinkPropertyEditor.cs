using System.Windows;
using System.Windows.Controls;
using telrara.Buses;
using telrara.Objects;

namespace telrara.Controls
{
    /// <summary> A link to another object: its name on a button that makes it the current object. </summary>
    public class GoButtonLinkPropertyEditor : PropertyEditor
    {
        private Button _go;

        protected override FrameworkElement createValueControl()
        {
            _go = new Button { HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(4, 0, 4, 0) };
            _go.Click += (s, e) =>
            {
                if (LinkedProperty?.getValueAsObject() is IObject target)
                    MessageBus.sendMessage(MessageDefinitions.SetCursorObject, target);
            };
            return _go;
        }

        protected override void showValue(IProperty property)
        {
            var target = property.getValueAsObject() as IObject;
            _go.Content = target == null ? string.Empty : "→ " + target.getName();
            _valueControl.IsEnabled = target != null;
        }
    }
}
