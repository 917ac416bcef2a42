/*
 * Wraps one SQLite file holding substance tables. The caller sets Path (and CreateDBIfNotExist if
 * needed) and calls open, which creates a missing or empty file, adds any columns listed in
 * DBSubstancesCols that the tables lack, and keeps one connection open. CurrentTable must then be
 * set, because every query and edit method writes it into its SQL. close or Dispose releases the
 * connection. open reports failures as a returned message, while the other methods let SQLite
 * exceptions reach the caller.
 */
using telrara.Common;
using DB_SQLITE;
using DB_SQLITE.DBCols;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace zennoren.Controls.Single.Dialogs
{
    public sealed class DBManager : IDisposable
    {
        /// <summary>
        /// Full path of the database file. Empty by default, in which case open returns an error
        /// message.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Null while closed. It is set only by open and cleared by close.
        /// </summary>
        private SQLiteConnection _dbConnection;
        /// <summary>
        /// Table name pasted directly into the SQL text of every query and edit method, so it must
        /// be set after open and before those calls.
        /// </summary>
        public string CurrentTable { get; set; }
        public bool IsUserDB { get; set; } = false;
        /// <summary>
        /// When true, open creates a new database through CZennoRenDBSQLITE.create_db if the file
        /// is missing. When false, a missing file ends in the "file does not exist" message.
        /// </summary>
        public bool CreateDBIfNotExist { get; set; } = true;

        public DBManager()
        {
            Path = string.Empty;
            _dbConnection = null;
        }

        /// <summary>
        /// Returns an empty string on success. Otherwise it returns a message: one for an empty
        /// path, one for a missing file, or the text of any exception raised while deleting,
        /// creating, upgrading or connecting.
        /// </summary>
        public string open()
        {
            NLogRiskLogger.Logger.Info("Try open DB: " + Path);

            string resStr = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(Path))
                {
                    FileInfo fileInfo = new FileInfo(Path);
                    // An empty file has no tables, so the column upgrade's ALTER TABLE would fail.
                    // The file is deleted instead, so the creation step below rebuilds it.
                    if (fileInfo.Exists && fileInfo.Length == 0)
                    {
                        NLogRiskLogger.Logger.Info("Found file zero length. Try deleting file: " + Path);
                        File.Delete(Path);
                        // FileInfo caches the file state, so a fresh instance is needed to see the
                        // deletion.
                        fileInfo = new FileInfo(Path);
                        if (!fileInfo.Exists)
                            NLogRiskLogger.Logger.Info("File success deleted. File: " + Path + " not found");
                    }
                    if (!fileInfo.Exists && CreateDBIfNotExist)
                    {
                        NLogRiskLogger.Logger.Info("Try create new file DB: " + Path);

                        CZennoRenDBSQLITE zennoRenDB = new CZennoRenDBSQLITE();
                        zennoRenDB.create_db(Path);

                        // File.Exists is used here because fileInfo still holds the state from
                        // before creation.
                        if (File.Exists(Path))
                            NLogRiskLogger.Logger.Info("File DB created success: " + Path);
                    }
                    if (File.Exists(Path))
                    {
                        // The upgrade runs on its own short connection before the main one opens.
                        check_and_convert_db();
                        _dbConnection = new SQLiteConnection("Data Source=" + Path + ";Version=3;UseUTF16Encoding=True;"); //UseUTF16Encoding=True для отображения русских букв, т.е. кирилицы?				
                        _dbConnection.Open();
                        NLogRiskLogger.Logger.Info("Connection to DB: " + Path);
                    }
                    else
                    {
                        resStr = "Файл не существует: " + Path;
                        NLogRiskLogger.Logger.Error("File '" + Path + "' not exist");
                    }
              
                }
                else
                {
                    resStr = "Не задан путь к БД";
                    NLogRiskLogger.Logger.Error("Path to DB empty");
                }
            }
            catch(Exception exc)
            {
                resStr = exc.Message;
                NLogRiskLogger.Logger.Error("DBManager exception: " + resStr);
            }
            return resStr;
        }
        /// <summary>
        /// For each of the six substance tables, it reads the known columns and adds every
        /// DBSubstancesCols column that belongs to that table but is absent, using its ColType.
        /// "Name" is never added this way. Example: if CSolid lacks a column defined for it, "ALTER
        /// TABLE CSolid ADD COLUMN &lt;name&gt; &lt;type&gt;;" runs once. A second open finds the
        /// column and adds nothing.
        /// </summary>
        private void check_and_convert_db() 
        {
            // Only column names are read here, so no UTF-16 (with it, reading a pragma's rows fails in the
            // Linux build of SQLite.Interop).
            using (SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + Path + ";Version=3;"))
            {
                dbConnection.Open();

                string[] tables = { "CSingleLiquid", "CMixtureLiquid" , "CSingleGas", "CMixtureGas", "CSolid", "CDust" };
                foreach (var tableName in tables)
                {
                    // Only names also present in DBSubstancesCols come back, which is all the
                    // comparison below needs.
                    var cols_names = getAllColsNames(dbConnection, tableName);

                    foreach (DBCol searchCol in DBSubstancesCols.db_cols.Where(c => c.isContain(tableName)))
                    { 
                        if (searchCol.Name.Equals("Name"))
                            continue;

                        if (!cols_names.Contains(searchCol.Name))
                        {
                            using (SQLiteCommand mycommand = new SQLiteCommand("ALTER TABLE " + tableName + " ADD COLUMN " + searchCol.Name + " " + searchCol.ColType + ";", dbConnection))
                                mycommand.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// close does nothing once the connection is null, so repeated Dispose calls are harmless.
        /// </summary>
        public void Dispose() => close();

        public void close()
        {
            if (_dbConnection != null)
            {
                _dbConnection.Close();
                _dbConnection.Dispose();
                _dbConnection = null;
                NLogRiskLogger.Logger.Info("DB closed");
            }
        }

        /// <summary>
        /// Throws when open has not connected. Otherwise it counts sqlite_master entries of type
        /// table with the given name, and SQLite returns that count as a 64-bit integer.
        /// </summary>
        public bool IsTableExist(string tableName)
        {
            if (_dbConnection == null)
                throw new Exception("Data base is closed.");

            string sql = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name";
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
            {
                cmd.Parameters.AddWithValue("@name", tableName);
                var res = cmd.ExecuteScalar();
                return (long)res != 0;
            }
        }
        public List<string> getAllColsNames(SQLiteConnection dbConnection, string tableName)
        {
            List<string> res = new List<string>();
            string sql = "pragma table_info(" + tableName + ")";
            using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConnection))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string colName = reader["name"].ToString();
                    if (DBSubstancesCols.db_cols.Exists(x => x.Name.Equals(colName)))
                        res.Add(colName);
                }
            }
            return res;
        }
        /// <summary>
        /// Returns the first selected column, name, of every row in CurrentTable, in the order
        /// SQLite returns them.
        /// </summary>
        public List<string> getSubstanceNamesInCurrentTable()
        {
            List<string> res = new List<string>();
            string sql = "select name from " + CurrentTable;
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    res.Add(reader.GetString(0));
            }
            return res;
        }
        /// <summary>
        /// The columns are the DBSubstancesCols entries belonging to CurrentTable, in that list's
        /// order. colNames and each data row share that order, so index i in a row is
        /// searchCols[i]. Every value is cast to text in SQL, and double columns are re-parsed and
        /// re-printed with double.ToString. Example: columns ID, Name, X give "select CAST(ID AS
        /// VARCHAR), CAST(Name AS VARCHAR), CAST(X AS VARCHAR) from T". A NULL value becomes an
        /// empty string.
        /// </summary>
        public void getAllData(out List<string> colNames, out List<List<string>> data, string substanceName = null)
        {
            List<DBCol> searchCols = DBSubstancesCols.db_cols.Where(x => x.isContain(CurrentTable)).ToList();

            colNames = searchCols.Select(x => x.Name).ToList();
            string selectCols = string.Join(", ", colNames.Select(x=> "CAST(" + x + " AS VARCHAR)"));
            string sql = "select " + selectCols + " from " + CurrentTable;
            if (substanceName != null)
                sql += " where Name=@name";
            data = new List<List<string>>();
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
            {
                if (substanceName != null)
                    cmd.Parameters.AddWithValue("@name", substanceName);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        List<string> tmpList = new List<string>();
                        for (int i = 0; i < reader.FieldCount; i++) {
                            string str = reader[i].ToString();
                            if(searchCols[i] is DBColDouble && CCommonFunctions.TryStrToDouble(str, out double dbl))
                                tmpList.Add(dbl.ToString());
                            else
                                tmpList.Add(str);
                        }

                        data.Add(tmpList);
                    }
                }
            }
        }
        /// <summary>
        /// A null or empty id deletes nothing. Otherwise every row with that ID is removed.
        /// </summary>
        public void deleteByID(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                string sql = "delete from " + CurrentTable + " where ID=@id";
                using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        public void updateByID(string id, List<KeyValuePair<string, string>> data)
        {
            if (string.IsNullOrEmpty(id))
                return;

            string cols = string.Empty;
            int index = 0;
            foreach (KeyValuePair<string, string> kvp in data)
            {
                if (cols.Length > 0)
                    cols += ", ";
                cols = cols + kvp.Key + "=@p" + index++;
            }

            string sql = "update " + CurrentTable + " set " + cols + " where ID=@id";
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
            {
                // Restarted at zero so the parameter names match those already written into the
                // SQL.
                index = 0;
                foreach (KeyValuePair<string, string> kvp in data)
                    cmd.Parameters.AddWithValue("@p" + index++, kvp.Value);
                cmd.Parameters.AddWithValue("@id", id);
                var ret = cmd.ExecuteNonQuery();
            }
        }
        public void add(List<KeyValuePair<string, string>> data)
        {
            string cols = string.Empty;
            string vals = string.Empty;
            int index = 0;
            foreach (KeyValuePair<string, string> kvp in data)
            {
                if (cols.Length > 0)
                    cols += ", ";
                cols += kvp.Key;

                if (vals.Length > 0)
                    vals += ", ";
                vals = vals + "@p" + index++;
            }

            cols = "(" + cols + ")";
            vals = "(" + vals + ")";
            string sql = "insert into " + CurrentTable + cols + " values" + vals;
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
            {
                index = 0;
                foreach (KeyValuePair<string, string> kvp in data)
                    cmd.Parameters.AddWithValue("@p" + index++, kvp.Value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the largest ID as text, or "0" when the table is empty because of COALESCE. For
        /// example, IDs 3 and 7 give "7".
        /// </summary>
        public string getLastID()
        {
            string resStr = string.Empty;

            string sql = "select COALESCE(MAX(ID), 0) AS ID from " + CurrentTable;
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                    resStr = reader["ID"].ToString();
            }
            return resStr;
        }

    }
}
