/*
 * Finds substances in the current project that are in neither the shipped base database nor the
 * user database, and copies them into the user database if the user agrees. initialize builds both
 * database paths from one base name, refreshes the base file and subscribes execute to the
 * substance-check message. execute filters the project's substances through the base database
 * first and then through the user database, so only names absent from both remain.
 * AddSubstancesToUserDB then inserts one row per remaining substance into the table named after
 * its runtime class.
 */
using telrara.Executors;
using telrara.Objects;
using telrara.Properties;
using DB_SQLITE.DBCols;
using zennoren.BaseClasses;
using zennoren.Controls.Single.Dialogs;
using zennoren.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace zennoren.Executors
{
    public class CopySubstanceToDBExecutor : CExecutor
    {
        private string mainDbPath;
        private string userDbPath;

        public override void initialize()
        {
            base.initialize();
            // For a base path P, the two files become P.db and PUser.db, so both databases sit
            // side by side under one name.
            var paths = telrara.Common.CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRen");
            mainDbPath = paths + ".db";
            userDbPath = paths + "User.db";
            // The base database ships beside the program (data\db) and is read here; it is put (or
            // refreshed) here at the start, before anything reads it.
            telrara.Common.CCommonFunctions.CheckFileAndReplaceIfDifferent(telrara.Common.CCommonFunctions.getFullFileNameFromExeApp(@"data\db\ZennoRen.db"), mainDbPath);
            // Any message with this code runs a full check. execute never reads its query, so
            // passing null works.
            telrara.Buses.MessageBus.subscribeToMessage(
                (int)zennoren.Info.ZennoRenMessageCode.CHECK_EXISTANCE_OF_SUBSTANCE_IN_PROJECT_AND_DB, obj => execute(null)
                );
        }

        public override bool isCreatable()
        {
            return true;
        }

        public override void execute(IQuery query)
        {
            // Only the direct substance children of the first factory's substance manager are
            // checked. With none there is nothing to compare or ask about.
            var objs = _model.getFirstObject<IFactory>().getDirectChildCast<ISubstanceManager>().getChildsCast<ISubstance>();
            if (!objs.Any())
                return;

            var nonExistingSubstances = GetSubstancesMissingInDB(mainDbPath, objs);
            // Passing the first result into the second call keeps only substances missing from
            // both files. Both results are lazy filters, so they are evaluated again each time
            // they are enumerated below.
            nonExistingSubstances = GetSubstancesMissingInDB(userDbPath, nonExistingSubstances);

            if (nonExistingSubstances.Any())
            {
                var questionMsg = "Указанные вещества и материалы, имеющиеся в проекте, отсутствуют в локальной базе данных:"
                    + Environment.NewLine + string.Join(";" + Environment.NewLine, nonExistingSubstances.Select(s => "- " + s.SubstanceName))
                    + "." + Environment.NewLine + "Скопировать их в базу данных?";

                // The message box goes through the WPF dispatcher so that it runs on the UI
                // thread. Only a Yes answer leads to the copy.
                var questionResult = CDialogRunner.ask(() => Application.Current.Dispatcher.Invoke(() =>
                {
                    return MessageBox.Show(questionMsg, "Проверка модели", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
                }), true);

                if (questionResult)
                {
                    AddSubstancesToUserDB(nonExistingSubstances);

                    CDialogRunner.show(() => Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show("Вещества скопированы в базу данных", "Проверка модели", MessageBoxButton.OK, MessageBoxImage.Information);
                    }));
                }
            }
        }

        private IEnumerable<ISubstance> GetSubstancesMissingInDB(string dbPath, IEnumerable<ISubstance> substances)
        {
            // All six name sets are read into memory before the connection closes, which lets the
            // lazy Where below run after close.
            var dbM = new DBManager { Path = dbPath };
            dbM.open();
            var allSubstanceTablesNames = new string[] { "CSolid", "CDust", "CSingleGas", "CSingleLiquid", "CMixtureGas", "CMixtureLiquid" };

            var substancesInDB = allSubstanceTablesNames.ToDictionary(name => name, name =>
            {
                dbM.CurrentTable = name;
                return dbM.getSubstanceNamesInCurrentTable();
            });
            dbM.close();

            // A substance counts as present only if the table for its class holds its exact name.
            // A class name outside the six tables makes the dictionary lookup throw when the
            // result is enumerated.
            return substances.Where(s => !substancesInDB[GetSubstanceDBTableName(s)].Contains(s.SubstanceName));
        }

        private void AddSubstancesToUserDB(IEnumerable<ISubstance> substances)
        {
            var dbM = new DBManager { Path = userDbPath };
            dbM.open();
            foreach (var substance in substances)
            {
                var substanceTypeName = GetSubstanceDBTableName(substance);
                dbM.CurrentTable = substanceTypeName;
                // Only columns whose isContain accepts this table name are written. Properties the
                // substance lacks are skipped, so their columns are left out of the row.
                var dbCols = DBSubstancesCols.db_cols.Where(col => col.isContain(substanceTypeName));

                var body = new List<KeyValuePair<string, string>>();
                foreach (var dbCol in dbCols)
                {
                    var prop = substance.getProperty(dbCol.PropertyName);
                    if (prop != null)
                    {
                        // A NaN double is stored as an empty string instead of its text form.
                        // Every other property is stored through ToString.
                        string value = prop is telrara.Objects.CDoubleProperty cdouble && double.IsNaN(cdouble.Value) ? string.Empty : prop.ToString();
                        body.Add(new KeyValuePair<string, string>(dbCol.Name, value));
                    }
                }
                dbM.add(body);
            }
            dbM.close();
        }

        private string GetSubstanceDBTableName(ISubstance substance)
        {
            // The runtime class name serves as the table name, so a substance of class CDust is
            // looked up and stored in table CDust.
            return substance.GetType().Name;
        }
    }
}
