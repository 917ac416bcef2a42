using System.Windows;
using telrara.Buses;
using telrara.Data;

namespace zennoren
{
    /// <summary>
    /// The main window: holds every control that an instrument or view names; the controller links
    /// them. Its own File items send the framework's project queries.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public CZennoRenMainController Controller { get; set; }

        private void OpenProject_Click(object sender, RoutedEventArgs e)
        {
            MessageBus.sendQuery((int)CQueryType.OPEN_PROJECT);
        }

        private void SaveProject_Click(object sender, RoutedEventArgs e)
        {
            MessageBus.sendQuery((int)CQueryType.SAVE_PROJECT);
        }

        private void SaveProjectAs_Click(object sender, RoutedEventArgs e)
        {
            MessageBus.sendQuery((int)CQueryType.SAVE_PROJECT_AS);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
