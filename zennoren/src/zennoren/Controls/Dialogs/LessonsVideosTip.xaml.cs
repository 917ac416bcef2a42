/*
 * Shows a tip that offers lesson-video links: clicking a link opens its address through the
 * operating system shell, and ticking the box saves the "ShowLessonsVideosTip" setting.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using telrara.Buses;

namespace zennoren.Controls.Dialogs
{
    public partial class LessonsVideosTip : UserControl
    {
        public LessonsVideosTip()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute URI is passed as the file name to start, so the default handler opens
            // it; marking the event handled stops further navigation processing.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            // The stored value is the inverse of the box, so ticking it saves false for
            // "ShowLessonsVideosTip".
            ConfigBus.setParameter("ShowLessonsVideosTip", !cb.IsChecked.Value);
        }
    }
}
