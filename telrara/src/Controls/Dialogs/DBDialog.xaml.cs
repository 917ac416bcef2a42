/*
 * Shows a name–value dictionary as grid rows and lets the user pick one. A host sets DB and
 * OwnerWindow and then calls refresh. OK, or a double-click on a row, copies the selected row into
 * Result and closes the owner window with a true dialog result. If nothing is selected, the window
 * closes with a false result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace telrara.Controls.Dialogs
{
    public class DBRecord
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// Логика взаимодействия для DBDialog.xaml
    /// </summary>
    public partial class DBDialog : UserControl
    {
        public DBDialog()
        {
            DB = null;
            InitializeComponent();
            Result = new KeyValuePair<string, double>();
        }

        public void refresh()
        {
            // DB is copied into a new row list on each call, so later changes to the dictionary
            // appear only after another refresh.
            dataGrid.ItemsSource = LoadCollectionData();
        }
        private List<DBRecord> LoadCollectionData()
        {
            List<DBRecord> records = new List<DBRecord>();
            // A null DB yields an empty grid.
            if (DB != null)
            {
                foreach (var item in DB)
                {
                    records.Add(new DBRecord() { Name = item.Key, Value = item.Value });
                }
            }
            return records;
        }

        public Dictionary<string, double> DB { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // OwnerWindow has to be set before OK is used, since the dialog result and closing
            // both go through it.
            Window wnd = OwnerWindow;
            if (dataGrid.SelectedItem is DBRecord)
            {
                DBRecord rec = ((DBRecord)dataGrid.SelectedItem);
                Result = new KeyValuePair<string, double>(rec.Name, rec.Value);
                wnd.DialogResult = true;
            }          
            else
                wnd.DialogResult = false;

            wnd.Close();
        }

        public KeyValuePair<string, double> Result { get; private set; }

        private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click with no selected row does nothing.
            if (dataGrid.SelectedIndex >= 0)
            {
                btnOK_Click(sender, e);
            }
        }

        public Window OwnerWindow { get; set; }
    }
}
