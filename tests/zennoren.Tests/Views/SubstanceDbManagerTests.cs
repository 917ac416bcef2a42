/*
 * Tests the record operations behind the substance database manager window, using
 * zennoren.DBManager on a user database in a per-test temporary folder that Dispose removes. One
 * test copies a record from the base catalogue into the user database the way the window's Copy
 * does, with DBName turning the row into column–value pairs. The other test adds a record, edits
 * it by ID and deletes it by ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using telrara.Common;
using zennoren.Controls.Single.Dialogs;
using Xunit;

namespace zennoren.Tests.Views
{
    /// <summary> The user records that the substance DB manager window adds, edits and deletes, through its DBManager. </summary>
    public class SubstanceDbManagerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "zennoren-dbm-" + Guid.NewGuid().ToString("N"));

        public SubstanceDbManagerTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Gives only Name and density, so every other column of the record stays empty.
        /// </summary>
        private static List<KeyValuePair<string, string>> row(string name, string density) => new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("Name", name),
            new KeyValuePair<string, string>("Density_kg_per_m3", density),
        };

        [Fact]
        public void ASubstanceOfTheShippedBaseDatabaseIsCopiedToTheUserDatabase()
        {
            var baseDb = CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRen.db");
            // Removing the file first makes the test rely on the model's start to provide it, not
            // on a copy left by an earlier run.
            if (File.Exists(baseDb))
                File.Delete(baseDb); // a machine where it is not there yet
            new zennoren.Tests.Executors.ExecutorsModel(); // the start puts the shipped base database where it is read

            using (var catalogue = new zennoren.DBManager { Path = baseDb, CreateDBIfNotExist = false })
            using (var user = new zennoren.DBManager { Path = Path.Combine(_dir, "ZennoRenUser.db"), IsUserDB = true })
            {
                Assert.Equal(string.Empty, catalogue.open());
                catalogue.CurrentTable = "CSingleLiquid";
                catalogue.getAllData(out var cols, out var rows, "Этанол");
                // DBName needs the table's column names so that GetKeyValuePair can pair each
                // value of the row with its column.
                DBName.AddColsNames("CSingleLiquid", cols);
                var ethanol = new DBName("CSingleLiquid", Assert.Single(rows));

                // The window's Copy: every column but ID, into the user database.
                user.open();
                user.CurrentTable = "CSingleLiquid";
                // ID is left out so the user database assigns the copy its own.
                user.add(ethanol.GetKeyValuePair().Where(kvp => kvp.Key != "ID").ToList());

                user.getAllData(out cols, out rows, "Этанол");
                // The ethanol density must arrive as 789, in the current culture's format.
                Assert.Equal(789.0.ToString(), Assert.Single(rows)[cols.IndexOf("Density_kg_per_m3")]);
            }
        }

        [Fact]
        public void AUserRecordIsAddedEditedAndDeletedByItsId()
        {
            using (var db = new zennoren.DBManager { Path = Path.Combine(_dir, "ZennoRenUser.db"), IsUserDB = true })
            {
                Assert.Equal(string.Empty, db.open());
                db.CurrentTable = "CSingleLiquid";
                // A table with no records reports "0" as its last ID.
                Assert.Equal("0", db.getLastID());

                db.add(row("Бензин", "745"));
                var id = db.getLastID();
                // The update keeps the record's ID while changing its name, so a search by the old
                // name finds nothing.
                db.updateByID(id, row("Бензин А-92", "750"));

                db.getAllData(out var cols, out var rows, "Бензин А-92");
                var record = Assert.Single(rows);
                Assert.Equal(id, record[cols.IndexOf("ID")]);
                Assert.Equal(750.0.ToString(), record[cols.IndexOf("Density_kg_per_m3")]);
                db.getAllData(out cols, out rows, "Бензин");
                Assert.Empty(rows);

                // An empty ID deletes nothing, and the single record remains.
                db.deleteByID(string.Empty);
                db.getAllData(out cols, out rows);
                Assert.Single(rows);
                db.deleteByID(id);
                db.getAllData(out cols, out rows);
                Assert.Empty(rows);
            }
        }
    }
}
