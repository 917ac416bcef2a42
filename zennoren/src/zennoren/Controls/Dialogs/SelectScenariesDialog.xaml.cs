/*
 * Defines a scenario row of display strings and a modal dialog, centred over the main window, that
 * receives a list of calculation tasks. The dialog is its own DataContext, so its XAML binds to
 * its own members. OK closes it with DialogResult true.
 */
using zennoren.BaseClasses.Calculation;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace zennoren.Controls.Dialogs
{
    public class CScenario
    {
        private const string sNotSupported = "-";

        public string OutdoorCaption { get; }
        public string IncidentCaption { get; }
        public string IncidentD { get; }
        public string IncidentQ { get; }
        public string EventCaption { get; }
        public string EventP { get; }
        public string TaskWindVelocity { get; }
        public string TaskWindDirection { get; }
        public string TaskProbability {get;}
    }

    /// <summary>
    /// Interaction logic for SelectScenariesDialog.xaml
    /// </summary>
    public partial class SelectScenariesDialog : Window
    {
        public SelectScenariesDialog(System.Collections.Generic.List<ICalcTask> tasksList)
        {
            _AllTasksList = tasksList;
            this.InitializeComponent();
            this.DataContext = this;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The owner is the window stored under MainWindow on the parameter bus, and
            // CenterOwner places the dialog over it.
            this.Owner = telrara.Buses.ParameterBus.getParameter<Window>("MainWindow");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Once loaded, the window passes itself to the message bus with the
            // SET_WINDOW_TO_MENU_ON_TOP query.
            telrara.Buses.MessageBus.sendQuery((int)telrara.Data.CQueryType.SET_WINDOW_TO_MENU_ON_TOP, "Window", this);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Makes ShowDialog return true to the caller.
            DialogResult = true;

            Close();
        }

        private List<ICalcTask> _AllTasksList = null;
    }
}
