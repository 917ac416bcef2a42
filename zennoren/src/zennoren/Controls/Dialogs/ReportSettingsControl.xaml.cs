/*
 * A settings panel whose sliders can be stepped with the mouse wheel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ReportSettingsControl.xaml
    /// </summary>
    public partial class ReportSettingsControl : UserControl
    {
        public ReportSettingsControl()
        {
            InitializeComponent();
        }

        private void Slider_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var slider = sender as Slider;
            if (slider != null)
            {
                // Each wheel event moves the value 0.1 up or down by its direction, whatever the
                // size of Delta; marking it handled stops the wheel from also scrolling the
                // surrounding view.
                slider.Value += Math.Sign(e.Delta) * 0.1;
                e.Handled = true;
            }
        }
    }
}
