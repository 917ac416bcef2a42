/*
 * Opens the substance database window as a modal dialog in two ways: for browsing (show_dialog)
 * and for picking a substance for the model (show_dialog_for_select_substance). Both entry points
 * follow the same steps. They create the window and ask the message bus to put it on top of the
 * menu. They point the embedded dlgDB control at ZennoRen.db and ZennoRenUser.db under the common
 * application folder, apply the filter, select the current substance, and then block in
 * ShowDialog. The window's state, position and size persist through ConfigBus: Window_Initialized
 * reads them and Window_Unloaded writes them, under the same DBWindow* keys.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using zennoren.Objects;
using System;
using System.Windows;
using System.Windows.Input;

namespace BDConvertorForZennoRen.DBManager
{
    /// <summary>
    /// Логика взаимодействия для DBManagerSingleWindow.xaml
    /// </summary>
    public partial class DBManagerSingleWindow : Window
    {
        public DBManagerSingleWindow()
        {
            InitializeComponent();
            // CenterOwner works only if an owner is set; the SET_WINDOW_TO_MENU_ON_TOP query below
            // is expected to provide one.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // DataContext is the window itself, so XAML bindings resolve against its members;
            // dlgDB gets the window as its OwnerWindow.
            this.DataContext = this;
            dlgDB.OwnerWindow = this;
        }

        /// <summary>
        /// Only stores the path on dlgDB; both static entry points set both paths before calling
        /// onFlterChanged and selectCurrentSubstance.
        /// </summary>
        public void setDBPath(string db_path)
        {
            dlgDB.DBPath = db_path;
        }

        public void setDBUserPath(string db_user_path)
        {
            dlgDB.DBUserPath = db_user_path;
        }

        /// <summary>
        /// Always returns true: hasResult is never changed, ShowDialog's result is not read, and an
        /// exception is shown in a message box rather than passed on.
        /// </summary>
        public static bool show_dialog()
        {
            bool hasResult = true;



            try
            {
                var window = new DBManagerSingleWindow();
                MessageBus.sendQuery((int)telrara.Data.CQueryType.SET_WINDOW_TO_MENU_ON_TOP, "Window", window);

                var db_path = CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRen.db");
                var db_user_path = CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRenUser.db");

                window.setDBPath(db_path);
                window.setDBUserPath(db_user_path);

                // The filter is applied first and the current substance selected after it, the
                // same order the selection dialog uses.
                window.dlgDB.onFlterChanged();

                window.dlgDB.selectCurrentSubstance();

                window.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message);
            }


            return hasResult;
        }

        /// <summary>
        /// Returns true only when the dialog closes with DialogResult true. In every other case,
        /// including an exception caught below, substance_result stays null and the result is
        /// false.
        /// </summary>
        public static bool show_dialog_for_select_substance(string table_name, string substance_name, out IBurnableSubstance substance_result)
        {
            bool hasResult = false;

            substance_result = null;

            try
            {
                var window = new DBManagerSingleWindow();
                MessageBus.sendQuery((int)telrara.Data.CQueryType.SET_WINDOW_TO_MENU_ON_TOP, "Window", window);

                string fileName = @"db\ZennoRen.db";
                var db_path = CCommonFunctions.getFullFileNameFromCommonApp(fileName);

                var db_user_path = CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRenUser.db");

                try
                {
                    // Copies the bundled database from the exe's data folder over the common copy
                    // when the two differ; a failure is only shown, and the dialog still opens
                    // whatever file is at db_path.
                    CCommonFunctions.CheckFileAndReplaceIfDifferent(CCommonFunctions.getFullFileNameFromExeApp("data\\" + fileName), db_path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                window.setDBPath(db_path);
                window.setDBUserPath(db_user_path);


                // The array order is the item order of cbFindType, since k becomes its
                // SelectedIndex. Matching uses Contains and the first hit wins: "CSingleGas"
                // matches "Gas", so the index is 0. A name matching none leaves the combo as it
                // is, and a null table_name throws into the outer catch.
                string[] tables = { "Gas", "Liquid", "Dust", "Solid" };


                for (int k = 0; k < tables.Length; k++)
                {
                    if (table_name.Contains(tables[k]))
                    {
                        window.dlgDB.cbFindType.SelectedIndex = k;
                        break;
                    }
                }

                // The type filter is hidden so the user stays on the type chosen above, and the
                // Select button is shown for confirming a pick.
                window.dlgDB.panelFilterByType.Visibility = Visibility.Collapsed;
                window.dlgDB.Select.Visibility = Visibility.Visible;

                window.dlgDB.onFlterChanged();
                window.dlgDB.CurrentSubstance = substance_name;
                window.dlgDB.selectCurrentSubstance();

                // Диалог будет показан и вернёт true/false
                // если ПОльз нажал Кнопка1, он получит true
                // если ПОльз нажал Отмяна, он получит false
                bool? dialogResult = window.ShowDialog();
                var select = window.dlgDB.getSelected();
                var selectedTableName = window.dlgDB.getSelectedTableName();

                // Отработка и устранение null
                if (dialogResult == true)
                {
                    // A substance already in the model is reused; otherwise a new object is
                    // created and ObjectListChanged is sent to tell the rest of the program.
                    if (!window.dlgDB.IsSelectedSubstanceExistsInModel(out substance_result))
                    {
                        substance_result = window.dlgDB.CreateSubstanceObjectBySelectedName();
                        MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, null);
                    }

                    hasResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception: " + ex.Message);
            }


            return hasResult;
        }
        
        /// <summary>
        /// Closing here leaves DialogResult unset, so ShowDialog does not return true and the
        /// selection dialog reports no result.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Left, Top, Width and Height are truncated to int before they are stored; the state
            // is stored as its enum name so Window_Initialized can parse it back.
            ConfigBus.setParameter("DBWindowState", WindowState.ToString());
            ConfigBus.setParameter("DBWindowLeft", (int)Left);
            ConfigBus.setParameter("DBWindowTop", (int)Top);
            ConfigBus.setParameter("DBWindowWidth", (int)(Width));
            ConfigBus.setParameter("DBWindowHeight", (int)(Height));
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Enum.Parse throws if the stored string is not a WindowState name. When nothing is
            // stored, the defaults are Normal, position 0,0 and the Width and Height the window
            // already has from its XAML.
            WindowState state = (WindowState)Enum.Parse(WindowState.GetType(), ConfigBus.getParameter<string>("DBWindowState", WindowState.Normal.ToString()));
            int left = ConfigBus.getParameter<int>("DBWindowLeft", 0);
            int top = ConfigBus.getParameter<int>("DBWindowTop", 0);

            int width = ConfigBus.getParameter<int>("DBWindowWidth", (int)this.Width);
            int height = ConfigBus.getParameter<int>("DBWindowHeight", (int)this.Height);

            WindowState = state;
            Left = left;
            Top = top;
            this.Width = width;
            this.Height = height;

        }
    }
}
