/*
 * Inserts a substance row into a SQLite table unless a row with the same Name is already there.
 * Values are bound as parameters @p0, @p1 and so on, in dictionary order. Column and table names
 * go into the SQL text as given.
 */
using System.Collections.Generic;
using System.Linq;

namespace Categories.DB_SQLITE
{
    public class SQLiteHelper
    {
        public static void addRowToDB(System.Data.SQLite.SQLiteConnection dbConnection, string table_name, Dictionary<string, string> db_data)
        {
            string name = string.Empty;

            if (db_data.ContainsKey("Name"))
                name = db_data["Name"] ?? string.Empty;

            if (name.Length > 0 && !existInDB(dbConnection, table_name, name))
            {
                string sql = string.Empty;
                string keys = string.Empty;
                string values = string.Empty;
                int param_index = 0;

                foreach (var pair in db_data)
                {
                    if (keys.Length > 0)
                        keys += ", ";
                    keys += pair.Key;

                    if (values.Length > 0)
                        values += ", ";
                    values += "@p" + param_index++;
                }


                keys = "(" + keys + ")";
                values = "(" + values + ")";


                sql = "insert into " + table_name + keys + " values" + values;
                var command = new System.Data.SQLite.SQLiteCommand(sql, dbConnection);
                // The counter is reset so the second pass binds the same names the first pass
                // wrote. This relies on both loops enumerating the dictionary in the same order.
                param_index = 0;
                foreach (var pair in db_data)
                    command.Parameters.AddWithValue("@p" + param_index++, pair.Value ?? string.Empty);
                command.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Uses an exact, parameterised match on Name and returns true as soon as the first
        /// matching row is read; a null name is searched as "".
        /// </summary>
        public static bool existInDB(System.Data.SQLite.SQLiteConnection dbConnection, string table_name, string name)
        {
            bool isIn = false;
            string sql = "select * from " + table_name + " where Name=@name";
            using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(sql, dbConnection))
            {
                command.Parameters.AddWithValue("@name", name ?? string.Empty);
                using (System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        isIn = true;
                }
            }
            return isIn;
        }
    }
}
