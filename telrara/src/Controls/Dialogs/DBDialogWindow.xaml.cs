/*
 * Hosts DBDialog in a modal window centred on the window stored under "MainWindow" in
 * ParameterBus. On Loaded, it makes itself the dialog's owner, loads the dictionary for DBFilePath
 * and fills the grid. After ShowDialog returns, the caller reads the chosen pair through
 * getDBDialog.
 */
using telrara.Buses;
using telrara.Objects;
using System.Windows;
using System.Windows.Controls;

namespace telrara.Controls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для DBDialogWindow.xaml
    /// </summary>
    public partial class DBDialogWindow : Window
    {
        
        public DBDialogWindow()
        {
            InitializeComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            Owner = ParameterBus.getParameter<System.Windows.Window>("MainWindow", null);

            this.DataContext = this;
        }

        public string DBFilePath { get; set; }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dlgDB.OwnerWindow = this;
            dlgDB.DB = CSelectDBPropery.getDB(DBFilePath);
            dlgDB.refresh();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Accepts without touching the dialog's Result, which keeps its earlier value: an
            // empty pair if no row was confirmed.
            DialogResult = true;
            Close();
        }

        

        public DBDialog getDBDialog()
        {
            return dlgDB;
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Closing without setting DialogResult makes ShowDialog return false.
                Close();
            }
        }
    }
}
