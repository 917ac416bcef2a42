/*
 * Creates an SQLite database with one table per substance category and inserts rows into those
 * tables, keyed by a unique Name. create_db opens a single connection and passes it to
 * create_table for each of six table names. create_table takes its columns from the shared
 * DBSubstancesCols list. SQLiteHelper.addRowToDB calls existInDB first, so a row whose Name is
 * already in the table is not inserted again.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using DB_SQLITE.DBCols; 

namespace DB_SQLITE
{
    public class CZennoRenDBSQLITE
    {
        public void create_db(string db_path)
        {
            // With System.Data.SQLite, opening this connection creates the file if it does not
            // already exist.
            using (SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + db_path + ";Version=3;"))
            {
                dbConnection.Open();

                // Each table name must match the substance type strings held by the DBCol entries.
                // A name that matches none gets a table with only the ID column.
                create_table(dbConnection, "CSingleLiquid", DBSubstancesCols.db_cols);
                create_table(dbConnection, "CMixtureLiquid", DBSubstancesCols.db_cols);
                create_table(dbConnection, "CSingleGas", DBSubstancesCols.db_cols);
                create_table(dbConnection, "CMixtureGas", DBSubstancesCols.db_cols);
                create_table(dbConnection, "CSolid", DBSubstancesCols.db_cols);
                create_table(dbConnection, "CDust", DBSubstancesCols.db_cols);

                dbConnection.Close();
            }
        }

        private void create_table(SQLiteConnection dbConnection, string table_name, List<DBCol> db_cols)
        {
            // ID is always declared first, as the autoincrement key. The "ID" entry in the column
            // list is skipped below so that it is not declared a second time.
            string cols = "ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL";

            foreach (DBCol col in db_cols)
            {
                if (col.Name == "ID")
                    continue;

                // A column is added only if it lists this table. For example, "CDust" gets
                // NKPV_g_per_m3 and DustRo_g_per_m3 but not Density_kg_per_m3.
                if (col.isContain(table_name))
                    cols += ", " + col.Name + " " + col.ColType;
            }

            if (cols.Length > 0)
            {
                // IF NOT EXISTS makes a rerun on an existing file a no-op, so columns added to the
                // list later never reach tables that already exist.
                string sql = "CREATE TABLE IF NOT EXISTS " + table_name + "(" + cols + ")";

                using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    public class SQLiteHelper
    {
        /// <summary>
        /// Dictionary keys are placed into the SQL as column names, while values are bound as
        /// parameters. A missing or empty Name skips the insert silently, and so does a Name
        /// already in the table.
        /// </summary>
        public static void addRowToDB(SQLiteConnection dbConnection, string table_name, Dictionary<string, string> db_data)
        {
            string name = string.Empty;
            if (db_data.ContainsKey("Name"))
                name = db_data["Name"] ?? string.Empty;
            
            if (name.Length > 0)
                if (!existInDB(dbConnection, table_name, name))
                {
                    string str_cols = string.Empty;
                    string str_data = string.Empty;
                    SQLiteCommand command = new SQLiteCommand(dbConnection);
                    int index = 0;
                    foreach (KeyValuePair<string, string> item in db_data)
                    {
                        if (str_cols.Length > 0) str_cols += ", ";
                        str_cols += item.Key;

                        if (str_data.Length > 0) str_data += ", ";
                        // Parameters are numbered in enumeration order. For example, {Name:"X",
                        // Alias:null} gives "insert into T(Name, Alias) values(@p0, @p1)" with @p1
                        // bound to an empty string.
                        string param_name = "@p" + index++;
                        str_data += param_name;
                        command.Parameters.AddWithValue(param_name, item.Value ?? string.Empty);
                    }

                    str_cols = "(" + str_cols + ")";
                    str_data = "(" + str_data + ")";

                    string sql = "insert into " + table_name + str_cols + " values" + str_data;

                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
        }

        /// <summary>
        /// Returns true as soon as the reader yields one row whose Name equals the given value. A
        /// null name is searched for as an empty string.
        /// </summary>
        public static bool existInDB(SQLiteConnection dbConnection, string table_name, string name)
        {
            bool res = false;

            string sql = "select * from " + table_name + " where Name=@name";
            using (SQLiteCommand command = new SQLiteCommand(sql, dbConnection))
            {
                command.Parameters.AddWithValue("@name", name ?? string.Empty);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        res = true;
                }
            }

            return res;
        }
    }
}
