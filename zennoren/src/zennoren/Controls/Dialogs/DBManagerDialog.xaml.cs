/*
 * A WPF control for browsing, filtering, editing and picking substance records held in two
 * database managers, one for the base database and one for the user database, each opened when its
 * path property is set. Table names come in through addTableName, and loadDBAsOne then reads every
 * listed table from both managers into the list box's DBNamesItemsSource and reapplies the filter
 * and the current substance. Picking a record fills the property grid, and only user records
 * enable the editor. Create, Apply and Delete write through the user manager, reload everything
 * and find the row again by table and ID. Select copies the grid into the list that getSelected
 * returns, then sets DialogResult on OwnerWindow and closes it, so OwnerWindow must be assigned
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data.SQLite;
using System.Windows.Documents;
using telrara;
using System.ComponentModel;

namespace zennoren.Controls.Dialogs
{
    public partial class DBManagerDialog : UserControl
    {
        private string _dbpath = null;
        private string _db_user_path = null;
        /// <summary>
        /// The base manager stays null until DBPath is set, and the user manager until DBUserPath
        /// is set. The load loops skip a null manager, but Create, Apply and Delete use the user
        /// manager without checking for null.
        /// </summary>
        private DBManager _db_manager = null;
        private DBManager _db_user_manager = null;

        /// <summary>
        /// Stays null until Select runs, so getSelected returns null if the dialog closes in any
        /// other way.
        /// </summary>
        private List<KeyValuePair<string, string>> _selected = null;

        public string DBPath
        {
            get
            {
                return _dbpath;
            }
            set
            {
                _dbpath = value;
                // The manager is created only on the first assignment. Later assignments close the
                // same instance, point it at the new file and reopen it.
                if (null == _db_manager)
                {
                    _db_manager = new DBManager() { IsUserDB = false };
                }

                _db_manager.close();
                _db_manager.Path = _dbpath;
                String err = _db_manager.open();
            }
        }
        public string DBUserPath
        {
            get
            {
                return _db_user_path;
            }
            set
            {
                // Works like DBPath, but IsUserDB is true. That flag is copied onto every DBName
                // this manager loads, and it is how the control tells editable rows from read-only
                // ones.
                _db_user_path = value;
                if (null == _db_user_manager)
                {
                    _db_user_manager = new DBManager() { IsUserDB = true };
                }
                _db_user_manager.close();
                _db_user_manager.Path = _db_user_path;
                String err = _db_user_manager.open();
            }
        }

        public DBManagerDialog()
        {
            InitializeComponent();

            _db_manager = null;

            _db_user_manager = null;
        }

        /// <summary>
        /// Returns a capitalized type label from the first substring that matches, checked in the
        /// order Gas, Liquid, Dust, Solid. For example, "SolidGasMixture" gives the gas label. It
        /// returns an empty string when nothing matches.
        /// </summary>
        string getTypeByTableName(string table_name)
        {
            string type = string.Empty;
            if (table_name.Contains("Gas"))
                type = "Газ";
            else if (table_name.Contains("Liquid"))
                type = "Жидкость";
            else if (table_name.Contains("Dust"))
                type = "Пыль";
            else if (table_name.Contains("Solid"))
                type = "Твердый";

            return type;
        }

        /// <summary>
        /// Creates a default row in the user database, in the table chosen by
        /// getTableNameBySubtype. It then reloads all tables and selects the new row.
        /// </summary>
        private void Create_Button_Click(object sender, RoutedEventArgs e)
        {
            DBManager manager = _db_user_manager;
            string table = getTableNameBySubtype();
            manager.CurrentTable = table;
            DBNamesItemsSource ds = list_box.ItemsSource as DBNamesItemsSource;

            List<KeyValuePair<string, string>> vals = new List<KeyValuePair<string, string>>();

            // The table is empty when cbDB has no items, and then nothing is created.
            if (!string.IsNullOrEmpty(table))
            {
                //Вычислим стандартные значения для новой записи
                List<string> cols = manager.getAllColsNames();
                // ID is skipped so the database assigns it. Name gets the "new record" resource
                // text, Type is derived from the table name, Subtype comes from cbCreateDB, and
                // every other column starts empty.
                foreach (string col in cols)
                {
                    if (col == "ID")
                        continue;
                    else if (col == "Name")
                    {
                        vals.Add(new KeyValuePair<string, string>(col, zennoren.Properties.Resources.NewRecord));
                    }
                    else if (col == "Type")
                        vals.Add(new KeyValuePair<string, string>(col, getTypeByTableName(table)));
                    else if (col == "Subtype")
                        vals.Add(new KeyValuePair<string, string>(col, getCurrentSubType()));
                    else
                        vals.Add(new KeyValuePair<string, string>(col, ""));

                }
                manager.add(vals);
                // The ID is read right after the insert. The reload that follows replaces all list
                // items, so this ID is the only way to find the new row again.
                string id = manager.getLastID();

                updateNames();

                // The list mixes rows from every table and from both managers, so a match needs
                // the user flag and the same table as well as the ID.
                foreach (DBName it in list_box.Items)
                {
                    if (it.IsUser && it.TableName == table && it.getByName("ID") == id)
                    {
                        list_box.ScrollIntoView(it);
                        list_box.SelectedItem = it;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to the first cbDB item. Create-type index 0 picks the first table containing
        /// "Solid", and index 1 the first containing "Mixture". For example, with items "GasSingle"
        /// and "SolidSingle" and index 0, the result is "SolidSingle".
        /// </summary>
        string getTableNameBySubtype()
        {
            string table = string.Empty;
            ComboBoxItem firstitem = cbDB.Items.Count > 0 ? cbDB.Items[0] as ComboBoxItem : null;
            if (null != firstitem)
                table = firstitem.Content.ToString();
            foreach (ComboBoxItem item in cbDB.Items)
            {
                string tableS = item.Content.ToString();
                if (cbCreateDB.SelectedIndex == 0 && tableS.Contains("Solid"))
                {
                    table = tableS;
                    break;
                }
                else if (cbCreateDB.SelectedIndex == 1 && tableS.Contains("Mixture"))
                {
                    table = tableS;
                    break;
                }
            }
            return table;
        }

        /// <summary>
        /// Returns text only while cbCreateDB is visible, which addTableName arranges only when
        /// more than one table is listed. Otherwise it returns an empty string.
        /// </summary>
        string getCurrentSubType()
        {
            string stype = string.Empty;
            if (cbCreateDB.Visibility == Visibility.Visible)
            {
                ComboBoxItem item = cbCreateDB.SelectedItem as ComboBoxItem;
                if (null != item)
                    stype = item.Content.ToString();
            }
            return stype;
        }

        /// <summary>
        /// Uses the same check order as getTypeByTableName but returns lowercase display labels.
        /// These are shown in the property grid for the selected record.
        /// </summary>
        string getTypeSelectedItem()
        {
            string type = string.Empty;
            DBName selected_item = list_box.SelectedItem as DBName;
            if (selected_item != null)
            {
                if (selected_item.TableName.Contains("Gas"))
                {
                    type = "газ";
                }
                else if (selected_item.TableName.Contains("Liquid"))
                {
                    type = "жидкость";
                }
                else if (selected_item.TableName.Contains("Dust"))
                {
                    type = "пыль";
                }
                else if (selected_item.TableName.Contains("Solid"))
                {
                    type = "твердое";
                }
            }
            return type;
        }

        /// <summary>
        /// "Single" is checked before "Mixture", so a table name containing both counts as single.
        /// </summary>
        string getSubtypeSelectedItem() 
        {
            string type = string.Empty;
            DBName selected_item = list_box.SelectedItem as DBName;
            if (selected_item != null)
            {
                if (selected_item.TableName.Contains("Single"))
                {
                    type = "Инд.в-во";
                }
                else if (selected_item.TableName.Contains("Mixture"))
                {
                    type = "Смесь или инд.в-во из др.атомов";
                }
            }
            return type;
        }

        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Returns an empty string when nothing is selected.
        /// </summary>
        string getCurrentValueByName(string name)
        {
            string val = string.Empty;

            DBName selected_item = list_box.SelectedItem as DBName;
            if (selected_item != null)
                val = selected_item.getByName(name);

            return val;
        }

        private void Delete_Button_Click(object sender, RoutedEventArgs e)
        {
            DeleteCurrentRecordFromDBUser();
        }

        /// <summary>
        /// Acts only on a selected user record, and only after the user answers Yes to the
        /// confirmation.
        /// </summary>
        private void DeleteCurrentRecordFromDBUser()
        {
            DBName selected_item = list_box.SelectedItem as DBName;
            if ((null != selected_item) && selected_item.IsUser)
            {
                string query = telrara.Properties.Resources.DeletingObjectQuery + " " + selected_item.Name + "?";
                string objectName = zennoren.Properties.Resources.DB;
                if (MessageBoxResult.Yes != MessageBox.Show(query.ToString(), objectName, MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question))
                {
                    return;
                }
                int sel_index = list_box.SelectedIndex;
                DBManager manager = _db_user_manager;
                manager.CurrentTable = selected_item.TableName;
                // The ID is read before updateNames, because the reload replaces the items and the
                // selection.
                manager.deleteByID(getCurrentValueByName("ID"));
                updateNames();

                // This keeps the same position, or steps back when the last row was removed. For
                // example, deleting index 4 of 5 leaves 4 items, so index 3 is selected. Deleting
                // the only row gives -1, which clears the selection.
                if (list_box.Items.Count <= sel_index)
                    sel_index--;

                if (sel_index >= 0)
                    list_box.ScrollIntoView(list_box.Items[sel_index]);
                list_box.SelectedIndex = sel_index;

            }
        }

        /// <summary>
        /// Writes the grid values back to the selected user record by its ID. The grid has no ID
        /// row, so the ID is taken from the selected item. Rows keyed "Type" or "Subtype" are left
        /// out of the update.
        /// </summary>
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            DBName selected_item = list_box.SelectedItem as DBName;
            if ((null != selected_item) && selected_item.IsUser)
            {
                DBManager manager = _db_user_manager;
                manager.CurrentTable = selected_item.TableName;
                List<KeyValuePair<string, string>> vals = new List<KeyValuePair<string, string>>();
                foreach (DBProperty prop in properties.Items)
                {
                    if (prop.Key == "Type" || prop.Key == "Subtype")
                        continue;
                    vals.Add(new KeyValuePair<string, string>(prop.Key, prop.Value));
                }

                string id = getCurrentValueByName("ID");

                manager.updateByID(id, vals);

                updateNames();

                // Reselects the edited row by table and ID after the reload.
                foreach (DBName it in list_box.Items)
                {
                    if (it.IsUser && it.TableName == selected_item.TableName && it.getByName("ID") == id)
                    {
                        list_box.SelectedItem = it;
                        break;
                    }
                }
            }
        }

        void update()
        {
            updateNames();
        }

        /// <summary>
        /// Always reloads every table through loadDBAsOne, whatever cbDB has selected.
        /// </summary>
        void updateNames()
        {
            loadDBAsOne();
        }

        private void Type_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {

        }



        /// <summary>
        /// Builds the same filter arguments as onFlterChanded. Type and subtype are empty when
        /// their combo boxes have nothing selected.
        /// </summary>
        private void tbFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            string ftype = "";
            if (cbFindType.SelectedItem != null) ftype = ((ComboBoxItem)cbFindType.SelectedItem).Content.ToString();

            string fsubType = "";
            if (cbFindSubtype.SelectedItem != null) fsubType = ((ComboBoxItem)cbFindSubtype.SelectedItem).Content.ToString();

            applyFilter(tbFind.Text, ftype, fsubType);
        }

        private void cbFindType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            onFlterChanded();
        }

        private void onFlterChanded()
        {
            string ftype = "";
            if (cbFindType.SelectedItem != null) ftype = ((ComboBoxItem)cbFindType.SelectedItem).Content.ToString();

            string fsubType = "";
            if (cbFindSubtype.SelectedItem != null) fsubType = ((ComboBoxItem)cbFindSubtype.SelectedItem).Content.ToString();

            applyFilter(tbFind.Text, ftype, fsubType);
        }

        /// <summary>
        /// Unlike loadDBAsOne, this loads only the table selected in cbDB. The list is cleared even
        /// when no table is selected, and then it stays empty.
        /// </summary>
        private void cbDB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DBNamesItemsSource ds = list_box.ItemsSource as DBNamesItemsSource;

            string current_table = CurrentTable;
            ds.Clear();

            if (!string.IsNullOrEmpty(current_table))
            {
                // The base manager comes first, so its rows come before the user rows in the list.
                DBManager[] ms = new DBManager[] { _db_manager, _db_user_manager };
                // The shared column-name registry on DBName is reset once, then extended with the
                // columns from each manager.
                DBName.clearColsNames();
                foreach (DBManager manager in ms)
                {
                    if (null == manager)
                        continue;

                    manager.CurrentTable = current_table;
                    List<string> cols = manager.getAllColsNames();
                    List<List<string>> data = manager.getAllData();

                    DBName.addColsNames(cols);
                    foreach (List<string> lst in data)
                    {
                        DBName name = new DBName(current_table, lst) { IsUser = manager.IsUserDB };
                        ds.Add(name);
                    }

                }
            }
            ds.saveItems();
            onFlterChanded();
        }

        /// <summary>
        /// After every filter change, the selection moves back to CurrentSubstance, or to the first
        /// visible item.
        /// </summary>
        private void applyFilter(string filterName, string filterType, string filterSubType)
        {
            DBNamesItemsSource ds = list_box.ItemsSource as DBNamesItemsSource;
            ds.applyFilter(filterName, filterType, filterSubType);
            selectCurrentSubstance();
        }

        /// <summary>
        /// The Select button is enabled only when exactly one item was added. On a plain
        /// deselection the grid is cleared, but gridEditor keeps its previous enabled state.
        /// </summary>
        private void list_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DBName name = null;
            if (e.AddedItems.Count == 1)
            {
                btnSelect.IsEnabled = true;
                name = (DBName)e.AddedItems[0];

                DBName namee = e.AddedItems[0] as DBName;
                bool isuser = false;
                if (namee != null)
                {
                    isuser = namee.IsUser;
                }

                gridEditor.IsEnabled = isuser;
            }
            else
                btnSelect.IsEnabled = false;

            DBPropertyItemsSource data = properties.ItemsSource as DBPropertyItemsSource;

            data.Clear();

            if (name != null)
            {
                // если не пользовательская база данных, то не даем редактировать
                bool readonly1 = !name.IsUser;
                // Type and Subtype rows go in on the iteration after Description, so they appear
                // only if some key follows Description. For example, the keys ID, Name,
                // Description, Formula give the rows Name, Description, Type, Subtype, Formula. ID
                // is never shown.
                bool was_desc = false;
                foreach (KeyValuePair<string, string> kv in name.getKeyValuePair())
                {
                    if (was_desc)
                    {//вставляем после описания тип и подтип
                        data.Add(new DBProperty(zennoren.Properties.Resources.Type, getTypeSelectedItem(), readonly1));
                        string sType = getSubtypeSelectedItem();
                        if (!string.IsNullOrEmpty(sType))
                            data.Add(new DBProperty(zennoren.Properties.Resources.Subtype, sType, readonly1));
                        was_desc = false;
                    }
                    if (kv.Key != "ID")
                        data.Add(new DBProperty(kv.Key, kv.Value, readonly1));
                    if (kv.Key == "Description")
                        was_desc = true;
                }

            }
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            OwnerWindow.Close();
        }

        public List<KeyValuePair<string, string>> getSelected()
        {
            return _selected;
        }

        public Window OwnerWindow { get; set; }

        /// <summary>
        /// The getter returns the selected cbDB text, or an empty string. The setter selects the
        /// first item whose text matches, and an unknown name leaves the selection unchanged.
        /// </summary>
        public string CurrentTable
        {
            get
            {
                ComboBoxItem item = cbDB.SelectedItem as ComboBoxItem;
                string table_name = string.Empty;
                if (null != item)
                    table_name = item.Content.ToString();

                return table_name;
            }
            set
            {
                foreach (ComboBoxItem it in cbDB.Items)
                {
                    if (it.Content.ToString() == value)
                    {
                        cbDB.SelectedItem = it;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Once more than one table is listed, the table panel is shown and the create-type
        /// controls become visible. loadDBAsOne collapses the panel again at its end.
        /// </summary>
        public void addTableName(string table_name)
        {
            cbDB.Items.Add(new ComboBoxItem()
            {
                Content = table_name
            });

            if (cbDB.Items.Count > 1)
                panelSelectTable.Visibility = Visibility.Visible;

            if (cbDB.Items.Count > 1)
            {
                lbCreateDB.Visibility = Visibility.Visible;
                cbCreateDB.Visibility = Visibility.Visible;
            }
            else
            {
                lbCreateDB.Visibility = Visibility.Collapsed;
                cbCreateDB.Visibility = Visibility.Collapsed;
            }
        }

        private void Select_Button_Click(object sender, RoutedEventArgs e)
        {
            Select();
        }

        private void list_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Select();
        }
        /// <summary>
        /// Copies every grid row into _selected, including the Type and Subtype display rows but
        /// not ID. It then points cbDB at the chosen record's table. DialogResult is true only when
        /// at least one row was copied.
        /// </summary>
        private void Select()
        {
            _selected = new List<KeyValuePair<string, string>>();
            DBPropertyItemsSource props = properties.ItemsSource as DBPropertyItemsSource;
            foreach (DBProperty item in props)
            {
                _selected.Add(new KeyValuePair<string, string>(item.Key, item.Value));
            }

            DBName nameItem = list_box.SelectedItem as DBName;
            if (nameItem != null)
            {
                foreach (ComboBoxItem item in cbDB.Items)
                {
                    if (item.Content.ToString() == nameItem.TableName)
                    {
                        cbDB.SelectedItem = item;
                        break;
                    }
                }
            }

            OwnerWindow.DialogResult = _selected.Count > 0;

            OwnerWindow.Close();
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Return selects only when the Select button is enabled. Delete goes through the same
            // confirmation as the Delete button. Both keys are marked handled.
            if (e.Key == Key.Return && btnSelect.IsEnabled)
            {
                Select();
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                DeleteCurrentRecordFromDBUser();
                e.Handled = true;
            }
        }

        private void prev_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes without setting DialogResult. Return only moves focus to the Select
            // button.
            if (e.Key == Key.Escape)
                OwnerWindow.Close();
            else if (e.Key == Key.Return)
                btnSelect.Focus();
        }

        public string CurrentSubstance { get; set; }
        /// <summary>
        /// Finds the index of the first item whose Name column equals CurrentSubstance. If there is
        /// no match, the index ends up equal to the item count and the selection is not changed.
        /// For example, for items A, B, C, "B" gives 1 and "Z" gives 3, so nothing is selected. An
        /// empty CurrentSubstance selects index 0.
        /// </summary>
        private void selectCurrentSubstance()
        {
            int ind = 0;
            if (!string.IsNullOrEmpty(CurrentSubstance))
            {
                foreach (DBName name in list_box.Items)
                {
                    if (name.getByName("Name") == CurrentSubstance)
                    {
                        break;
                    }
                    ind++;
                }
            }
            if (list_box.Items.Count > ind)
                list_box.SelectedIndex = ind;
        }

        /// <summary>
        /// Reads every cbDB table from both managers into a single list. The column registry is
        /// cleared once and then extended for each table and manager. After that come saveItems,
        /// the filter and collapsing the table panel.
        /// </summary>
        public void loadDBAsOne()
        {
            DBNamesItemsSource data = list_box.ItemsSource as DBNamesItemsSource;

            data.Clear();
            DBName.clearColsNames();
            foreach (ComboBoxItem item in cbDB.Items)
            {
                string current_table = item.Content.ToString();
                if (!string.IsNullOrEmpty(current_table))
                {
                    DBManager[] ms = new DBManager[] { _db_manager, _db_user_manager };
                    foreach (DBManager manager in ms)
                    {
                        if (null == manager)
                            continue;

                        manager.CurrentTable = current_table;
                        List<string> cols = manager.getAllColsNames();
                        List<List<string>> dat = manager.getAllData();
                        DBName.addColsNames(cols);
                        foreach (List<string> lst in dat)
                        {
                            DBName name = new DBName(current_table, lst) { IsUser = manager.IsUserDB };
                            data.Add(name);
                        }
                    }
                }
            }
            data.saveItems();
            onFlterChanded();

            panelSelectTable.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Matches on the DBName Name property, while selectCurrentSubstance reads the "Name"
        /// column through getByName. The first match is selected and scrolled into view.
        /// </summary>
        public void ScrollToItemByName(String name)
        {
            foreach (DBName it in list_box.Items)
            {
                if (it.Name == name)
                {
                    list_box.ScrollIntoView(it);
                    list_box.SelectedItem = it;
                    break;
                }
            }
        }
    }
}
