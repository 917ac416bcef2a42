using System.Windows;
using System.Windows.Controls;
using telrara.Objects;
using telrara.Objects.Properties;

namespace telrara.Controls
{
    /// <summary>
    /// A number that is entered or calculated: the check box switches the property's
    /// IsCalculatedProperty; while it is set the number is the calculated one and cannot be typed.
    /// </summary>
    public class CDoublePropertyWithCalcEditor : PropertyEditor
    {
        private CheckBox _isCalculated;
        private FrameworkElement _text;

        protected override FrameworkElement createValueControl()
        {
            var panel = new DockPanel();
            _isCalculated = new CheckBox { Content = "расчёт", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
            _isCalculated.Click += (s, e) => switchCalculated();
            // Docked right and added before the text, the check box leaves the text to fill the
            // rest of the panel.
            DockPanel.SetDock(_isCalculated, Dock.Right);
            panel.Children.Add(_isCalculated);
            _text = base.createValueControl();
            panel.Children.Add(_text);
            return panel;
        }

        protected override void showValue(IProperty property)
        {
            base.showValue(property);
            var withCalc = property as CDoublePropertyWithCalc;
            // The check box is hidden when the property has no calculated flag.
            _isCalculated.Visibility = withCalc?.IsCalculatedProperty == null ? Visibility.Collapsed : Visibility.Visible;
            _isCalculated.IsChecked = withCalc?.IsCalculated == true;
            // It is enabled only when the flag exists and is writable.
            _isCalculated.IsEnabled = withCalc?.IsCalculatedProperty?.IsReadOnly == false;
            // The panel stays enabled so the check box works even when the number is read-only.
            _valueControl.IsEnabled = true;
            _text.IsEnabled = !property.IsReadOnly;
        }

        private void switchCalculated()
        {
            var flag = (LinkedProperty as CDoublePropertyWithCalc)?.IsCalculatedProperty;
            if (flag == null)
                return;
            // onValueChangedByUser runs only when the parse and set succeeded.
            if (flag.parseWithCheckSetMemento(_isCalculated.IsChecked == true ? "True" : "False"))
                flag.onValueChangedByUser();
            refresh();
        }
    }
}
