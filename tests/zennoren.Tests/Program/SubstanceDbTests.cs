/*
 * Exercises DBManager against SQLite files in a temporary folder that each test instance creates
 * in its constructor and removes with its contents in Dispose. A manager is set up through Path
 * and its flags, and open must return an empty string before CurrentTable, add and getAllData are
 * used. A non-empty return carries the error text. The tests cover a user database built from
 * nothing, an older file lacking columns, an empty file and a missing one.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace zennoren.Tests.Program
{
    public class SubstanceDbTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid for each instance keeps tests from sharing files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "zennoren-db-" + Guid.NewGuid().ToString("N"));

        public SubstanceDbTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ASubstanceWrittenToTheUserDatabaseIsReadBackAsTheValidatorReadsIt()
        {
            // The db subfolder is not created beforehand, yet open is expected to succeed.
            using (var db = new DBManager { Path = Path.Combine(_dir, "db", "ZennoRenUser.db"), IsUserDB = true })
            {
                Assert.Equal(string.Empty, db.open());
                db.CurrentTable = "CSingleLiquid";
                db.add(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Name", "Бензин"),
                    new KeyValuePair<string, string>("Density_kg_per_m3", "745,5"),
                    new KeyValuePair<string, string>("FlashPoint_C", "-36"),
                });

                List<string> cols = null;
                List<List<string>> rows = null;
                // The third argument picks rows by name. Columns and row values come back in
                // matching order, so each value is found through cols.IndexOf.
                db.getAllData(out cols, out rows, "Бензин");

                var row = Assert.Single(rows);
                Assert.Equal(db.getLastID(), row[cols.IndexOf("ID")]);
                Assert.Equal("Бензин", row[cols.IndexOf("Name")]);
                Assert.Equal(745.5.ToString(), row[cols.IndexOf("Density_kg_per_m3")]);
                Assert.Equal((-36.0).ToString(), row[cols.IndexOf("FlashPoint_C")]);
                // A column given no value reads back as an empty string.
                Assert.Equal(string.Empty, row[cols.IndexOf("BoilingPoint_C")]);
                Assert.Equal(new[] { "Бензин" }, db.getSubstanceNamesInCurrentTable());

                // A name with no record gives an empty row list rather than an error.
                db.getAllData(out cols, out rows, "Керосин");
                Assert.Empty(rows);
            }
        }

        [Fact]
        public void AnOlderDatabaseGainsTheColumnsItLacksWhenOpened()
        {
            var path = Path.Combine(_dir, "ZennoRen.db");
            // Builds an older-style file in which each of the six substance tables has only ID and
            // Name.
            using (var conn = new SQLiteConnection("Data Source=" + path + ";Version=3;"))
            {
                conn.Open();
                foreach (var table in new[] { "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust" })
                    using (var cmd = new SQLiteCommand("CREATE TABLE " + table + "(ID INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, Name TEXT)", conn))
                        cmd.ExecuteNonQuery();
            }

            using (var db = new DBManager { Path = path })
            {
                // Opening must add the missing columns, because Alias and DustRo_g_per_m3 are
                // written straight afterwards.
                Assert.Equal(string.Empty, db.open());
                db.CurrentTable = "CDust";
                db.add(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Name", "Мука"),
                    new KeyValuePair<string, string>("Alias", "Flour"),
                    new KeyValuePair<string, string>("DustRo_g_per_m3", "40"),
                });
                db.getAllData(out List<string> cols, out List<List<string>> rows);
                Assert.Equal("Flour", Assert.Single(rows)[cols.IndexOf("Alias")]);
                Assert.Equal("40", rows[0][cols.IndexOf("DustRo_g_per_m3")]);
                // Filling in columns does not create a Wiki table.
                Assert.False(db.IsTableExist("Wiki"));
            }
        }

        [Fact]
        public void AnEmptyFileIsReplacedAndAMissingOneIsReportedWhenNotToBeCreated()
        {
            var empty = Path.Combine(_dir, "empty.db");
            // A zero-byte file is not a SQLite database, so open must put a database with the
            // substance tables in its place.
            File.WriteAllBytes(empty, new byte[0]);
            using (var db = new DBManager { Path = empty })
            {
                Assert.Equal(string.Empty, db.open());
                Assert.True(db.IsTableExist("CSolid"));
            }

            var missing = Path.Combine(_dir, "missing.db");
            using (var db = new DBManager { Path = missing, CreateDBIfNotExist = false })
                Assert.Contains(missing, db.open());
            Assert.False(File.Exists(missing));
        }
    }
}
