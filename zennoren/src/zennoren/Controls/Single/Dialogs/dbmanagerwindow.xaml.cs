/*
 * A WPF dialog for browsing substance records held in two SQLite databases: a reference database,
 * whose rows are shown read-only, and an editable user database, plus an optional Wiki table in
 * the reference database. LoadAllData reads every table once into three in-memory lists. After
 * that, the type, subtype and source combo boxes and the search box only rebuild the list box from
 * those lists; they never query the databases again. Selecting a row fills the property grid and
 * shows the row's AboutSubstance text in an embedded CefSharp browser. Create, copy, delete and
 * apply write to the user database first and then mirror the change into _allUserItems. The static
 * entry points must set both paths (which opens the databases), call LoadAllData, preset the
 * filters and call OnFlterChanged before ShowDialog, because OnFlterChanged returns early without
 * a manager and reads only the loaded lists.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Controls.Dialogs;
using telrara.Executors;
using telrara.Model;
using telrara.Objects;
using CefSharp;
using DB_SQLITE;
using DB_SQLITE.DBCols;
using zennoren.BaseClasses;
using zennoren.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace zennoren.Controls.Single.Dialogs
{
	/// <summary>
	/// Логика взаимодействия для dbmanagersinglewindow.xaml
	/// </summary>
	public partial class DBManagerSingleWindow : Window
	{
		/// <summary>
		/// Setting the combo indices here can raise their SelectionChanged handlers, which all end
		/// in OnFlterChanged. That method returns at once because _db_manager is still null until
		/// DBPath is set.
		/// </summary>
		public DBManagerSingleWindow()
		{
			InitializeComponent();

			Owner = Application.Current.MainWindow;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			webBrowser.RequestHandler = new DBBrowserRequestHandler();

			cbFindType.SelectedIndex = 0;
			cbVaporSubtype.SelectedIndex = 0;
			cbSolidSubtype.SelectedIndex = 0;
			cbFilterByDb.SelectedIndex = 0;
			DataContext = this;
		}

		/// <summary>
		/// Setting the path creates the reference manager on first use with IsUserDB false, closes
		/// any earlier connection and opens the new file. Load_table later reads that flag to turn
		/// rows into read-only DBName objects.
		/// </summary>
		public string DBPath
		{
			get { return _dbpath; }
			set
			{
				_dbpath = value;

				if (_db_manager == null)
				{
					_db_manager = new DBManager()
					{
						IsUserDB = false,
					};
				}

				_db_manager.close();
				_db_manager.Path = _dbpath;
				string err2 = _db_manager.open();
			}
		}

		/// <summary>
		/// Works like DBPath, but the manager has IsUserDB true, so its rows load as editable
		/// DBName_user objects.
		/// </summary>
		public string DBUserPath
		{
			get { return _db_user_path; }
			set
			{
				_db_user_path = value;

				if (_db_user_manager == null)
				{
					_db_user_manager = new DBManager()
					{
						IsUserDB = true,
					};
				}

				_db_user_manager.close();
				_db_user_manager.Path = _db_user_path;
				string err2 = _db_user_manager.open();
			}
		}

		/// <summary>
		/// Inserts a blank user record into the table picked by type and subtype. When the subtype
		/// is index 0 (all subtypes), CurrentTable is null and only the warning is shown. The name
		/// is the NewRecord resource, made unique with a counter if it is already taken in that
		/// table.
		/// </summary>
		private void Create_Button_Click(object sender, RoutedEventArgs e)
		{
			string table_name = CurrentTable;

			if (string.IsNullOrEmpty(table_name))
			{
				System.Windows.MessageBox.Show("Выберите подтип вещества", "Создать новую запись",
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
				return;
			}

			_db_user_manager.CurrentTable = table_name;
			var names = _db_user_manager.getSubstanceNamesInCurrentTable();
			string newName = telrara.Properties.Resources.NewRecord;

			if (names.Contains(newName))
				newName = CCommonFunctions.GetNewNameWithCounter(newName, names);

			// Every db_cols column that belongs to this table except ID gets an empty value and
			// Name gets the new name. For columns ID, Name and Description, the insert is Name=new
			// name and Description=empty, and the database assigns the ID.
			var cols_names = DBSubstancesCols.db_cols.Where(x => x.isContain(table_name)).Select(x => x.Name).Where(x=>x!="ID");
			var new_data = cols_names.Select(x => x.Equals("Name") ? new KeyValuePair<string, string>(x, newName) : new KeyValuePair<string, string>(x, "")).ToList();

			_db_user_manager.add(new_data);
			var new_vals = new_data.Select(x => x.Value).ToList();
			string lastID = _db_user_manager.getLastID();
			// The freshly assigned ID goes in front of the values so the in-memory row carries its
			// ID, which later updates and deletes need.
			new_vals.Insert(0, lastID);
			_allUserItems.Add(new DBName_user(table_name, new_vals));
			
			// Filter index 1 shows only reference rows and index 3 only wiki rows, so the new user
			// record would be hidden. The filter is switched to 0 (all) with the handler detached,
			// so UpdateNames below rebuilds the list only once.
			if (cbFilterByDb.SelectedIndex != 0 && cbFilterByDb.SelectedIndex != 2)
			{
				cbFilterByDb.SelectionChanged -= CbFilterByDb_SelectionChanged;

				cbFilterByDb.SelectedIndex = 0;

				cbFilterByDb.SelectionChanged += CbFilterByDb_SelectionChanged;

			}
			UpdateNames();
			// The new item is found by table and ID rather than by name. Selecting it raises
			// List_box_SelectionChanged, which fills the property grid.
			foreach (DBName item in list_box.Items)
			{
				if (item is DBName_user && item.TableName == table_name)
				{
					if (item.GetByName("ID") == lastID)
					{
						list_box.ScrollIntoView(item);
						list_box.SelectedItem = item;
						break;
					}
				}
			}


		}

		public static readonly Brush Background_brush_user = new SolidColorBrush(Colors.LightGreen);
		public static readonly Brush Background_brush_wiki = new SolidColorBrush(Colors.LightYellow);

		/// <summary>
		/// Maps the type index and subtype index to a table name. Gas and liquid both read
		/// cbVaporSubtype, and solid reads cbSolidSubtype. For example, type 1 with subtype 2 gives
		/// CMixtureLiquid. A subtype index of 0 falls through to null, meaning no single table, and
		/// a type index above 2 throws.
		/// </summary>
		private string GetTableNameByTypeAndSubtype()
		{
			switch (cbFindType.SelectedIndex)
			{
				case 0:
					switch (cbVaporSubtype.SelectedIndex)
					{
						case 1:
							return "CSingleGas";
						case 2:
							return "CMixtureGas";
					}
					break;
				case 1:
					switch (cbVaporSubtype.SelectedIndex)
					{
						case 1:
							return "CSingleLiquid";
						case 2:
							return "CMixtureLiquid";
					}
					break;
				case 2:
					switch (cbSolidSubtype.SelectedIndex)
					{
						case 1:
							return "CDust";
						case 2:
							return "CSolid";
					}
					break;
				default:
					throw new NotImplementedException();
			}
			return null;
		}

		/// <summary>
		/// When no single table is chosen, this returns both tables of the type. For example, type
		/// 2 with solid subtype 0 gives CDust and CSolid; otherwise the list holds the one current
		/// table.
		/// </summary>
		private List<string> GetTablesNamesByTypeAndSubtype()
		{
			List<string> res = new List<string>();
			string table_name = CurrentTable;

			if (string.IsNullOrEmpty(table_name))
			{
				switch (cbFindType.SelectedIndex)
				{
					case 0:
						res.Add("CSingleGas");
						res.Add("CMixtureGas");
						break;
					case 1:
						res.Add("CSingleLiquid");
						res.Add("CMixtureLiquid");
						break;
					case 2:
						res.Add("CDust");
						res.Add("CSolid");
						break;
					default:
						throw new NotImplementedException();
				}
			}
			else
				res.Add(table_name);

			return res;
		}

		/// <summary>
		/// Reads the value from the stored list item, not from the property grid, so edits that
		/// have not been applied are not seen. It returns an empty string when nothing is selected.
		/// </summary>
		private string GetCurrentValueByName(string name)
		{
			string val = string.Empty;
			if (list_box.SelectedItem is DBName name_db)
			{
				val = name_db.GetByName(name);
			}
			return val;
		}

		/// <summary>
		/// Copies the selected reference or user record into the user database under the name
		/// "&lt;name&gt; - &lt;copy suffix&gt;", adding a counter if that name is taken. ID is left
		/// out so the database assigns a new one, and that ID is given to the in-memory copy. The
		/// copied values come from the stored record, not from the property grid.
		/// </summary>
		private void Copy_Button_Click(object sender, RoutedEventArgs e)
		{
			if (list_box.SelectedItem is DBName name_db && !string.IsNullOrEmpty(name_db.TableName))
			{
				string table_name = name_db.TableName;

				_db_user_manager.CurrentTable = table_name;
				var names = _db_user_manager.getSubstanceNamesInCurrentTable();
				string copyName = name_db.Name + " - " + telrara.Properties.Resources.CopyName;

				if (names.Contains(copyName))
					copyName = CCommonFunctions.GetNewNameWithCounter(copyName, names);

				var new_data = name_db.GetKeyValuePair().Where(kvp =>
						kvp.Key != "ID").Select(kvp => kvp.Key.Equals("Name") ? new KeyValuePair<string, string>(kvp.Key, copyName) : kvp).ToList();

				_db_user_manager.add(new_data);

				string lastID = _db_user_manager.getLastID();
				_allUserItems.Add(name_db.GetCopyUser(lastID, copyName));

				// Shows all sources again when the filter would hide the new user copy, with the
				// handler detached so the list is rebuilt only once.
				if (cbFilterByDb.SelectedIndex != 0 && cbFilterByDb.SelectedIndex != 2)
				{
					cbFilterByDb.SelectionChanged -= CbFilterByDb_SelectionChanged;

					cbFilterByDb.SelectedIndex = 0;

					cbFilterByDb.SelectionChanged += CbFilterByDb_SelectionChanged;

				}
				UpdateNames();
				foreach (DBName item in list_box.Items)
				{
					if (item is DBName_user && item.TableName == table_name)
					{
						if (item.GetByName("ID") == lastID)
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
		/// Only DBName_user items can be deleted, and only after the user confirms. The row is
		/// removed from the user database by ID and from _allUserItems, the list is rebuilt, and
		/// the same position is reselected.
		/// </summary>
		private void DeleteCurrentRecordFromDBUser()
		{
			if (list_box.SelectedItem is DBName_user name_db)
			{
				if (System.Windows.MessageBox.Show(telrara.Properties.Resources.DeletingObjectQuery +
					" " + name_db.Name + "?", telrara.Properties.Resources.DB, System.Windows.MessageBoxButton.YesNo,
					System.Windows.MessageBoxImage.Question) != MessageBoxResult.Yes) return;

				int index = list_box.SelectedIndex;

				_db_user_manager.CurrentTable = name_db.TableName;
				_db_user_manager.deleteByID(GetCurrentValueByName("ID"));

				bool res = _allUserItems.Remove(name_db);

				UpdateNames();
				// If the deleted item was the last one, the previous item is selected instead. For
				// example, deleting index 4 of 5 items leaves 4 items, so index 3 is selected; an
				// emptied list gives -1, which clears the selection.
				if (list_box.Items.Count <= index) index--;
				if (index >= 0) list_box.ScrollIntoView(list_box.Items[index]);
				list_box.SelectedIndex = index;

			}
		}

		/// <summary>
		/// Validates the grid values first, so nothing is written when a value is rejected. Type
		/// and Subtype are display-only rows added in List_box_SelectionChanged and are not
		/// columns, so they are dropped before the update by ID. The cached item is then updated
		/// with the same pairs.
		/// </summary>
		private void Apply_Button_Click(object sender, RoutedEventArgs e)
		{
			if (!(list_box.SelectedItem is DBName_user name_db)) return;
			if (!IsInputedValuesCorrect(name_db)) return;

			var kvps = GetSelected().Where(x=>x.Key!="Type" && x.Key != "Subtype").ToList();
			string ID = name_db.GetByName("ID");

			_db_user_manager.CurrentTable = name_db.TableName;
			_db_user_manager.updateByID(ID, kvps);

			name_db.Update(kvps);

		}

		/// <summary>
		/// Creates an instance of the substance class named after the table and checks each
		/// non-blank grid value of a numeric (DBColDouble) column. The value must parse as a
		/// number, and the matching CDoubleProperty's checkValue must accept it. Text columns,
		/// blank values and columns without a double property are skipped.
		/// </summary>
		private bool IsInputedValuesCorrect(DBName_user dBName_user)
		{
			// The table name must match a class name in the zennoren.Objects namespace of the
			// program's own assembly.
			string type_name = "zennoren.Objects." + dBName_user.TableName;
			IBurnableSubstance substance;
			try
			{
				Type type = GetType().Assembly.GetType(type_name);
				substance = (IBurnableSubstance)Activator.CreateInstance(type);
				substance.initialize();
				substance.SubstanceName = dBName_user.Name;
				foreach (DBProperty db_prop in properties.Items)
				{
					if (string.IsNullOrWhiteSpace(db_prop.Value))
						continue;

					DBCol db_col = DBSubstancesCols.db_cols.Find(x => x.Name == db_prop.Key);

					if (!(db_col is DBColDouble))
						continue;

					if (!CCommonFunctions.TryStrToDouble(db_prop.Value, out double val))
					{
						System.Windows.MessageBox.Show(telrara.Properties.Resources.ValueMustBeNumberError + Environment.NewLine + substance.SubstanceName + ". " +
							db_prop.LocalizedKey + ".", telrara.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);

						return false;
					}

					CDoubleProperty property = substance.getProperty(db_col.PropertyName) as CDoubleProperty;

					if (property==null) continue;

					if (!property.checkValue(val))
						return false;
				}
			}
			catch (Exception) { }
			return true;
		}

		private void UpdateNames()
		{
			OnFlterChanged();
		}

		/// <summary>
		/// The gas/liquid subtype panel is shown for type indices 0 and 1, and the solid subtype
		/// panel for index 2.
		/// </summary>
		private void CbFindType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			panelFilterSubType.Visibility = cbFindType.SelectedIndex > 1
				? Visibility.Collapsed : Visibility.Visible;

			panelSolidSubtype.Visibility = cbFindType.SelectedIndex < 2
				? Visibility.Collapsed : Visibility.Visible;

			OnFlterChanged();
		}

		private void CbSubtype_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			OnFlterChanged();
		}

		private void CbFilterByDb_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			OnFlterChanged();
		}

		private void CbIsGroupingByDb_Checked(object sender, RoutedEventArgs e)
		{
			OnFlterChanged();
		}

		/// <summary>
		/// Unfiltered caches filled by LoadAllData. Filtering only selects from them and nothing
		/// reloads them, so every user-database edit must also be made here.
		/// </summary>
		private readonly List<DBName> _allConstItems = new List<DBName>();
		private readonly List<DBName> _allUserItems = new List<DBName>();
		private readonly List<DBName> _allWikiItems = new List<DBName>();

		/// <summary>
		/// Filter index 0 shows all sources, 1 only reference rows, 2 only user rows and 3 only
		/// wiki rows. Reference and user rows are matched by table name. Returns until DBPath has
		/// created the reference manager.
		/// </summary>
		private void OnFlterChanged()
		{
			if (_db_manager == null) return;

			List<DBName> constItems = new List<DBName>();
			List<DBName> userItems = new List<DBName>();

			List<string> tablesToShow = CurrentTables;

			if (cbFilterByDb.SelectedIndex == 0 || cbFilterByDb.SelectedIndex == 1)
				constItems.AddRange(_allConstItems.Where(item=> tablesToShow.Contains(item.TableName)));

			if (cbFilterByDb.SelectedIndex == 0 || cbFilterByDb.SelectedIndex == 2)
				userItems.AddRange(_allUserItems.Where(item => tablesToShow.Contains(item.TableName)));

			List<DBName> wikiItems = new List<DBName>();
			if (cbFilterByDb.SelectedIndex == 0 || cbFilterByDb.SelectedIndex == 3)
			{
				// Wiki rows are matched by their Type value, not their table. The gas/liquid
				// subtype is ignored, while solid subtype 1 keeps only dust, 2 keeps only solid
				// and 0 keeps both.
				switch (cbFindType.SelectedIndex)
				{
					case 0:
						wikiItems.AddRange(_allWikiItems.Where(item => item.GetByName("Type") == "CGas"));
						break;
					case 1:
						wikiItems.AddRange(_allWikiItems.Where(item => item.GetByName("Type") == "CLiquid"));
						break;
					case 2:
						if (cbSolidSubtype.SelectedIndex != 2)
							wikiItems.AddRange(_allWikiItems.Where(item => item.GetByName("Type") == "CDust"));
						if (cbSolidSubtype.SelectedIndex != 1)
							wikiItems.AddRange(_allWikiItems.Where(item => item.GetByName("Type") == "CSolid"));
						break;
				}
			}

			// The selection handler is detached while the source is cleared and refilled, so the
			// property grid is not reloaded for each intermediate selection change. It is
			// reattached before ApplyFilter so the final reselection does fill the grid.
			list_box.SelectionChanged -= List_box_SelectionChanged;

			DBNamesItemsSource source = list_box.ItemsSource as DBNamesItemsSource;
			source.Clear();

			IEnumerable<DBName> names;
			// With grouping, sorted reference rows come first, then sorted user rows, then wiki
			// rows in load order; otherwise all rows are sorted together by name.
			if (cbIsGroupingByDb.IsChecked.GetValueOrDefault())
			{
				var cUserRows = constItems.OrderBy(x => x.Name);
				var cUserRows_cur_sub = userItems.OrderBy(x => x.Name);
				var cUserRows_wiki = wikiItems;

				names = cUserRows.Concat(cUserRows_cur_sub).Concat(cUserRows_wiki);
			}
			else
			{
				names = constItems.Concat(userItems).Concat(wikiItems).OrderBy(x => x.Name);
			}

			foreach (var item in names)
				source.Add(item);

			source.SaveItems();

			list_box.SelectionChanged += List_box_SelectionChanged;

			ApplyFilter(tbFind.Text);
		}

		/// <summary>
		/// Reads all rows of one table, registers its column names with DBName, and wraps each row
		/// as DBName or DBName_user depending on which manager it came from.
		/// </summary>
		private List<DBName> Load_table(DBManager db_manager, string table_name)
		{
			db_manager.CurrentTable = table_name;

			db_manager.getAllData(out List<string> cols_names, out List<List<string>> result);

			Func<List<string>, DBName> generate_row;
			if (db_manager.IsUserDB)
				generate_row = (row) => new DBName_user(table_name, row);
			else
				generate_row = (row) => new DBName(table_name, row);

			DBName.AddColsNames(table_name, cols_names);

			List<DBName> res = new List<DBName>();
			foreach (var row in result)
			{
				res.Add(generate_row(row));
			}

			return res;
		}

		/// <summary>
		/// The wiki table is read only from the reference database; if the table does not exist, an
		/// empty list is returned.
		/// </summary>
		private List<DBName> Load_table_wiki()
		{
			List<DBName> res = new List<DBName>();
			if (_db_manager.IsTableExist("Wiki"))
			{
				_db_manager.CurrentTable = "Wiki";
				_db_manager.getAllData(out List<string> cols_names, out List<List<string>> result);
				DBName.AddColsNames("Wiki", cols_names);
				foreach (var row in result)
				{
					res.Add(new DBName_wiki("Wiki", row));
				}
			}
			return res;
		}

		/// <summary>
		/// Needs both managers, so both paths must be set first. The column registry and all three
		/// caches are cleared, then each of the six tables is loaded from both databases. The
		/// progress total is 6 + 1 = 7: one step per table pair and a last step for the wiki table,
		/// after which the dialog is closed.
		/// </summary>
		private void LoadAllData()
		{
			if (_db_manager == null || _db_user_manager == null)
				return;

			DBName.ClearColsNames();
			_allConstItems.Clear();
			_allUserItems.Clear();
			_allWikiItems.Clear();

			var all_tables = new[] { "CSingleGas", "CMixtureGas", "CSingleLiquid", "CMixtureLiquid", "CDust", "CSolid" };

			zennoren.Controls.Dialogs.ZennoRenProgressDialog.StartProgress(telrara.Properties.Resources.DB, Properties.Resources.LoadingDB, all_tables.Length + 1, false, false, null, () =>
			{
				foreach (var table_name in all_tables)
				{
					_allConstItems.AddRange(Load_table(_db_manager, table_name));
					_allUserItems.AddRange(Load_table(_db_user_manager, table_name));
					zennoren.Controls.Dialogs.ZennoRenProgressDialog.IncProgress(1);
				}

				_allWikiItems.AddRange(Load_table_wiki());
				zennoren.Controls.Dialogs.ZennoRenProgressDialog.IncProgress(1);
				zennoren.Controls.Dialogs.ZennoRenProgressDialog.CloseDialog();
			});

		}

		/// <summary>
		/// After the text filter is applied, the item named CurrentSubstance is reselected, or the
		/// first item if it is absent.
		/// </summary>
		private void ApplyFilter(string filterName)
		{
			DBNamesItemsSource source = list_box.ItemsSource as DBNamesItemsSource;
			source.ApplyFilter(filterName);
			SelectCurrentSubstance();
		}

		/// <summary>
		/// Stores the selected name in CurrentSubstance so later rebuilds can reselect it, then
		/// refills the property grid. The browser is blanked through the dispatcher first, so a
		/// record without AboutSubstance text shows an empty page.
		/// </summary>
		private void List_box_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			DBName db_name = null;
			if (e.AddedItems.Count == 1)
				db_name = (DBName)e.AddedItems[0];

			CurrentSubstance = db_name == null ? string.Empty : db_name.Name;

			DBPropertyItemsSource source = properties.ItemsSource as DBPropertyItemsSource;
			source.Clear();

			webBrowser.Dispatcher.BeginInvoke(new System.Action((() =>
			{
				webBrowser.Address = "about:blank";
			})));

			if (db_name != null)
			{
				// A wiki row shows only its name, read-only.
				if (db_name is DBName_wiki db_name_wiki)
				{
					source.Add(new DBProperty("Name", db_name_wiki.Name, true, false));
				}
				else
				{
					bool isReadOnly = !(db_name is DBName_user);

					string type = GetTypeByTableName(db_name.TableName);
					string subtype = GetSubtypeByTableName(db_name.TableName);

					// ID and AboutSubstance never appear in the grid. Read-only Type and Subtype
					// rows are inserted right after Description, and Apply and
					// CreateSubstanceObjectBySelectedName drop those two keys again.
					foreach (var propKVP in db_name.GetKeyValuePair())
					{
						if (propKVP.Key == "ID")
							continue;

						if (propKVP.Key == "AboutSubstance")
							continue;

						if (propKVP.Key == "Description")
						{
							source.Add(new DBProperty(propKVP.Key, propKVP.Value, isReadOnly, true));

							if (!string.IsNullOrEmpty(type))
								source.Add(new DBProperty("Type", type, true, false));

							if (!string.IsNullOrEmpty(subtype))
								source.Add(new DBProperty("Subtype", subtype, true, false));

							continue;
						}

						source.Add(new DBProperty(propKVP.Key, propKVP.Value, isReadOnly, false));
					}
				}

				string about = db_name.GetByName("AboutSubstance");

				if (!string.IsNullOrWhiteSpace(about))
				{
					// The about text is written to a temp HTML file named after the hash of the
					// substance name, with each line wrapped in a div. The navigation is queued
					// after the blanking call above, so it runs second.
					string aboutFileName = TempFilesBus.GetTempFileName(string.Format("{0}.html", db_name.Name.GetHashCode()));

					File.WriteAllText(aboutFileName,
						string.Concat(about.Split('\n').Select(x => "<div>" + x + "</div>")));

					webBrowser.Dispatcher.BeginInvoke(new System.Action((() =>
					{
						webBrowser.Address = aboutFileName;
					})));



				}
			}

			Select.IsEnabled = db_name != null && !(db_name is DBName_wiki);
			buttonCopy.IsEnabled = !(db_name is DBName_wiki);

			// Adding to the project is blocked for wiki and dust rows, and for a substance whose
			// table and name already match one in the model.
			btnAddToProject.IsEnabled = db_name != null && !(db_name is DBName_wiki) && db_name.TableName != "CDust"
				&& !IsSelectedSubstanceExistsInModel(out IBurnableSubstance substance);

			if (db_name is DBName_user)
			{
				btnDelete.IsEnabled = true;
				btnApply.Visibility = Visibility.Visible;
			}
			else
			{
				btnDelete.IsEnabled = false;
				btnApply.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Derives the display type from a substring of the table name; for example, CMixtureGas
		/// gives the Gas resource.
		/// </summary>
		private string GetTypeByTableName(string tableName)
		{
			string typeName = string.Empty;
			if (tableName.Contains("Gas")) typeName = telrara.Properties.Resources.Gas;
			else if (tableName.Contains("Liquid")) typeName = telrara.Properties.Resources.Liquid;
			else if (tableName.Contains("Dust")) typeName = telrara.Properties.Resources.Dust;
			else if (tableName.Contains("Solid")) typeName = telrara.Properties.Resources.Solid;
			return typeName;
		}

		/// <summary>
		/// Dust and solid tables contain neither substring, so they get an empty subtype and no
		/// Subtype row is shown.
		/// </summary>
		private string GetSubtypeByTableName(string tableName)
		{
			string subtypeName = string.Empty;
			if (tableName.Contains("Single")) subtypeName = telrara.Properties.Resources.IndividualSubstance;
			else if (tableName.Contains("Mixture")) subtypeName = telrara.Properties.Resources.MixAndIndividualOtherAtoms;
			return subtypeName;
		}

		private void Close_Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Select_Button_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private string _dbpath;
		private string _db_user_path;

		private DBManager _db_manager = null;
		private DBManager _db_user_manager = null;

		/// <summary>
		/// Null when the subtype combo is at index 0, because several tables then apply.
		/// </summary>
		public string CurrentTable
		{
			get { return GetTableNameByTypeAndSubtype(); }
		}

		public List<string> CurrentTables
		{
			get { return GetTablesNamesByTypeAndSubtype(); }
		}

		/// <summary>
		/// Enter confirms the dialog like the Select button, but only when that button is visible
		/// and enabled. Delete removes the selected record only if it is a user record, after
		/// confirmation.
		/// </summary>
		private void UserControl_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (Select.Visibility == Visibility.Visible && Select.IsEnabled)
				{
					DialogResult = true;
					Close();
				}
			}
			else if (e.Key == Key.Delete)
			{
				DeleteCurrentRecordFromDBUser();
				e.Handled = true;
			}
		}

		public string CurrentSubstance { get; set; }

		/// <summary>
		/// Selects the first item whose Name equals CurrentSubstance, otherwise the first item. For
		/// example, with 3 items and no match, the index reaches 3, equal to Count, and is reset to
		/// 0.
		/// </summary>
		public void SelectCurrentSubstance()
		{
			if (list_box.Items.Count == 0) return;
			int index = 0;
			if (!string.IsNullOrEmpty(CurrentSubstance))
			{
				foreach (DBName item in list_box.Items)
				{
					if (item.GetByName("Name") == CurrentSubstance)
						break;

					index++;
				}
			}

			if (index == list_box.Items.Count)
				index = 0;

			list_box.ScrollIntoView(list_box.Items[index]);
			list_box.SelectedIndex = index;
		}

		private void TbFind_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			ApplyFilter(tbFind.Text);
		}

		/// <summary>
		/// Returns the grid's current values, including unapplied edits and the display-only Type
		/// and Subtype rows.
		/// </summary>
		public List<KeyValuePair<string, string>> GetSelected()
		{
			DBPropertyItemsSource source = properties.ItemsSource as DBPropertyItemsSource;

			List<KeyValuePair<string, string>> res = source.Select(x =>
				new KeyValuePair<string, string>(x.Key, x.Value)).ToList();
			return res;
		}

		private void List_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (Select.Visibility == Visibility.Visible && Select.IsEnabled)
			{
				DialogResult = true;
				Close();
			}
		}

		private string GetSelectedTableName()
		{
			return list_box.SelectedItem is DBName db_name ? db_name.TableName : string.Empty;
		}

		/// <summary>
		/// Looks for a substance of the selected table's class, with exactly the selected name,
		/// under the substance manager of the model's first factory. Returns false with a null
		/// result when there is no model, no manager or no match.
		/// </summary>
		public bool IsSelectedSubstanceExistsInModel(out IBurnableSubstance substanceInModel)
		{
			substanceInModel = null;

			IModel model = ParameterBus.getParameter<IModel>("Model");

			if (model != null)
			{
				ISubstanceManager substanceManager = model.getFirstObject<IFactory>()?.
					getDirectChildCast<ISubstanceManager>();

				if (substanceManager != null)
				{
					string selectedSubstanceName = GetCurrentValueByName("Name");

					string selectedTableName = GetSelectedTableName();

					var subs = substanceManager.getAllChildsByClassNames(new[] { selectedTableName }).Cast<ISubstance>();

					substanceInModel = subs.FirstOrDefault(x =>
						x.SubstanceName.Equals(selectedSubstanceName)) as IBurnableSubstance;
				}
			}

			return substanceInModel != null;
		}

		/// <summary>
		/// Asks the message bus to create an object of the class named by the selected table, then
		/// sets its parent from castToParent. Each non-blank grid value whose key is a known column
		/// is written to that column's PropertyName. After the name is set, gas objects also run
		/// their hydrogen or SPG property update. Returns null if creation or the parent step
		/// fails.
		/// </summary>
		public IBurnableSubstance CreateSubstanceObjectBySelectedName()
		{
			string selectedTableName = GetSelectedTableName();

			List<KeyValuePair<string, string>> selected = GetSelected();

			if (selected == null) return null;

			CQuery getClassQuery = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", selectedTableName);

			telrara.Buses.MessageBus.sendQuery(getClassQuery);

			IBurnableSubstance dummySubstance = getClassQuery.getParameter<IBurnableSubstance>("Object");

			if (dummySubstance == null) return null;

			IObject parentClass = dummySubstance.castToParent();

			if (parentClass == null) return null;

			dummySubstance.setParent(parentClass);

			foreach (var kvp in selected)
			{
				if (kvp.Key == "Type" || kvp.Key == "Subtype")
					continue;

				var col = DBSubstancesCols.db_cols.Find(x => x.Name == kvp.Key);
				if (col == null)
					continue;

				if (string.IsNullOrWhiteSpace(kvp.Value))
					continue;

				bool set_value = dummySubstance.setPropertyValue(col.PropertyName, kvp.Value);

				if (kvp.Key == "Name")
				{
					dummySubstance.setName(kvp.Value);

					if (dummySubstance is ISingleGas singleGas)
						singleGas.UpdatePropertiesIfHydrogen(false);
					else if (dummySubstance is IMixtureGas mixtureGas)
						mixtureGas.UpdatePropertiesIfSPG();
				}
			}

			return dummySubstance;
		}

		private void btnAddToProject_Click(object sender, RoutedEventArgs e)
		{
			var substance = CreateSubstanceObjectBySelectedName();

			// The button is disabled at once so the same record cannot be added twice. The
			// substance built above is not passed on; the code sends ObjectPropertyChanged with the
			// object under the model cursor, if there is one, and then ObjectListChanged.
			btnAddToProject.IsEnabled = false;

			IModel model = ParameterBus.getParameter<IModel>("Model");

			IObjectWithSubstance cur_object_with_substance=null;
			if (model != null && (cur_object_with_substance=model.Cursor.Object as IObjectWithSubstance) != null)
			{
				MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectPropertyChanged, cur_object_with_substance);
			}

			MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged);
        }

		/// <summary>
		/// Opens the dialog for browsing. The reference database is compared with the copy under
		/// the executable's data folder, and replaced if different, before DBPath opens it; a
		/// failure there is shown and the dialog still opens. The type filter is preset from the
		/// given substance's class name, and a class name that matches no type is reported through
		/// the error dialog with a false result. Otherwise returns true once the window closes,
		/// whatever the dialog result.
		/// </summary>
		public static bool Show_dialog(IBurnableSubstance substance)
        {
			try
			{
				string user_path = @"db\ZennoRenUser.db";
				string user_full_path = CCommonFunctions.getFullFileNameFromCommonApp(user_path);

				string db_path = @"db\ZennoRen.db";
				string db_full_path = CCommonFunctions.getFullFileNameFromCommonApp(db_path);


				try
				{
					CCommonFunctions.CheckFileAndReplaceIfDifferent(CCommonFunctions.getFullFileNameFromExeApp(@"data\" + db_path), db_full_path);
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show(ex.Message);
				}

				DBManagerSingleWindow dbManagerWindow = new DBManagerSingleWindow
				{
					DBPath = db_full_path,
					DBUserPath = user_full_path
				};

				dbManagerWindow.LoadAllData();

				if (substance != null)
				{
					string className = substance.GetType().Name;

					if (className.Contains("Gas"))
					{
						dbManagerWindow.cbFindType.SelectedIndex = 0;
						dbManagerWindow.panelSolidSubtype.Visibility = Visibility.Collapsed;
						
					}
					else if (className.Contains("Liquid"))
					{
						dbManagerWindow.cbFindType.SelectedIndex = 1;
						dbManagerWindow.panelSolidSubtype.Visibility = Visibility.Collapsed;
					}
					else if (className.Contains("Dust"))
					{
						dbManagerWindow.cbFindType.SelectedIndex = 2;
                        dbManagerWindow.panelFilterSubType.Visibility = Visibility.Collapsed;
					}
					else if (className.Contains("Solid"))
					{
						dbManagerWindow.cbFindType.SelectedIndex = 2;
                        dbManagerWindow.panelFilterSubType.Visibility = Visibility.Collapsed;
					}
					else
						throw new NotImplementedException();

					dbManagerWindow.OnFlterChanged();

					dbManagerWindow.CurrentSubstance = substance.SubstanceName;
					dbManagerWindow.SelectCurrentSubstance();
				}
				else
					dbManagerWindow.OnFlterChanged();

				dbManagerWindow.ShowDialog();

			}
			catch (Exception e)
			{
				ErrorMessageDialog.ShowErrorMessageWithStackTrace(e, "Ошибка при работе с базой данных");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Opens the dialog to pick a substance for an object. The type, and for dust or solid also
		/// the solid subtype, is fixed from the object's type name and its combo is disabled. The
		/// Select button is made visible.
		/// </summary>
		public static bool Show_dialog_for_select_substance(string objectWithSubstance_typeName, string substance_name, out IBurnableSubstance substance_result) 
		{
			substance_result = null;
			try
			{
				DBManagerSingleWindow dbManagerWindow = new DBManagerSingleWindow();

				string db_path = @"db\ZennoRen.db";
				string db_full_path = CCommonFunctions.getFullFileNameFromCommonApp(db_path);

				string user_path = @"db\ZennoRenUser.db";
				string user_full_path = CCommonFunctions.getFullFileNameFromCommonApp(user_path);

				dbManagerWindow.DBPath = db_full_path;
				dbManagerWindow.DBUserPath = user_full_path;
				dbManagerWindow.LoadAllData();

				try
				{
					CCommonFunctions.CheckFileAndReplaceIfDifferent(CCommonFunctions.getFullFileNameFromExeApp(@"data\" + db_path), db_full_path);
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show(ex.Message);
				}

				if (objectWithSubstance_typeName.Contains("Gas"))
				{
					dbManagerWindow.cbFindType.SelectedIndex = 0;
					dbManagerWindow.cbFindType.IsEnabled = false;
					dbManagerWindow.panelSolidSubtype.Visibility = Visibility.Collapsed;
				}
				else if (objectWithSubstance_typeName.Contains("Liquid"))
				{
					dbManagerWindow.cbFindType.SelectedIndex = 1;
					dbManagerWindow.cbFindType.IsEnabled = false;
					dbManagerWindow.panelSolidSubtype.Visibility = Visibility.Collapsed;
				}
				else if (objectWithSubstance_typeName.Contains("Dust"))
				{
					dbManagerWindow.cbFindType.SelectedIndex = 2;
					dbManagerWindow.cbFindType.IsEnabled = false;
					dbManagerWindow.panelFilterSubType.Visibility = Visibility.Collapsed;
					dbManagerWindow.cbSolidSubtype.SelectedIndex = 1;
					dbManagerWindow.cbSolidSubtype.IsEnabled = false;
				}
				else if (objectWithSubstance_typeName.Contains("Solid"))
				{
					dbManagerWindow.cbFindType.SelectedIndex = 2;
					dbManagerWindow.cbFindType.IsEnabled = false;
					dbManagerWindow.panelFilterSubType.Visibility = Visibility.Collapsed;
					dbManagerWindow.cbSolidSubtype.SelectedIndex = 2;
					dbManagerWindow.cbSolidSubtype.IsEnabled = false;
				}
				else
					throw new NotImplementedException();

				dbManagerWindow.Select.Visibility = Visibility.Visible;
				dbManagerWindow.OnFlterChanged();

				dbManagerWindow.CurrentSubstance = substance_name;
				dbManagerWindow.SelectCurrentSubstance();

				// On confirmation, a matching substance already in the model is returned as is;
				// otherwise a new object is built from the grid and ObjectListChanged is sent.
				// Cancel, Escape or closing returns false with a null result.
				if (dbManagerWindow.ShowDialog() == true)
				{
					if (dbManagerWindow.IsSelectedSubstanceExistsInModel(out IBurnableSubstance substanceInModel))
					{
						substance_result = substanceInModel;
						return true;
					}

					substance_result = dbManagerWindow.CreateSubstanceObjectBySelectedName();
					MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged);
					return true;
				}

			}
			catch (Exception e)
			{
				ErrorMessageDialog.ShowErrorMessageWithStackTrace(e, "Ошибка при работе с базой данных");
			}
			return false;
		}

		private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}

		/// <summary>
		/// Saves the window state and bounds, rounded to whole numbers, for Window_Initialized to
		/// restore.
		/// </summary>
		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			ConfigBus.setParameter("DBWindowState", WindowState.ToString());
			ConfigBus.setParameter("DBWindowLeft", (int)Left);
			ConfigBus.setParameter("DBWindowTop", (int)Top);
			ConfigBus.setParameter("DBWindowWidth", (int)Width);
			ConfigBus.setParameter("DBWindowHeight", (int)Height);
		}

		/// <summary>
		/// An unreadable state falls back to Normal. A maximized window keeps its default bounds.
		/// Missing Left and Top default to 0, and a stored width or height of 0 or less keeps the
		/// current size.
		/// </summary>
		private void Window_Initialized(object sender, EventArgs e)
		{
			string winState = ConfigBus.getParameter<string>("DBWindowState", System.Windows.WindowState.Normal.ToString());
			if (!Enum.TryParse(winState, out System.Windows.WindowState currWinState))
			{
				currWinState = System.Windows.WindowState.Normal;
			}
			WindowState = currWinState;

			if (currWinState != System.Windows.WindowState.Maximized)
			{
				Left = ConfigBus.getParameter<int>("DBWindowLeft", 0);
				Top = ConfigBus.getParameter<int>("DBWindowTop", 0);
				int newWidth = ConfigBus.getParameter<int>("DBWindowWidth", (int)Width);
				int newHeight = ConfigBus.getParameter<int>("DBWindowHeight", (int)Height);

				if (newWidth > 0) Width = newWidth;
				if (newHeight > 0) Height = newHeight;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.onFontSizeChanged(null);
		}

		/// <summary>
		/// Re-posts itself to the UI thread when called from another thread. UIScale and its
		/// inverse are published as window resources only when the scale is positive.
		/// </summary>
		private void onFontSizeChanged(object a)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new System.Action<object>(onFontSizeChanged), null);
				return;
			}

			double UIScale = ConfigBus.UIScale;

			if (UIScale > 0)
			{
				this.Resources["UIScale"] = UIScale;
				this.Resources["UIScaleInversed"] = 1 / UIScale;
			}

			this.SetWebBrowserZoomLevel();
		}

		private void SetWebBrowserZoomLevel()
		{
			// The zoom level is (UIScale - 1) * 4; for example, a scale of 1.25 gives 1.0 and a
			// scale of 1 gives 0. It is set only once the browser has an address.
			if (!string.IsNullOrEmpty(webBrowser.Address))
				webBrowser.SetZoomLevel((ConfigBus.UIScale - 1) * 4d);
		}

		private void webBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
		{
			// CefSharp raises this event off the UI thread, so the zoom is reapplied through the
			// dispatcher each time a page finishes loading.
			if (!e.IsLoading)
				Dispatcher.Invoke((System.Action)(() => SetWebBrowserZoomLevel()));
		}

		private void webBrowser_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marks the right button press as handled so the browser does not receive it.
			e.Handled = true;
		}
    }
}
