/*
 * Holds one substance-table row as a list of string values, read by column name. The column names
 * for each table live in one static list shared by every instance. AddColsNames registers a
 * table's names, and GetByName, Update, GetCopyUser and GetKeyValuePair turn a column name into an
 * index into the row. The two subclasses differ only in the background brush they take from
 * DBManagerSingleWindow.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace zennoren.Controls.Single.Dialogs
{
    public class DBName
    {
        public string TableName { get => _table_name; }
        public string Name { get => GetByName("Name"); }
        public virtual Brush BGColor { get => null; }

        /// <summary>
        /// Shared by all rows of a table. The names must be in the same order as each row's values.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _cols_names = new Dictionary<string, List<string>>();
        private readonly List<string> _data;
        private readonly string _table_name;

        public static void ClearColsNames() => _cols_names.Clear();
        public static void AddColsNames(string table_name, List<string> cols_names)
        {
            // The first registration for a table stays until ClearColsNames. Later lists for the
            // same table are ignored.
            if (!_cols_names.ContainsKey(table_name))
                _cols_names[table_name] = cols_names;
        }

        public DBName(string table_name, List<string> data)
        {
            _table_name = table_name;
            // The list is stored by reference, so Update also changes the caller's list.
            _data = data;
        }

        /// <summary>
        /// Returns an empty string when the table's columns are not registered or the column is
        /// unknown.
        /// </summary>
        public string GetByName(string name)
        {
            if (_cols_names.TryGetValue(_table_name, out List<string> cols_names))
            {
                int id = cols_names.IndexOf(name);
                if(id>=0)
                    return _data[id];
            }
            return string.Empty;
        }

        public void Update(List<KeyValuePair<string, string>> updatingData)
        {
            if (!_cols_names.TryGetValue(_table_name, out List<string> cols_names))
                return;

            foreach (var kvp in updatingData) {
                int index = cols_names.IndexOf(kvp.Key);
                if (index >= 0)
                    _data[index] = kvp.Value;
            }
        }
        /// <summary>
        /// Copies the values into a new user row and replaces its ID and then its Name. Without an
        /// ID column neither is replaced. The copy is always a DBName_user, whatever this row's
        /// type.
        /// </summary>
        public DBName_user GetCopyUser(string copyId, string copyName) {

            var copyData = new List<string>(_data);
            var dbName = new DBName_user(TableName, copyData);

            if (_cols_names.TryGetValue(_table_name, out List<string> cols_names))
            {
                int id = cols_names.IndexOf("ID");
                if (id >= 0)
                {
                    dbName._data[id] = copyId;
                    id = cols_names.IndexOf("Name");
                    if (id >= 0) 
                    { 
                        dbName._data[id] = copyName;
                        return dbName;
                    }
                }
            }
            return dbName;
        }
  
        /// <summary>
        /// Pairs each value with the column name at the same index. Returns an empty list when the
        /// table is not registered.
        /// </summary>
        public List<KeyValuePair<string, string>> GetKeyValuePair()
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();

            if (_cols_names.ContainsKey(_table_name))
            {
                var cols_names = _cols_names[_table_name];
                for (int i = 0; i < _data.Count; i++)
                    result.Add(new KeyValuePair<string, string>(cols_names[i], _data[i]));
            }
            return result;
        }
    }

    public class DBName_user : DBName
    {
        public DBName_user(string table_name, List<string> data) : base(table_name, data)
        {
        }
        public override Brush BGColor { get => DBManagerSingleWindow.Background_brush_user; }
    }

    public class DBName_wiki : DBName
    {
        public DBName_wiki(string table_name, List<string> data) : base(table_name, data)
        {
        }
        public override Brush BGColor { get => DBManagerSingleWindow.Background_brush_wiki; }
    }
}
