/*
 * Modal about window centred on the main window taken from ParameterBus. When it loads, it shows
 * the remaining days, the program version and the UI scale. Escape, Return or the button close it
 * with a true dialog result.
 */
using telrara.Buses;
using System.Windows;
using System.Windows.Input;
using System;


namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // With the null default, a missing "MainWindow" parameter leaves the window with no
            // owner to centre on.
            Owner = ParameterBus.getParameter<Window>("MainWindow", null);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var daysLeft = Enigma_IDE64.EP_TrialDaysLeft();
            // Trial days are shown while positive; once they reach zero or less, the days left on
            // the registration key are shown instead.
            if (daysLeft > 0)
            {
                lblDaysCount.Content = daysLeft.ToString();
            }
            else
            {
                int dl = Enigma_IDE64.EP_RegKeyDaysLeft();
                lblDaysCount.Content = dl.ToString();
            }

            // A missing version parameter yields just "v".
            var version = "v" + ParameterBus.getParameter<string>("ProgramVersionString", "");
            lblVersion.Content = version;
            Resources["UIScale"] = ConfigBus.UIScale;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Both keys accept the dialog, exactly as clicking the button does.
            if (e.Key == Key.Escape || e.Key == Key.Return)
                Button_Click(null, null);
        }

        private void lblReestr_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://reestr.digital.gov.ru/search/?q=ZennoRen");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
