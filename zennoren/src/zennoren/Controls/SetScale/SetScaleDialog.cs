/*
 * Modal window that asks for a positive scale factor and exposes it through Scale. Return or the
 * button accept the text, and Escape cancels. SetScale validates accepted text and closes the
 * window only when the text is valid or the dialog was cancelled.
 */
using System.Windows;
using System.Windows.Input;
using telrara.Buses;
using telrara.Common;

namespace zennoren.Controls.SetScale {

    public partial class SetScaleDialog : Window {

        public double Scale { get; set; } = 1.00;

        public SetScaleDialog(Window owner = null) {

            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Without an explicit owner, the window stored under "MainWindow" in ParameterBus is
            // used, so CenterOwner has a window to centre on.
            if (owner == null) owner = ParameterBus.getParameter("MainWindow", default(Window));
            Owner = owner;
        }

        #region Execute Command Window 

        private void Window_Loaded(object sender, RoutedEventArgs e) {

            // Shows the current Scale with two decimals, focused and selected, so typing replaces
            // it.
            tbScale.Text = Scale.ToString("0.00");
            Keyboard.Focus(tbScale);
            tbScale.SelectAll();
            Resources["UIScale"] = ConfigBus.UIScale;
        }

        private void SetScale(bool success, string scale) {

            if (success) {

                double d;
                // Zero, negative or unparsable text shows an error and returns, keeping the dialog
                // open for correction; a cancel skips validation and leaves Scale unchanged.
                if (CCommonFunctions.TryStrToDouble(scale, out d) && d > 0) Scale = d;
                else {

                    MessageBox.Show("Параметр \"Масштаб\" должен быть числом и больше нуля",
                                    @"ZennoRen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            DialogResult = success;
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            SetScale(true, tbScale.Text);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape || e.Key == Key.Return) SetScale(e.Key == Key.Return, tbScale.Text);
        }

        #endregion
    }
}
