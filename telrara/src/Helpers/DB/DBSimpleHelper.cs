/*
 * Opens a SQLite file read-only and turns its first user table into a dictionary from the second
 * column to the third, read as a double.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace telrara.Helpers.DB
{
    /// <summary> Reads small SQLite look-up tables. </summary>
    public static class DBSimpleHelper
    {
        /// <summary>
        /// The first table of the database, laid out as (ID, Name, Value): each row's name with its
        /// value. A missing file gives an empty table; the file is never created.
        /// </summary>
        public static Dictionary<string, double> getDB3Col(string dbFileName)
        {
            var result = new Dictionary<string, double>();
            if (!File.Exists(dbFileName))
                return result;
            // ReadOnly and FailIfMissing keep the connection from creating or changing the file.
            var builder = new SQLiteConnectionStringBuilder { DataSource = dbFileName, ReadOnly = true, FailIfMissing = true };
            using (var connection = new SQLiteConnection(builder.ToString()))
            {
                connection.Open();
                string table;
                // The table with the lowest rowid in sqlite_master, skipping SQLite's own sqlite_
                // tables.
                using (var command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY rowid LIMIT 1", connection))
                    table = command.ExecuteScalar() as string;
                if (table == null)
                    return result;
                // The name is quoted with embedded double quotes doubled, so any table name forms
                // a valid statement.
                using (var command = new SQLiteCommand("SELECT * FROM \"" + table.Replace("\"", "\"\"") + "\"", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        // Rows with fewer than three columns or a null name are skipped.
                        if (reader.FieldCount < 3 || reader.IsDBNull(1))
                            continue;
                        var raw = reader.GetValue(2);
                        double value = 0;
                        // Text goes through CCommonFunctions.TryStrToDouble; other convertible
                        // values are converted directly.
                        if (raw is string text)
                            Common.CCommonFunctions.TryStrToDouble(text, out value);
                        else if (raw is IConvertible)
                            value = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                        // The name is the key, so a later row with the same name replaces an
                        // earlier one.
                        result[Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture)] = value;
                    }
            }
            return result;
        }
    }
}
