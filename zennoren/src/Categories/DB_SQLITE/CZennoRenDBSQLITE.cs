/*
 * Creates the SQLite substance database by opening db_path and making six tables, one per
 * substance class. Each table has the columns that DBSubstancesCols assigns to that class. Because
 * every table is made with CREATE TABLE IF NOT EXISTS, a table already in the file is left as it
 * is, even if its columns differ from the current schema.
 */
using telrara.Common;
using telrara.Executors;
using Categories.DB_SQLITE.DBCols;
using System;
using System.Collections.Generic;

namespace Categories.DB_SQLITE
{
    public class CZennoRenDBSQLITE
    {
        public void create_db(string db_path)
        {
            using (var dbConnection = new System.Data.SQLite.SQLiteConnection("Data Source=" + db_path + ";Version=3;"))
            {
                dbConnection.Open();
                var db_cols = DBSubstancesCols.create();

                create_table(dbConnection, "CSingleLiquid", db_cols);
                create_table(dbConnection, "CMixtureLiquid", db_cols);
                create_table(dbConnection, "CSingleGas", db_cols);
                create_table(dbConnection, "CMixtureGas", db_cols);
                create_table(dbConnection, "CSolid", db_cols);
                create_table(dbConnection, "CDust", db_cols);
                dbConnection.Close();
            }
        }

        /// <summary>
        /// The column list starts with an autoincrement ID key, then adds each DBCol whose table
        /// list contains table_name, in list order. For "CDust" that gives ID, Name, Description,
        /// LowerHeatingValue_MJ_per_kg, MassBurningRate_kg_per_m2_per_s, NKPV_g_per_m3,
        /// SensitivityClass, CorrectBeta and DustRo_g_per_m3.
        /// </summary>
        void create_table(System.Data.SQLite.SQLiteConnection dbConnection, string table_name, List<DBCol> db_cols)
        {
            string cmd = "ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL";
            foreach (var db_col in db_cols)
            {
                if (db_col.isContain(table_name))
                {
                    cmd += ", " + db_col.Name + " " + db_col.ColType;
                }
            }

            if (cmd.Length > 0)
            {
                var query = "CREATE TABLE IF NOT EXISTS " + table_name + "(" + cmd + ")";

                using (var dbCommand = new System.Data.SQLite.SQLiteCommand(query, dbConnection))
                {
                    dbCommand.ExecuteNonQuery();
                }
            }
        }
    }
}
