/*
 * Hosts the substance grid control as a modal window centred over the main window. On load it
 * wires itself into the control and refreshes it, so a DBFilePath set after construction takes
 * effect. Calling setObject before ShowDialog makes OK fill an existing object, and getObject
 * reads the result afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using telrara.Buses;
using telrara.Executors;
using telrara.Objects;

namespace zennoren.Controls.Dialogs
{
	/// <summary>
	/// Interaction logic for DBFlammableSubstancesDialogWindow.xaml
	/// </summary>
    public partial class DBFlammableSubstancesDialogWindow : Window
	{
		public DBFlammableSubstancesDialogWindow()
		{
			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// The owner is the window stored under MainWindow on the parameter bus, and
			// CenterOwner places the dialog over it.
			Owner = ParameterBus.getParameter<Window>("MainWindow");
			this.DataContext = this;
		}

		public string DBFilePath { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dlgDB.OwnerWindow = this;
            dlgDB.refresh();
            telrara.Buses.MessageBus.sendQuery((int)telrara.Data.CQueryType.SET_WINDOW_TO_MENU_ON_TOP, "Window", this);
        }

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Accepts without touching the control's Result, so getObject returns whatever
			// setObject supplied.
			DialogResult = true;

			Close();
		}

		public void setObject(telrara.Objects.IObject obj)
		{
			dlgDB.Result = obj;
		}

		public telrara.Objects.IObject getObject()
		{
			return dlgDB.Result;
		}
	}
}
