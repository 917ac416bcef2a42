/*
 * Checks that a liquid created in the project under a new name, absent from both substance
 * databases, is copied into the user database once the existence-check message is sent. The test
 * reads the row back through DBManager and deletes it. It then removes either database file only
 * if that file did not exist before the run, so databases already on the machine are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using telrara.Buses;
using telrara.Common;
using zennoren.BaseClasses;
using zennoren.Info;
using zennoren.Objects;
using Xunit;

namespace zennoren.Tests.Executors
{
    public class CopySubstanceTests
    {
        [Fact]
        public void AProjectSubstanceMissingFromTheDatabasesIsCopiedToTheUserDatabase()
        {
            var userDb = CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRenUser.db");
            var mainDb = CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRen.db");
            // Recorded before anything runs, so the finally block deletes only files that were
            // absent at the start.
            var existed = new[] { File.Exists(userDb), File.Exists(mainDb) };
            var m = new ExecutorsModel();
            // The GUID suffix makes the name new to both databases, so the row found by name below
            // can only be the one this test caused.
            var name = "Жидкость " + Guid.NewGuid().ToString("N");
            var substance = m.add<ISubstance>("CSingleLiquid", m.Factory.getDirectChildCast<ISubstanceManager>());
            substance.SubstanceName = name;
            try
            {
                MessageBus.sendMessage((int)ZennoRenMessageCode.CHECK_EXISTANCE_OF_SUBSTANCE_IN_PROJECT_AND_DB);

                using (var db = new DBManager { Path = userDb, IsUserDB = true })
                {
                    db.open();
                    db.CurrentTable = "CSingleLiquid";
                    List<string> cols = null;
                    List<List<string>> rows = null;
                    db.getAllData(out cols, out rows, name);
                    var row = Assert.Single(rows);
                    Assert.Equal(name, row[cols.IndexOf("Name")]);
                    // Removes the copied row so an existing user database keeps only what it held
                    // before.
                    db.deleteByID(row[cols.IndexOf("ID")]);
                }
            }
            finally
            {
                if (!existed[0]) File.Delete(userDb);
                if (!existed[1]) File.Delete(mainDb);
            }
        }
    }
}
