using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using telrara.Helpers;
using telrara.Objects;

namespace telrara.Controls
{
    /// <summary> A colour swatch; a click opens the colour dialog. The value is the ARGB number. </summary>
    public class CColorPropertyEditor : PropertyEditor
    {
        private Button _swatch;

        protected override FrameworkElement createValueControl()
        {
            _swatch = new Button { MinHeight = 20 };
            _swatch.Click += (s, e) => pickColor();
            return _swatch;
        }

        protected override void showValue(IProperty property)
        {
            var value = property.getValueAsObject();
            // An undefined group or a non-int value shows a transparent swatch.
            _swatch.Background = property.IsUndefinedState || !(value is int argb) ? Brushes.Transparent : new SolidColorBrush(ColorHelper.ToColorWMC(argb));
        }

        private void pickColor()
        {
            if (LinkedProperty == null)
                return;
            // using disposes the WinForms dialog.
            using (var dialog = new System.Windows.Forms.ColorDialog { FullOpen = true })
            {
                if (LinkedProperty.getValueAsObject() is int argb)
                    dialog.Color = System.Drawing.Color.FromArgb(argb);
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    commit(dialog.Color.ToArgb().ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
