using DB_SQLITE.DBCols;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using telrara.Common;

#region mots new
namespace zennoren
{
    public class DBManager : IDisposable
    {
        /// <summary>
        /// File path of the database; open() reads it, and an empty value makes open() return an
        /// error message instead of connecting.
        /// </summary>
        public string Path
        {
            get
            { return _path; }
            set
            { _path = value; }
        }
        private string _path;

        /// <summary>
        /// Null until open() succeeds and again after close(); every query method runs on it, and
        /// IsTableExist is the only one that checks for null first.
        /// </summary>
        private SQLiteConnection _dbConnection;

        /// <summary>
        /// Текущая таблица или запрос
        /// </summary>
        public string CurrentTable { get; set; }

        /// <summary>
        /// Свойство указывает, является ли открытая БД пользовательской или базовой
        /// </summary>
        public bool IsUserDB { get; set; } = false;

        /// <summary>
        /// When true (the default), open() generates a new database file at Path if none exists;
        /// when false, a missing file is reported as an error message.
        /// </summary>
        public bool CreateDBIfNotExist { get; set; } = true;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public DBManager()
        {
            // With an empty path, calling open() before Path is set returns an error message and
            // leaves the connection null.
            this.Path = string.Empty;
            _dbConnection = null;
        }

        /// <summary>
        /// Открывает соединение с БД
        /// </summary>
        /// <returns>В случае ошибки возвращается описание ошибки</returns>
        public string open()
        {
            NLogRiskLogger.Logger.Info("Try open DB: " + Path);
            // Empty means success; each failure branch below sets it to a message.
            string msg = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(Path))
                {
                    FileInfo fi = new FileInfo(Path);
                    // A zero-length file is deleted so the creation step below treats the path as
                    // missing and builds a full database there; fi is rebuilt because FileInfo
                    // caches the file state it read.
                    if (fi.Exists && fi.Length == 0)
                    {
                        NLogRiskLogger.Logger.Info("Found file zero length. Try deleting file: " + Path);
                        File.Delete(Path);
                        fi = new FileInfo(Path);
                        if (!fi.Exists)
                            NLogRiskLogger.Logger.Info("File success deleted. File: " + Path + " not found");
                    }
                    // When CreateDBIfNotExist is false, a missing file falls through to the "does
                    // not exist" message below.
                    if (!fi.Exists && CreateDBIfNotExist)
                    {
                        NLogRiskLogger.Logger.Info("Try create new file DB: " + Path);
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path))); // SQLite makes no folders
                        global::DB_SQLITE.CZennoRenDBSQLITE dbgenerator = new global::DB_SQLITE.CZennoRenDBSQLITE();
                        dbgenerator.create_db(this.Path);
                        if(File.Exists(Path))
                            NLogRiskLogger.Logger.Info("File DB created success: " + Path);
                    }
                    // This uses File.Exists rather than fi, since the file may have just been
                    // created. The schema upgrade runs and closes its own connection before the
                    // main one opens.
                    if (File.Exists(Path))
                    { 
                        this.check_and_convert_db(this.Path);
                        // This main connection stays open until close() or Dispose().
                        _dbConnection = new SQLiteConnection("Data Source=" + this.Path + ";Version=3;UseUTF16Encoding=True;");
                        _dbConnection.Open();
                        NLogRiskLogger.Logger.Info("Connection to DB: " + Path);
                    }
                    else
                    {
                        msg = "Файл не существует: " + Path;
                        NLogRiskLogger.Logger.Error("File '" + Path + "' not exist");
                    }
                }
                else
                {
                    msg = "Не задан путь к БД";
                    NLogRiskLogger.Logger.Error("Path to DB empty");
                }
            }
            catch (Exception ex)
            {
                // An exception from deletion, creation, upgrade or connecting ends up here and
                // becomes the returned message, so callers get a string, not an exception.
                msg = ex.Message;
                NLogRiskLogger.Logger.Error("DBManager exception: " + msg);
            }

            return msg;
        }

        /// <summary>
        /// Upgrades an older file in place: each ALTER TABLE ADD COLUMN runs only when the table's
        /// names list lacks that column, and existing rows get NULL in the new column. The first
        /// part adds fixed columns to CDust, CSingleGas and CMixtureGas; the loop at the end adds
        /// whatever DBSubstancesCols lists beyond them.
        /// </summary>
        private void check_and_convert_db(string path)
        {
            // Only column names are read here, so no UTF-16 (with it, reading a pragma's row twice
            // fails in the Linux build of SQLite.Interop).
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                conn.Open();
                // The names come from getAllCols_InTable_ByColName, so they have passed through
                // its per-table filter.
                List<string> names = getAllCols_InTable_ByColName(conn, "CDust", "name");
                if (!names.Contains("NKPV_g_per_m3"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CDust ADD COLUMN NKPV_g_per_m3 DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("SensitivityClass"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CDust ADD COLUMN SensitivityClass INTEGER;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("CorrectBeta"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CDust ADD COLUMN CorrectBeta DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("DustRo_g_per_m3"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CDust ADD COLUMN DustRo_g_per_m3 DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                // CSingleGas
                names = getAllCols_InTable_ByColName(conn, "CSingleGas", "name");
                // The same six liquefied-gas and critical-point columns are added to CSingleGas
                // here and to CMixtureGas below.
                if (!names.Contains("BoilingPointLiquefiedGas_C"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CSingleGas ADD COLUMN BoilingPointLiquefiedGas_C DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("DensityLiquefiedGas_kg_per_m3"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CSingleGas ADD COLUMN DensityLiquefiedGas_kg_per_m3 DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("MolarHeatOfVaporization_J_per_mol"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CSingleGas ADD COLUMN MolarHeatOfVaporization_J_per_mol DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("CriticalTemperature_K"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CSingleGas ADD COLUMN CriticalTemperature_K DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("CriticalPressure_MPa"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CSingleGas ADD COLUMN CriticalPressure_MPa DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("HeatCapacityOfLiquid_J_per_kgK"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CSingleGas ADD COLUMN HeatCapacityOfLiquid_J_per_kgK DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                // CMixtureGas
                names = getAllCols_InTable_ByColName(conn, "CMixtureGas", "name");
                if (!names.Contains("BoilingPointLiquefiedGas_C"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CMixtureGas ADD COLUMN BoilingPointLiquefiedGas_C DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("DensityLiquefiedGas_kg_per_m3"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CMixtureGas ADD COLUMN DensityLiquefiedGas_kg_per_m3 DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("MolarHeatOfVaporization_J_per_mol"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CMixtureGas ADD COLUMN MolarHeatOfVaporization_J_per_mol DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("CriticalTemperature_K"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CMixtureGas ADD COLUMN CriticalTemperature_K DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("CriticalPressure_MPa"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CMixtureGas ADD COLUMN CriticalPressure_MPa DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                if (!names.Contains("HeatCapacityOfLiquid_J_per_kgK"))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE CMixtureGas ADD COLUMN HeatCapacityOfLiquid_J_per_kgK DOUBLE;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                // Any other column that DBSubstancesCols lists for a table and the file lacks (e.g. Alias).
                foreach (var tableName in new[] { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust" })
                {
                    // This is read again after the fixed additions above, so columns just added to
                    // CDust, CSingleGas or CMixtureGas count as present and are not added a second
                    // time.
                    names = getAllCols_InTable_ByColName(conn, tableName, "name");
                    // Each column that DBSubstancesCols assigns to this table through isContain
                    // and that is absent from the file is added as ALTER TABLE <table> ADD COLUMN
                    // <Name> <ColType>.
                    foreach (DBCol col in DBSubstancesCols.db_cols.Where(c => c.isContain(tableName) && !names.Contains(c.Name)))
                        using (SQLiteCommand cmd = new SQLiteCommand("ALTER TABLE " + tableName + " ADD COLUMN " + col.Name + " " + col.ColType + ";", conn))
                            cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Dispose and close share one path, so both a using block and an explicit close() release
        /// the connection.
        /// </summary>
        public void Dispose() => close();

        /// <summary>
        /// Освобождает все ресурсы, закрывает соединения
        /// </summary>
        public void close()
        {
            // The connection is set to null after disposal, so a second close() finds null and
            // does nothing.
            if (_dbConnection != null)
            {
                _dbConnection.Close();
                _dbConnection.Dispose();
                _dbConnection = null;
                NLogRiskLogger.Logger.Info("DB closed");
            }
        }

        /// <summary>
        /// Looks the name up in sqlite_master; count(*) returns a long, which is 0 when no table
        /// has that name. It throws a plain Exception when the database is not open.
        /// </summary>
        public bool IsTableExist(string tableName)
        {
            if (_dbConnection == null)
                throw new Exception("Data base is closed.");

            string sql = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name";
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
            {
                cmd.Parameters.AddWithValue("@name", tableName);
                return (long)cmd.ExecuteScalar() != 0;
            }
        }

        /// <summary>
        /// Возвращает названия всех колонок
        /// </summary>
        /// <returns>Список</returns>
        public List<string> getAllColsNames()
        {
            return getAllCols_ByColName("name");
        }

        /// <summary>
        /// Возвращает типы всех колонок
        /// </summary>
        /// <returns>Список</returns>
        public List<string> getAllColsTypes()
        {
            return getAllCols_ByColName("type");
        }

        public List<string> getAllCols_ByColName(string name)
        {
            return getAllCols_InTable_ByColName(_dbConnection, CurrentTable, name);
        }

        /// <summary>
        /// Returns the requested attribute (e.g. "name" or "type") of each column of tableName in
        /// table order, skipping columns by name. The filter always tests the column's name,
        /// whatever attribute is returned, so lists built for different attributes stay aligned.
        /// </summary>
        public static List<string> getAllCols_InTable_ByColName(SQLiteConnection dbConnection, string tableName, string name)
        {
            List<string> result = new List<string>();
            string query = "pragma table_info(" + tableName + ")";
            using (SQLiteCommand cmd = new SQLiteCommand(query, dbConnection))
            {
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string val = dr[name].ToString();
                        string col_nam = dr["name"].ToString();
                        // Every table drops columns whose name contains Atoms.
                        if (col_nam.Contains("Atoms"))  continue;
                        if (tableName.Contains("Gas"))
                        {
                            // Matched by substring, so both CSingleGas and CMixtureGas drop
                            // columns containing Antoine, MaximumExplosionPressure_kPa,
                            // Coefficient_beta or Strait; e.g. ConstantAntoine_A is skipped there
                            // but kept in liquid tables.
                            if (col_nam.Contains("Antoine")) continue;
                            if (col_nam.Contains("MaximumExplosionPressure_kPa")) continue;
                            if (col_nam.Contains("Coefficient_beta")) continue;
                            if (col_nam.Contains("Strait")) continue;
                        }
                        else if (tableName.Contains("Liquid"))
                        {
                            // Liquid tables keep the Antoine columns but drop the same other three
                            // kinds.
                            if (col_nam.Contains("MaximumExplosionPressure_kPa")) continue;
                            if (col_nam.Contains("Coefficient_beta")) continue;
                            if (col_nam.Contains("Strait")) continue;
                        }
                        else if (tableName.Equals("CSolid"))
                        {
                            // CSolid and CDust are matched by exact name and drop only
                            // CriticalDensityOfTheIncidentRadiantFlux columns; any other table
                            // keeps all columns except Atoms ones.
                            if (col_nam.Contains("CriticalDensityOfTheIncidentRadiantFlux")) continue;
                        }
                        else if (tableName.Equals("CDust"))
                        {
                            if (col_nam.Contains("CriticalDensityOfTheIncidentRadiantFlux")) continue;
                        }
                        result.Add(val);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps database column names (keys) to short property names (values); e.g.
        /// LowerHeatingValue_MJ_per_kg maps to H and NKPV_g_per_m3 to nkpv. It also covers the
        /// columns that check_and_convert_db adds.
        /// </summary>
        public static Dictionary<string, string> SubstancePropertyNameByDBColName { get; } = new Dictionary<string, string>()
        {
            { "Name", "SubstanceName" },
            { "Description", "Description" },
            { "LowerHeatingValue_MJ_per_kg", "H" },
            { "MolarMass_kg_per_kmol", "Mmolar" },
            { "Density_kg_per_m3", "Ro_liquid" },
            { "FlashPoint_C", "Tvsp" },
            { "BoilingPoint_C", "Tkip" },
            { "NKPR_percent_of_volume", "Clow" },
            { "ConstantAntoine_A", "A" },
            { "ConstantAntoine_B", "B" },
            { "ConstantAntoine_Ca", "Ca" },
            { "MassBurningRate_kg_per_m2_per_s", "psi" },
            { "NKPV_g_per_m3", "nkpv" },
            { "SensitivityClass", "SensitivityClass" },
            { "CorrectBeta", "CorrectBeta" },
            { "BoilingPointLiquefiedGas_C", "SUG_Tkip" },
            { "DensityLiquefiedGas_kg_per_m3", "SUG_Ro_liquid" },
            { "MolarHeatOfVaporization_J_per_mol", "SUG_L_Jpermol" },
            { "CriticalTemperature_K", "Tc" },
            { "CriticalPressure_MPa", "Pc" },
            { "HeatCapacityOfLiquid_J_per_kgK", "Cp_liquid" },
            { "DustRo_g_per_m3", "DustRo" },
        };


        /// <summary>
        /// Возвращает наименования всех веществ представленных в данной таблице
        /// </summary>
        /// <returns>Список, который содержит имена веществ</returns>
        public List<string> getSubstanceNamesInCurrentTable()
        {
            List<string> names = new List<string>();
            // Reads the name column of every row in table order; CurrentTable is inserted
            // unquoted, so it must be a plain table name.
            string query = "select name from " + CurrentTable;
            using (SQLiteCommand cmd = new SQLiteCommand(query, _dbConnection))
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                    while (dr.Read())
                        names.Add(dr.GetString(0));

            return names;
        }

        /// <summary>
        /// Получает все данные из текущей таблицы
        /// </summary>
        /// <returns>Список, в котором содержится список всех данных(Row)</returns>
        public List<List<string>> getAllData()
        {
            // result list
            List<List<string>> listObjData = new List<List<string>>();
            // Builds the select list from the filtered names and types. For columns ID, Name and H
            // typed INTEGER, TEXT and DOUBLE it gives: select ID, Name, replace(H, ',', '.') from
            // CurrentTable, so a value stored as "1,5" comes back as "1.5".
            string columns = "";
            List<string> cols = getAllColsNames();
            List<string> types = getAllColsTypes();
            for (int i = 0; i < cols.Count; i++)
            {
                string col = cols[i];
                // replace only double cols
                if(types[i]== "DOUBLE")
                {
                    col = "replace(" + col + ", ',', '.')";
                }
                columns += col + ", ";
            }
            // Removes the trailing ", " after the last column.
            if (columns.Length > 1)
                columns = columns.Remove(columns.Length - 2);

            // select query
            string query = "select " + columns + " from " + CurrentTable;

            // perform query to get data
            using (SQLiteCommand cmd = new SQLiteCommand(query, _dbConnection))
            {
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        List<string> objData = new List<string>();
                        listObjData.Add(objData);
                        // One string per selected column, in select order; a NULL value becomes an
                        // empty string through DBNull.ToString.
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            string prop = dr[i].ToString();
                            objData.Add(prop);
                        }
                    }
                }
            }

            return listObjData;
        }

        /// <summary>
        /// The columns that DBSubstancesCols lists for CurrentTable, every value read as text via CAST;
        /// values of double columns are reparsed and written in the current culture. Column order in
        /// each row matches colNames. With a name, only the rows of that substance.
        /// </summary>
        public void getAllData(out List<string> colNames, out List<List<string>> data, string substanceName = null)
        {
            // searchCols fixes both the select order and colNames, so reader field i always
            // belongs to searchCols[i], and the type test below depends on that.
            List<DBCol> searchCols = DBSubstancesCols.db_cols.Where(x => x.isContain(CurrentTable)).ToList();

            colNames = searchCols.Select(x => x.Name).ToList();
            // For columns Name and H this gives: select CAST(Name AS VARCHAR), CAST(H AS VARCHAR)
            // from CurrentTable.
            string sql = "select " + string.Join(", ", colNames.Select(x => "CAST(" + x + " AS VARCHAR)")) + " from " + CurrentTable;
            // Only a null substanceName reads every row; an empty string still filters, to rows
            // whose Name is empty.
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
                        List<string> row = new List<string>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string str = reader[i].ToString();
                            // A double column that parses keeps its value but is rewritten in the
                            // current culture, e.g. a parsed 1.5 is written as "1,5" under a
                            // culture with a decimal comma. Text that does not parse is kept as
                            // read.
                            row.Add(searchCols[i] is DBColDouble && CCommonFunctions.TryStrToDouble(str, out double dbl) ? dbl.ToString() : str);
                        }
                        data.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Удаляет данные по id (зная id мы точно знаем какую строку нужно удалить)
        /// </summary>
        /// <param name="id">id</param>
        public void deleteByID(string id)
        {
            // A null or empty id returns at once without touching the database.
            if (String.IsNullOrEmpty(id))
                return;

            // The id is bound as a parameter; only CurrentTable is spliced into the SQL text.
            string query = "delete from " + CurrentTable + " where ID=@id";
            using (SQLiteCommand cmd = new SQLiteCommand(query, _dbConnection))
            {
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Обновляет данные по id
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="data">
        /// Список, который содержит KeyValuePair пару. 
        /// Key: имя колонки в БД, значение Value - новое значение
        /// </param>
        public void updateByID(string id, List<KeyValuePair<string, string>> data)
        {
            // A null or empty id returns at once without touching the database.
            if (String.IsNullOrEmpty(id))
                return;

            string query_args = string.Empty;

            // Builds Key='Value' pairs joined by ", ": data [(Name, it's), (H, 1.5)] gives
            // Name='it''s', H='1.5'. Keys go in unquoted, so each must be a column of
            // CurrentTable, and every value is written as a text literal.
            foreach (var it in data)
            {
                if (query_args.Length > 0)
                    query_args += ", ";

                // одинарные кавычки экранируются 2-мя одинарными кавычками
                string str = it.Value.Replace("'", "''");
                query_args += it.Key + "='" + str + "'";
            }

            // The id is the only bound parameter, and the WHERE limits the update to rows with
            // that ID.
            string query = "update " + CurrentTable + " set " + query_args + " where ID=@id";
            using (SQLiteCommand cmd = new SQLiteCommand(query, _dbConnection))
            {
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Добавляет новые данные
        /// </summary>
        /// <param name="data">
        /// Список, который содержит KeyValuePair пару. 
        /// Key: имя колонки в БД, значение Value - значение для новой строки
        /// </param>
        public void add(List<KeyValuePair<string, string>> data)
        {
            // val_0 collects the column names and val_1 the quoted values, in the same order.
            string val_0 = string.Empty;
            string val_1 = string.Empty;
            foreach (var it in data)
            {
                if (val_0.Length > 0)
                    val_0 += ", ";

                val_0 += it.Key;

                if (val_1.Length > 0)
                    val_1 += ", ";

                // одинарные кавычки экранируются 2-мя одинарными кавычками
                string str = it.Value.Replace("'", "''");
                val_1 += "'" + str + "'";
            }

            val_0 = "(" + val_0 + ")";
            val_1 = "(" + val_1 + ")";

            // E.g. [(Name, Water), (H, 1.5)] on CSingleLiquid gives: insert into
            // CSingleLiquid(Name, H) values('Water', '1.5'). All values are text literals, and
            // SQLite's column affinity decides whether '1.5' is stored as a number.
            string query = "insert into " + CurrentTable + val_0 + " values" + val_1;
            using (SQLiteCommand cmd = new SQLiteCommand(query, _dbConnection))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Возвращает id последней записи
        /// </summary>
        /// <returns>id</returns>
        public string getLastID()
        {
            string resStr = string.Empty;
            // The largest ID, not necessarily the last row inserted; an empty table gives "0".
            string sql = "select COALESCE(MAX(ID), 0) AS ID from " + CurrentTable;
            using (SQLiteCommand cmd = new SQLiteCommand(sql, _dbConnection))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                // The aggregate always yields one row, so the ID is read through its alias.
                if (reader.Read())
                    resStr = reader["ID"].ToString();
            }
            return resStr;
        }
    }
}
#endregion
