/*
 * Keeps loaded database rows as plain string lists and filters them for display. DBName pairs a
 * row with its table and resolves cells by column name through static column-name lists shared by
 * every row. DBNamesItemsSource keeps a saved copy of all rows and rebuilds its visible items from
 * that copy on each filter. Column names must be registered and saveItems called before
 * applyFilter; otherwise lookups return empty strings and filtering shows nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace zennoren.Controls.Dialogs
{
    public class DBName
    {
        /// <summary>
        /// This field is static, so registering columns for one table changes lookups for every
        /// DBName. setColsNames replaces all lists, while addColsNames appends one.
        /// </summary>
        private static List<List<String>> _cols_names=new List<List<string>>();
        private List<String> _data;
        private String _table_name;

        public String TableName
        {
            get
            {
                return _table_name;
            }
        }

        public String Name
        {
            get
            {
                return getByName("Name");
            }
        }

        private System.Windows.Media.Brush _background_brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
        private System.Windows.Media.Brush _background_brush_user = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.SeaGreen);

        public static void clearColsNames()
        {
            _cols_names.Clear();
        }

        public static void setColsNames(List<String> cols_names)
        {
            clearColsNames();
            _cols_names.Add(cols_names);
        }

        public static void addColsNames(List<String> cols_names)
        {
            _cols_names.Add(cols_names);
        }

        public bool IsUser { get; set; } = false;

        public System.Windows.Media.Brush BGColor
        {
            get
            {
                // User rows get a sea-green brush; all other rows get null.
                return IsUser ? _background_brush_user : null;
            }
        }

        public DBName(String table_name, List<String> data)
        {
            _table_name = table_name;
            _data = data;
        }

        /// <summary>
        /// Searches the column lists in order and uses the index from the first list that contains
        /// the name. With lists [Name, Type] and [Name, Type, Subtype], Subtype is found at index 2
        /// in the second list, so the row's third value is returned. An unknown name yields an
        /// empty string.
        /// </summary>
        public String getByName(String name)
        {
            String name_val = String.Empty;
            int index = -1;
            foreach (var cols_names in _cols_names)
            {
                index = cols_names.IndexOf(name);
                if (index != -1) break;
            }
            if(index != -1) name_val = _data[index];

            return name_val;
        }

        public List< KeyValuePair<String, String> > getKeyValuePair()
        {
            List<KeyValuePair<String, String>> key_val = new List<KeyValuePair<string, string>>();
            List<String> cols = null;

            // Uses the last column list whose length equals this row's length and pairs names with
            // values by position. With no such list, the result is empty.
            foreach (var cols_names in _cols_names)
            {
                if (cols_names.Count == _data.Count)
                {
                    cols = cols_names;
                }
            }
            if (cols == null) return key_val;
            for (int i = 0; i < _data.Count; i++)
                key_val.Add(new KeyValuePair<String, String>(cols[i], _data[i]));
            
            return key_val;
        }
    }

    public class DBNamesItemsSource:ObservableCollection<DBName>
    {
        private List<DBName> _all_items = new List<DBName>();

        public DBNamesItemsSource()
        {
        }

        public void applyFilter(String filterName, String filterType, String filterSubType)
        {
            // Clearing the protected Items list directly raises no per-item events. The single
            // Reset at the end tells bound views to reload.
            this.Items.Clear();

            // A row is shown only if each non-empty filter occurs, case-insensitively, within its
            // Name, Type and Subtype respectively. For example, the name filter "eth" with the
            // other filters empty keeps "Methanol" of any type.
            if (filterName.Length > 0 || filterType.Length > 0 || filterSubType.Length > 0)
            {
                foreach (DBName item in _all_items)
                {
                    bool is_add = true;
                    if (filterName.Length > 0)
                    {
                        if (item.getByName("Name").IndexOf(filterName, 0, StringComparison.CurrentCultureIgnoreCase) == -1)
                            is_add = false;
                    }
                    if (is_add && filterType.Length > 0)
                    {
                        if (item.getByName("Type").IndexOf(filterType, 0, StringComparison.CurrentCultureIgnoreCase) == -1)
                            is_add = false;
                    }

                    if (is_add && filterSubType.Length > 0)
                    {
                        if (item.getByName("Subtype").IndexOf(filterSubType, 0, StringComparison.CurrentCultureIgnoreCase) == -1)
                            is_add = false;
                    }
                    if (is_add)
                        Items.Add(item);
                }
            }
            else
            {
                ((List<DBName>)Items).AddRange(_all_items);
            }
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        public void saveItems()
        {
            // Replaces the saved set with what is currently visible, so calling this after
            // filtering narrows the set that applyFilter can restore.
            _all_items.Clear();
            _all_items.AddRange(Items);
        }
    }
}
