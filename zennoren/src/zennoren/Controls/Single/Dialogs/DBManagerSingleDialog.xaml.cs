/*
 * A WPF control that lists substance records from two databases, a base one and a user one, and
 * lets the user browse, edit and pick them. Setting DBPath and DBUserPath opens the two managers.
 * onFlterChanged rebuilds the list from both managers for the tables chosen by the type and
 * subtype combo boxes, then applies the name filter and reselects CurrentSubstance. Each create,
 * copy, apply and delete handler works in the same order: point the user manager at the record's
 * table, change the data, reload everything, then find the affected row again by table and ID.
 * Those handlers use the user manager directly, so DBUserPath must be set before they run.
 */
using zennoren.BaseClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Device.Location;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using telrara.Buses;
using telrara.Model;
using telrara.Executors;
using telrara.Objects;
using zennoren.Objects;

namespace zennoren.Controls.Single.Dialogs
{
    /// <summary>
    /// Логика взаимодействия с DBManagerSingleDialog
    /// </summary>
    public partial class DBManagerSingleDialog : UserControl
    {
        private string _dbpath;
        private string _db_user_path;

        /// <summary>
        /// Setting the path reuses the base manager. It closes whatever the manager had open, then
        /// reopens it on the new path.
        /// </summary>
        public string DBPath
        {
            get { return _dbpath; }
            set
            {
                _dbpath = value;
                if (_db_manager == null)
                {
                    // The manager is created on first assignment with IsUserDB false. load_table
                    // copies that flag onto every row, so base rows are never editable in the
                    // panel.
                    _db_manager = new zennoren.DBManager() { IsUserDB = false };
                }
                _db_manager.close();
                _db_manager.Path = _dbpath;
                string res = _db_manager.open();
            }
        }

        /// <summary>
        /// This is the user-database counterpart of DBPath. With IsUserDB true, its rows are the
        /// only ones that create, copy, apply and delete act on.
        /// </summary>
        public string DBUserPath
        {
            get { return _db_user_path; }
            set
            {
                _db_user_path = value;
                if (_db_user_manager == null)
                {
                    _db_user_manager = new zennoren.DBManager() { IsUserDB = true };
                }
                _db_user_manager.close();
                _db_user_manager.Path = _db_user_path;
                string res = _db_user_manager.open();
            }
        }

        private zennoren.DBManager _db_manager = null;
        private zennoren.DBManager _db_user_manager = null;
        /// <summary>
        /// Both managers start null, so load_table skips them until the path properties are
        /// assigned. DataContext is set to the control itself so the XAML can bind to its
        /// properties.
        /// </summary>
        public DBManagerSingleDialog()
        {
            InitializeComponent();
            _db_manager = null;
            _db_user_manager = null;

            // Index 0 on both combos makes getTableNameByTypeAndSubtype return an empty name.
            // CurrentTables then expands to the two gas tables.
            cbFindType.SelectedIndex = 0;
            cbFindSubtype.SelectedIndex = 0;
            this.DataContext = this;
        }

        /// <summary>
        /// Inserts a new row into the user table selected by the combos. Every column except ID is
        /// empty, and Name is set to the NewRecord resource. The new ID is read back with getLastID
        /// so the fresh row can be found after the reload.
        /// </summary>
        private void Create_Button_Click(object sender, RoutedEventArgs e)
        {
            zennoren.DBManager db_user_manager = _db_user_manager;
            string tableName = CurrentTable;
            db_user_manager.CurrentTable = tableName;
            List<KeyValuePair<string, string>> kvp_list = new List<KeyValuePair<string, string>>();

            // The name is empty when the filter covers several tables, so nothing is inserted
            // then. cbFindType_SelectionChanged also disables the button in that case.
            if (!string.IsNullOrEmpty(tableName))
            {
                List<string> cols = db_user_manager.getAllColsNames();
                foreach (var item in cols)
                {
                    // ID is left out of the insert and read back afterwards.
                    if (item == "ID") continue;
                    if (item == "Name") kvp_list.Add(new KeyValuePair<string, string>(item, Properties.Resources.NewRecord));
                    else kvp_list.Add(new KeyValuePair<string, string>(item, ""));
                }
                db_user_manager.add(kvp_list);
                string new_id = db_user_manager.getLastID();
                updateNames();

                // The match needs IsUser, table and ID together, because a base row or a row of
                // another table may carry the same ID.
                foreach (zennoren.Controls.Dialogs.DBName item in list_box.Items)
                {
                    if (item.IsUser == true && item.TableName == tableName && item.getByName("ID") == new_id)
                    {
                        list_box.ScrollIntoView(item);
                        list_box.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the combo indexes to a single table. For gas (type 0) and liquid (type 1), subtype
        /// 1 means single and subtype 2 means mixture. Subtype 0 leaves the name empty, which means
        /// "all subtypes". Types 2 and 3 map to CDust and CSolid whatever the subtype; any other
        /// index gives an empty name. Example: type 1 with subtype 2 gives CMixtureLiquid.
        /// </summary>
        private string getTableNameByTypeAndSubtype()
        {
            string tablename = string.Empty;
            if (cbFindType.SelectedIndex == 0)
            {
                if (cbFindSubtype.SelectedIndex == 1) tablename = "CSingleGas";
                else if (cbFindSubtype.SelectedIndex == 2) tablename = "CMixtureGas";
            }
            else if (cbFindType.SelectedIndex == 1)
            {
                if (cbFindSubtype.SelectedIndex == 1) tablename = "CSingleLiquid";
                else if (cbFindSubtype.SelectedIndex == 2) tablename = "CMixtureLiquid";
            }
            else if (cbFindType.SelectedIndex == 2)
            {
                tablename = "CDust";
            }
            else if (cbFindType.SelectedIndex == 3)
            {
                tablename = "CSolid";
            }
            return tablename;
        }


        /// <summary>
        /// Expands an empty CurrentTable to both tables of the chosen type. For gas that is
        /// CSingleGas and CMixtureGas, for liquid CSingleLiquid and CMixtureLiquid. Any other index
        /// yields an empty list, so onFlterChanged loads nothing.
        /// </summary>
        private List<string> getTablesNamesByTypeAndSubtype()
        {
            List<string> tablenames = new List<string>();
            string tablename = CurrentTable;
            if (string.IsNullOrEmpty(tablename))
            {
                //Если выбрано "все типы"
                if (cbFindType.SelectedIndex == 0)
                {
                    tablenames.Add("CSingleGas");
                    tablenames.Add("CMixtureGas");
                }
                else if (cbFindType.SelectedIndex == 1)
                {
                    tablenames.Add("CSingleLiquid");
                    tablenames.Add("CMixtureLiquid");
                }
            }
            else tablenames.Add(tablename);
            return tablenames;
        }

        /// <summary>
        /// Returns the named column of the selected list item, or an empty string when nothing is
        /// selected.
        /// </summary>
        private string getCurrentValueByName(string name)
        {
            string val = string.Empty;
            zennoren.Controls.Dialogs.DBName dbn = list_box.SelectedItem as zennoren.Controls.Dialogs.DBName;

            if (dbn != null)
                val = dbn.getByName(name);

            return val;
        }

        /// <summary>
        /// Copies the selected record, base or user, into the user table of the same name. The
        /// values come from the property panel through getSelected, not from the stored row, so
        /// edits shown there but not yet applied are copied too.
        /// </summary>
        private void Copy_Button_Click(object sender, RoutedEventArgs e)
        {
            zennoren.Controls.Dialogs.DBName dbn = list_box.SelectedItem as zennoren.Controls.Dialogs.DBName;

            if (dbn != null)
            {
                if (!string.IsNullOrEmpty(dbn.TableName))
                {
                    zennoren.DBManager db_user_manager = _db_user_manager;
                    string tableName = dbn.TableName;
                    db_user_manager.CurrentTable = tableName;

                    // The panel holds no ID row, because list_box_SelectionChanged skips it. The
                    // insert therefore never carries the source ID.
                    List<KeyValuePair<string, string>> kvp_list_source = getSelected();
                    // Type and Subtype are display rows that list_box_SelectionChanged inserts,
                    // not table columns, so they are dropped. Name gets the " - Копия" suffix, so
                    // a copy of "A" becomes "A - Копия".
                    List<KeyValuePair<string,string>> kvp_list_target = kvp_list_source
                            .Where(kvp => kvp.Key != "Type")
                            .Where(kvp => kvp.Key != "Subtype")
                            .Select
                            (
                                kvp => kvp.Key.Equals("Name") ?
                                    new KeyValuePair<string, string>(kvp.Key, kvp.Value + " - Копия") :
                                    kvp
                            )
                            .ToList();
                    db_user_manager.add(kvp_list_target);
                    string new_id = db_user_manager.getLastID();
                    updateNames();
                    foreach (zennoren.Controls.Dialogs.DBName item in list_box.Items)
                    {
                        if (item.IsUser == true && item.TableName == tableName && item.getByName("ID") == new_id)
                        {
                            list_box.ScrollIntoView(item);
                            list_box.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
        }
           
        private void Delete_Button_Click(object sender, RoutedEventArgs e)
        {
            DeleteCurrentRecordFromDBUser();
        }

        /// <summary>
        /// Deletes the selected row only when it comes from the user database; base rows are
        /// ignored. The user must confirm with a question built from the DeletingObjectQuery text,
        /// the record's name and a question mark.
        /// </summary>
        private void DeleteCurrentRecordFromDBUser()
        {
            zennoren.Controls.Dialogs.DBName dbn = list_box.SelectedItem as zennoren.Controls.Dialogs.DBName;

            if (dbn != null)
            {
                if (dbn.IsUser == true)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(telrara.Properties.Resources.DeletingObjectQuery);
                    sb.Append(" ");
                    sb.Append(dbn.Name);
                    sb.Append("?");
                    string mess = sb.ToString();
                    string carCaption = zennoren.Properties.Resources.DB;

                    if (MessageBox.Show(mess, carCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }

                    // The index is saved before the reload so the selection can stay near the
                    // deleted row.
                    int curInd = list_box.SelectedIndex;
                    zennoren.DBManager db_user_manager = _db_user_manager;
                    db_user_manager.CurrentTable = dbn.TableName;
                    db_user_manager.deleteByID(getCurrentValueByName("ID"));
                    updateNames();
                    // If the deleted row was last, the saved index now points past the end and
                    // moves back one. Example: deleting index 4 of 5 leaves 4 items, so index 3 is
                    // selected. Emptying the list gives -1, which clears the selection.
                    if (list_box.Items.Count <= curInd)
                        curInd--;

                    if (curInd >= 0)
                        list_box.ScrollIntoView(list_box.Items[curInd]);
                    list_box.SelectedIndex = curInd;
                }
            }
        }

        /// <summary>
        /// Writes the panel values back to the selected user row, found by its ID. Type and Subtype
        /// are skipped because they are display rows, and ID is not in the panel, so it is never
        /// changed. After the reload the same row is selected again, but it is not scrolled into
        /// view.
        /// </summary>
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            zennoren.Controls.Dialogs.DBName dbn = list_box.SelectedItem as zennoren.Controls.Dialogs.DBName;

            if (dbn != null)
            {
                if (dbn.IsUser == true)
                {
                    zennoren.DBManager db_user_manager = _db_user_manager;
                    db_user_manager.CurrentTable = dbn.TableName;
                    List<KeyValuePair<string, string>> kvp_list = new List<KeyValuePair<string, string>>();
                    foreach (zennoren.Controls.Dialogs.DBProperty item in properties.Items)
                    {
                        if (item.Key == "Type") continue;
                        if (item.Key == "Subtype") continue;
                        kvp_list.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                    }

                    string id = getCurrentValueByName("ID");
                    db_user_manager.updateByID(id, kvp_list);
                    updateNames();

                    foreach (zennoren.Controls.Dialogs.DBName item in list_box.Items)
                    {
                        if (item.IsUser == true && item.TableName == dbn.TableName && item.getByName("ID") == id)
                        {
                            list_box.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every data change goes through the full reload in onFlterChanged.
        /// </summary>
        private void updateNames()
        {
            onFlterChanged();
        }

        private void Type_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Create is allowed only when the filter resolves to exactly one table.
        /// </summary>
        private void cbFindType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //применение фильтра
            buttonCreate.IsEnabled = !string.IsNullOrEmpty(CurrentTable);
            onFlterChanged();
        }

        /// <summary>
        /// Rebuilds the list. The subtype panel is hidden for dust and solid (type index above 1).
        /// </summary>
        public void onFlterChanged()
        {
            panelFilterSubType.Visibility = cbFindType.SelectedIndex > 1 ? Visibility.Hidden : Visibility.Visible;

            // The column-name registry belongs to the DBName type and is shared by all rows. It is
            // cleared here and refilled by each load_table call.
            zennoren.Controls.Dialogs.DBName.clearColsNames();

            // Base and user rows are gathered separately so each group can be sorted by Name.
            // Concatenating them puts every base row before every user row.
            zennoren.Controls.Dialogs.DBNamesItemsSource dbns = new zennoren.Controls.Dialogs.DBNamesItemsSource();
            zennoren.Controls.Dialogs.DBNamesItemsSource dbns_user = new zennoren.Controls.Dialogs.DBNamesItemsSource();
            foreach (var tableName in CurrentTables)
            {
                if (!string.IsNullOrEmpty(tableName))
                {
                    load_table(dbns, _db_manager, tableName);
                    load_table(dbns_user, _db_user_manager, tableName);
                }
            }

            // The list box's existing ItemsSource is cleared and refilled in place, so it must
            // already be a DBNamesItemsSource. saveItems is called before the name filter is
            // applied.
            zennoren.Controls.Dialogs.DBNamesItemsSource dbns_all = list_box.ItemsSource as zennoren.Controls.Dialogs.DBNamesItemsSource;
            dbns_all.Clear();

            var byNameBase = from x in dbns orderby x.Name select x;
            var byNameUser = from x in dbns_user orderby x.Name select x;

            foreach (var item in byNameBase.Concat(byNameUser)) dbns_all.Add(item);

            dbns_all.saveItems();

            applyFilter(tbFind.Text);
        }

        /// <summary>
        /// A null manager is skipped, which is the case before its path is set. Setting
        /// CurrentTable here changes the manager's shared state, so each edit handler sets its own
        /// table before acting. Every row becomes a DBName tagged with its table and with the
        /// manager's IsUserDB flag.
        /// </summary>
        private void load_table(zennoren.Controls.Dialogs.DBNamesItemsSource item_source, zennoren.DBManager db_manager, string table_name)
        {
            if (db_manager == null) return;

            db_manager.CurrentTable = table_name;
            List<string> cols = db_manager.getAllColsNames();
            List<List<string>> list = db_manager.getAllData();

            zennoren.Controls.Dialogs.DBName.addColsNames(cols);

            foreach (List<string> item in list)
            {
                zennoren.Controls.Dialogs.DBName dbn = new zennoren.Controls.Dialogs.DBName(table_name, item) { IsUser = db_manager.IsUserDB };
                item_source.Add(dbn);
            }
        }


        /// <summary>
        /// Filters only by name, passing empty strings for the other two criteria. It then
        /// reselects CurrentSubstance.
        /// </summary>
        private void applyFilter(string filterName)
        {
            zennoren.Controls.Dialogs.DBNamesItemsSource src = list_box.ItemsSource as zennoren.Controls.Dialogs.DBNamesItemsSource;
            src.applyFilter(filterName, "", "");
            selectCurrentSubstance();
        }

        /// <summary>
        /// Fills the property panel for the newly selected row. The editor panel is enabled only
        /// for a single added user row. When the selection is just cleared, the editor keeps its
        /// previous state.
        /// </summary>
        private void list_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            zennoren.Controls.Dialogs.DBName dbn = null;

            if (e.AddedItems.Count == 1)
            {
                dbn = (zennoren.Controls.Dialogs.DBName)e.AddedItems[0];

                bool editble = false;
                zennoren.Controls.Dialogs.DBName dbne = e.AddedItems[0] as zennoren.Controls.Dialogs.DBName;
                if (dbne != null)
                {
                    editble = dbne.IsUser;
                }

                pnlEditor.IsEnabled = editble;
            }

            zennoren.Controls.Dialogs.DBPropertyItemsSource src = properties.ItemsSource as zennoren.Controls.Dialogs.DBPropertyItemsSource;
            src.Clear();

            if (dbn != null)
            {
                // The third DBProperty argument is true for base rows and false for user rows.
                bool editble = ! dbn.IsUser;
                bool isStartInsert = false;

                string type = getTypeByTableName(dbn.TableName);
                string subtype = getSubtypeByTableName(dbn.TableName);

                // Columns are shown in row order without ID. The Type and Subtype rows are
                // inserted just before the column that follows Description. If Description is the
                // last column, they are never shown.
                foreach (KeyValuePair<string, string> item in dbn.getKeyValuePair())
                {
                    if (isStartInsert)
                    {
                        if (!string.IsNullOrEmpty(type))
                            src.Add(new zennoren.Controls.Dialogs.DBProperty("Type", type, editble));
                        if (!string.IsNullOrEmpty(subtype))
                            src.Add(new zennoren.Controls.Dialogs.DBProperty("Subtype", subtype, editble));
                        isStartInsert = false;
                    }

                    if (item.Key != "ID")
                        src.Add(new zennoren.Controls.Dialogs.DBProperty(item.Key, item.Value, editble));

                    if (item.Key == "Description")
                        isStartInsert = true;
                }
            }

            // Select needs a selected row. Add to project is checked again on every selection
            // change.
            Select.IsEnabled = (dbn != null);
            btnAddToProject.IsEnabled = IsAddToProjectEnabled;
        }

        /// <summary>
        /// Derives the type label from a substring of the table name; unknown names give an empty
        /// string. Example: CMixtureLiquid gives the Liquid resource.
        /// </summary>
        private string getTypeByTableName(string tableName)
        {
            string type = string.Empty;
            if (tableName.Contains("Gas")) type = Properties.Resources.Gas;
            else if (tableName.Contains("Liquid")) type = Properties.Resources.Liquid;
            else if (tableName.Contains("Dust")) type = Properties.Resources.Dust;
            else if (tableName.Contains("Solid")) type = Properties.Resources.Solid;
            return type;
        }

        /// <summary>
        /// Only the gas and liquid tables contain Single or Mixture. Dust and solid rows therefore
        /// get an empty subtype, and no Subtype row is shown for them.
        /// </summary>
        private string getSubtypeByTableName(string tableName)
        {
            string subtype = string.Empty;
            if (tableName.Contains("Single")) subtype = Properties.Resources.IndividualSubstance;
            else if (tableName.Contains("Mixture")) subtype = Properties.Resources.MixAndIndividualOtherAtoms;
            return subtype;
        }

        /// <summary>
        /// Closes the window without setting DialogResult.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            OwnerWindow.Close();
        }
                
        /// <summary>
        /// OwnerWindow must be shown with ShowDialog, because WPF rejects setting DialogResult on a
        /// window that is not modal.
        /// </summary>
        private void Select_Button_Click(object sender, RoutedEventArgs e)
        {
            OwnerWindow.DialogResult = true;
            OwnerWindow.Close();
        }

        public Window OwnerWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed from the combo boxes on every read, so it always reflects the current filter.
        /// </summary>
        public string CurrentTable
        {
            get
            {
                return getTableNameByTypeAndSubtype();
            }
        }

        public List<string> CurrentTables
        {
            get
            {
                return getTablesNamesByTypeAndSubtype();
            }
        }

        /// <summary>
        /// Return acts like Select only when that button is visible and enabled. Delete removes the
        /// current user row and is marked handled; a base row is left untouched.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (Select.Visibility == Visibility.Visible && Select.IsEnabled)
                {
                    OwnerWindow.DialogResult = true;
                    OwnerWindow.Close();
                    return;
                }
            }
            else if (e.Key == Key.Delete)
            {
                DeleteCurrentRecordFromDBUser();
                e.Handled = true;
            }
        }

        private void prev_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes the window without a result.
            if (e.Key == Key.Escape) OwnerWindow.Close();
        }

        /// <summary>
        /// The record name to preselect after each filter pass.
        /// </summary>
        public string CurrentSubstance { get; set; }



        /// <summary>
        /// Finds the index of the first item whose Name matches. With no match, the index equals
        /// the item count and the selection is left unchanged. With an empty name, the index stays
        /// 0 and the first item is selected. Example: with items A, B and C and a name of B, index
        /// 1 is selected.
        /// </summary>
        public void selectCurrentSubstance()
        {
            int curSubId = 0;

            if (! string.IsNullOrEmpty(CurrentSubstance))
            {
                foreach (zennoren.Controls.Dialogs.DBName item in list_box.Items)
                {
                    if (item.getByName("Name") == CurrentSubstance)
                    {
                        break;
                    }
                    curSubId++;
                }
            }

            if (list_box.Items.Count > curSubId)
            {
                list_box.ScrollIntoView(list_box.Items[curSubId]);
                list_box.SelectedIndex = curSubId;
            }
        }

        private void tbFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            applyFilter(tbFind.Text);
        }

        /// <summary>
        /// Snapshots the panel rows as key and value pairs in display order. The snapshot includes
        /// the Type and Subtype rows but never ID.
        /// </summary>
        public List<KeyValuePair<string, string>> getSelected()
        {
            List<KeyValuePair<string, string>> kld = new List<KeyValuePair<string, string>>();
            zennoren.Controls.Dialogs.DBPropertyItemsSource src = properties.ItemsSource as zennoren.Controls.Dialogs.DBPropertyItemsSource;
            foreach (zennoren.Controls.Dialogs.DBProperty item in src)
            {
                kld.Add(new KeyValuePair<string, string>(item.Key, item.Value));
            }
            return kld;
        }


        /// <summary>
        /// A double-click acts like Select under the same visibility and enabled checks.
        /// </summary>
        private void list_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Select.Visibility == Visibility.Visible && Select.IsEnabled)
            {
                OwnerWindow.DialogResult = true;
                OwnerWindow.Close();
            }
        }

        /// <summary>
        /// Returns an empty string when nothing is selected.
        /// </summary>
        public string getSelectedTableName()
        {
            string tablename = string.Empty;

            zennoren.Controls.Dialogs.DBName dbn = list_box.SelectedItem as zennoren.Controls.Dialogs.DBName;
            if (dbn != null)
            {
                tablename = dbn.TableName;
            }

            return tablename;
        }

        /// <summary>
        /// Dust rows cannot be added to the project. Neither can a substance the model already
        /// holds under the same class and name.
        /// </summary>
        private bool IsAddToProjectEnabled
        {
            get
            {
                string tablename = getSelectedTableName();
                if (tablename.Equals("CDust")) return false;

                IBurnableSubstance substanceInModel;
                if (IsSelectedSubstanceExistsInModel(out substanceInModel)) return false;

                return true;
            }
        }

        /// <summary>
        /// Looks up the model on the ParameterBus and takes its first substance manager. It then
        /// searches that manager's children whose class name equals the selected table name,
        /// comparing SubstanceName with the selected Name by exact Equals. With no model or manager
        /// the result is false and the out value is null.
        /// </summary>
        public bool IsSelectedSubstanceExistsInModel(out IBurnableSubstance substanceInModel)
        {
            substanceInModel = null;

            IModel model = ParameterBus.getParameter<IModel>("Model");
            if (model != null)
            {
                ISubstanceManager subMan = model.getFirstObject<ISubstanceManager>();
                if (subMan != null)
                {
                    string selectedSubstanceName = getCurrentValueByName("Name");

                    substanceInModel = subMan
                            .getAllChildsByClassNames(new string[] { getSelectedTableName() }, false)
                            .Cast<ISubstance>()
                            .FirstOrDefault(x => x.SubstanceName.Equals(selectedSubstanceName)) as IBurnableSubstance;
                }
            }

            return substanceInModel != null;
        }

        /// <summary>
        /// Asks the message bus to create an object whose class name is the selected table name.
        /// The object is read from the query's Object parameter, and null is returned if none came
        /// back. A parent found through castToParent is attached.
        /// </summary>
        public IBurnableSubstance CreateSubstanceObjectBySelectedName()
        {
            IBurnableSubstance sub = null;
            string tableName = getSelectedTableName();

            List<KeyValuePair<string, string>> kvptarget = getSelected();
            if (kvptarget != null)
            {
                //создаем объект с новыми параметрами
                CQuery q3 = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", tableName);
                MessageBus.sendQuery(q3);
                sub = q3.getParameter<IBurnableSubstance>("Object", null);

                if (sub != null)
                {
                    IObject parent = sub.castToParent(null);
                    if (parent != null)
                        sub.setParent(parent);

                    // Maps the column names from the panel to the object's property names and
                    // passes the values as strings. Columns not listed here, and the Type and
                    // Subtype rows, are ignored. Name sets both SubstanceName and the object's own
                    // name.
                    foreach (var kvp in kvptarget)
                    {
                        switch (kvp.Key)
                        {
                            case "Name":
                                sub.setPropertyValue("SubstanceName", kvp.Value);
                                sub.setName(kvp.Value);
                                break;
                            case "Description":
                                sub.setPropertyValue("Description", kvp.Value);
                                break;
                            case "LowerHeatingValue_MJ_per_kg":
                                sub.setPropertyValue("H", kvp.Value);
                                break;
                            case "FlashPoint_C":
                                sub.setPropertyValue("Tvsp", kvp.Value);
                                break;
                            case "BoilingPoint_C":
                                sub.setPropertyValue("Tkip", kvp.Value);
                                break;
                            case "CriticalTemperature_K":
                                sub.setPropertyValue("Tc", kvp.Value);
                                break;
                            case "MolarMass_kg_per_kmol":
                                sub.setPropertyValue("Mmolar", kvp.Value);
                                break;
                            case "ConstantAntoine_A":
                                sub.setPropertyValue("A", kvp.Value);
                                break;
                            case "ConstantAntoine_B":
                                sub.setPropertyValue("B", kvp.Value);
                                break;
                            case "ConstantAntoine_Ca":
                                sub.setPropertyValue("Ca", kvp.Value);
                                break;
                            case "CorrectBeta":
                                sub.setPropertyValue("CorrectBeta", kvp.Value);
                                break;
                            case "MaximumExplosionPressure_kPa":
                                sub.setPropertyValue("Pmax", kvp.Value);
                                break;
                            case "NKPR_percent_of_volume":
                                sub.setPropertyValue("Clow", kvp.Value);
                                break;
                            case "Coefficient_beta_StoichiometricCoefficientOfOxygenInTheCombustionReaction":
                                sub.setPropertyValue("beta", kvp.Value);
                                break;
                            case "MassBurningRate_kg_per_m2_per_s":
                                sub.setPropertyValue("psi", kvp.Value);
                                break;
                            case "CriticalPressure_MPa":
                                sub.setPropertyValue("Pc", kvp.Value);
                                break;
                            case "Density_kg_per_m3":
                                sub.setPropertyValue("Ro_liquid", kvp.Value);
                                break;
                            case "HeatCapacityOfLiquid_J_per_kgK":
                                sub.setPropertyValue("Cp_liquid", kvp.Value);
                                break;
                            case "NKPV_g_per_m3":
                                sub.setPropertyValue("nkpv", kvp.Value);
                                break;
                            case "SensitivityClass":
                                sub.setPropertyValue("SensitivityClass", kvp.Value);
                                break;
                            case "BoilingPointLiquefiedGas_C":
                                sub.setPropertyValue("SUG_Tkip", kvp.Value);
                                break;
                            case "DensityLiquefiedGas_kg_per_m3":
                                sub.setPropertyValue("SUG_Ro_liquid", kvp.Value);
                                break;
                            case "MolarHeatOfVaporization_J_per_mol":
                                sub.setPropertyValue("SUG_L_Jpermol", kvp.Value);
                                break;
                            case "DustRo_g_per_m3":
                                sub.setPropertyValue("DustRo", kvp.Value);
                                break;
                        }
                    }                    
                }
            }

            return sub;
        }

        /// <summary>
        /// Creates the object, then disables the button so the same substance is not added twice.
        /// If the model cursor holds an object with a substance, it is re-announced with
        /// SetCursorObject. ObjectListChanged is then broadcast with no payload.
        /// </summary>
        private void btnAddToProject_Click(object sender, RoutedEventArgs e)
        {
            CreateSubstanceObjectBySelectedName();
            btnAddToProject.IsEnabled = false;

            IModel model = ParameterBus.getParameter<IModel>("Model");
            if (model != null)
            {
                IObjectWithSubstance so = model.Cursor.Object as IObjectWithSubstance;
                if (so != null) MessageBus.sendMessage(telrara.Buses.MessageDefinitions.SetCursorObject, so);
            }
            MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged, null);
        }
    }
}
