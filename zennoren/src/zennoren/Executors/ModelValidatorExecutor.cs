/*
 * Answers model-checking queries that arrive over the message bus: initialize registers the query
 * codes, and execute sends each code to a check or repair routine. The full check, IsModelCorrect,
 * runs zone geometry, substance, apparatus, people-distribution and building-risk checks in a
 * fixed order and stops at the first that fails, repairing parts of the model before checking
 * them. Geometry and apparatus checks report problems by throwing ZennoRenNotSupportedException
 * with the faulty objects; the catching method shows the message and sends a FOCUS_OBJECT query
 * for those objects. Other checks ask the user through CDialogRunner and return false on refusal.
 * Objects are created and deleted by sending CREATE_OBJECT and DELETE_OBJECT queries.
 */
using devDept.Geometry;
using zennoren.BaseClasses.LaTeX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Objects;
using DB_SQLITE;
using DB_SQLITE.DBCols;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.People;
using zennoren.BaseClasses.Results;
using zennoren.BaseClasses.Zones;
using zennoren.Controls.Dialogs;
using zennoren.Controls.Single.Dialogs;
using zennoren.Objects;
using zennoren.Objects.Properties;
using zennoren.Properties;
using telrara.Model;

namespace zennoren.Executors
{
    /// <summary>
    /// Keeps no state of its own: every routine reads the model through the inherited _model field
    /// and finds managers as direct children of the first IFactory.
    /// </summary>
    public class ModelValidatorExecutor : CExecutor
    {
        /// <summary>
        /// Registers the seven query codes that execute handles, so the bus routes those queries
        /// here; a code added to the switch must also be added here.
        /// </summary>
        public override void initialize()
        {
            // The base setup runs first, before any codes are added.
            base.initialize();
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.VALIDATE_LIQUIFIED_GAS_TEMPERATURE);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CHECK_IS_MODEL_CORRECT);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CHECK_IS_NEW_OBJECT_CORRECT);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CHECK_IS_PEOPLE_DISTRIBUTIONS_CORRECT);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CHECK_DEFAULT_OBJECTS);
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.VALIDATE_SUBSTANCES_IN_APPARATELINES);
        }
        public override bool isCreatable()
        {
            return true;
        }

        /// <summary>
        /// A null query is ignored, and a registered code with no case in the switch does nothing.
        /// </summary>
        public override void execute(IQuery query)
        {
            if (query == null)
            {
                return;
            }
            switch ((zennoren.Info.ZennoRenQueryCode)query.OperationCode)
            {
                case zennoren.Info.ZennoRenQueryCode.VALIDATE_PEOPLE_DISTRIBUTION_OBJECTS:
                    ValidatePeopleDistributionObjects();
                    // The repair can create and delete distribution objects, so listeners are told
                    // that the object list changed.
                    MessageBus.sendMessage(telrara.Buses.MessageDefinitions.ObjectListChanged);
                    break;
                case zennoren.Info.ZennoRenQueryCode.VALIDATE_LIQUIFIED_GAS_TEMPERATURE:
                    // withChilds is false, so only the passed object is checked; errors are shown
                    // to the user rather than returned in the query.
                    ValidateLiquifiedGasTemperature(query.getParameter<IObject>("Object"), false);
                    break;
                case zennoren.Info.ZennoRenQueryCode.CHECK_IS_MODEL_CORRECT:
                    // The result parameter is set only on success; on failure it is left unset, so
                    // a caller must treat a missing value as false.
                    if (IsModelCorrect())
                    {
                        query.setParameter("IsModelCorrect", true);
                    }
                    break;
                case zennoren.Info.ZennoRenQueryCode.VALIDATE_SUBSTANCES_IN_APPARATELINES:
                    ValidateSubstancesInApparateLines();
                    break;
                case zennoren.Info.ZennoRenQueryCode.CHECK_IS_PEOPLE_DISTRIBUTIONS_CORRECT:
                    // As with the model check, only a passing result is written into the query.
                    if (IsPeopleZoneDistributionsCorrect())
                    {
                        query.setParameter("IsPeopleDistributionsCorrect", true);
                    }
                    break;
                case zennoren.Info.ZennoRenQueryCode.CHECK_IS_NEW_OBJECT_CORRECT:
                    ValideteAfterCreateObject(query);
                    break;
                case zennoren.Info.ZennoRenQueryCode.CHECK_DEFAULT_OBJECTS:
                    checkDefaultObjects(query);
                    break;
            }
        }

        /// <summary>
        /// Расставляет people distributions объекты по зонам для всех групп людей
        /// </summary>
        private void ValidatePeopleDistributionObjects()
        {
            // Without a zones manager or a people manager there is nothing to align, so the method
            // returns early; only the top-level zones are passed down, and deeper levels are
            // reached by recursion.
            IZonesManager zonesManager = _model.getFirstObject<IFactory>()?.getDirectChildCast<IZonesManager>();

            if (zonesManager == null) return;

            List<IZone> zones = zonesManager.getChildsCast<IZone>();

            IPeopleManager peopleManager = _model.getFirstObject<IFactory>()?.getDirectChildCast<IPeopleManager>();

            if (peopleManager == null) return;

            List<IPeopleGroup> peopleGroups = peopleManager.getChildsCast<IPeopleGroup>();

            foreach (IPeopleGroup pg in peopleGroups)
            {
                ValidateDistributions(pg, zones);
            }
        }

        /// <summary>
        /// Makes the distributions under one parent (a people group, or a distribution on recursive
        /// calls) mirror the given zone level. First it makes sure the factory zone has a
        /// distribution and moves industrial-zone distributions under it. Then it deletes
        /// distributions whose zone is not at this level, removes duplicates, creates missing ones,
        /// and recurses into each zone's child zones.
        /// </summary>
        private void ValidateDistributions(IObject peopleZoneDistributionsParent, List<IZone> zones)
        {

            // pg supplies the people category that decides which zones get distributions, and it
            // is the parent of a newly created factory-zone distribution.
            IPeopleGroup pg = peopleZoneDistributionsParent.getObjectCast<IPeopleGroup>();
            List<IPeopleZoneDistribution> peopleZoneDistributions = peopleZoneDistributionsParent.getChildsCast<IPeopleZoneDistribution>();
            // Only this level's zone list is searched, so the factory-zone branch applies where
            // the factory zone is one of the passed zones.
            IFactoryZone dbFactoryZone = zones.FirstOrDefault(x => x is IFactoryZone) as IFactoryZone;
            if (dbFactoryZone != null)
            {
                IPeopleZoneDistribution pzd = peopleZoneDistributions.FirstOrDefault(x => x.LinkedZone is IFactoryZone) as IPeopleZoneDistribution;
                if (pzd == null)
                {
                    // The distribution's class comes from the zone, and the created object is read
                    // back from the query's "Object" parameter, which is null if creation failed.
                    CQuery createPeopleZoneDistributionQuery = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", dbFactoryZone.PeopleZoneDistributionClassName);
                    MessageBus.sendQuery(createPeopleZoneDistributionQuery);
                    pzd = createPeopleZoneDistributionQuery.getParameter<IPeopleZoneDistribution>("Object", null);
                    if (pzd != null)
                    {
                        // Change notification is switched off while parent, name and linked zone
                        // are set, so the half-built object raises no change events; the memento
                        // then records it for the transaction model.
                        pzd.IsChangeNotificationEnabled = false;
                        pzd.setParent(pg);
                        pzd.setName(dbFactoryZone.getName());
                        pzd.LinkedZone = dbFactoryZone;
                        pzd.IsChangeNotificationEnabled = true;
                        if (_model is ITransactionModel transactionalModel)
                        {
                            transactionalModel.SetMemento(new List<IObject> { pzd });
                        }
                        // Adding it to the local list lets the factory-zone passes below find it
                        // like any existing distribution.
                        peopleZoneDistributions.Add(pzd);
                    }
                }
                // Industrial zones other than the factory zone belong under the factory zone's
                // distribution; any of them found directly at this level is merged into or moved
                // under it.
                List<IPeopleZoneDistribution> projDistrs = peopleZoneDistributions.FindAll(x => x.LinkedZone is IIndustrialZone && !(x.LinkedZone is IFactoryZone));
                var childs = pzd.getChildsCast<IPeopleZoneDistribution>();

                foreach (var item in projDistrs)
                {
                    // A matching child is one linked to the same zone; with a match the stray copy
                    // is deleted after its Qim is carried over, and without one the stray is moved
                    // under the factory-zone distribution.
                    IPeopleZoneDistribution found = childs.FirstOrDefault(x => x.LinkedZone == item.LinkedZone);
                    if (found != null)
                    {
                        if (item.Qim != 0) //если в приложении есть значение, то нужно сохранить его
                            found.Qim = item.Qim;
                        DeleteDistribution(item);
                    }
                    else
                        item.setParent(pzd);
                    // Both outcomes take the item off the local list, so none of the passes below
                    // touch it again.
                    peopleZoneDistributions.Remove(item);
                }
            }

            // Distributions whose zone is not in this level's list are deleted; FindAll returns a
            // separate list, so removing from peopleZoneDistributions inside the loop is allowed.
            foreach (var item in peopleZoneDistributions.FindAll(x => !zones.Contains(x.LinkedZone)).ToList())
            {
                peopleZoneDistributions.Remove(item);
                DeleteDistribution(item);
            }

            foreach (IZone zone in zones)
            {
                List<IPeopleZoneDistribution> foundPzds = peopleZoneDistributions.FindAll(x => x.LinkedZone == zone).ToList();
                // Only the first distribution per zone is kept; with three linked to one zone, the
                // ones at index 1 and 2 are removed and deleted.
                if (foundPzds.Count > 1)
                {
                    for (int i = 1; i < foundPzds.Count; i++)
                    {
                        peopleZoneDistributions.Remove(foundPzds[i]);
                        DeleteDistribution(foundPzds[i]);
                    }
                }
                IPeopleZoneDistribution pzd = null;
                if (foundPzds.Any())
                    pzd = foundPzds.First();
                if (pzd == null)
                {
                    // A missing distribution is created for every zone in a worker group, but for
                    // other groups only when the zone is not civilian.
                    if (pg.PeopleCategory == EPeopleCategory.Worker || !(zone is ICivilianZone))
                    {
                        CQuery createPeopleZoneDistributionQuery = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", zone.PeopleZoneDistributionClassName);
                        MessageBus.sendQuery(createPeopleZoneDistributionQuery);
                        pzd = createPeopleZoneDistributionQuery.getParameter<IPeopleZoneDistribution>("Object", null);
                        if (pzd != null)
                        {
                            pzd.IsChangeNotificationEnabled = false;
                            pzd.setParent(peopleZoneDistributionsParent);
                            pzd.setName(zone.getName());
                            pzd.LinkedZone = zone;
                            pzd.IsChangeNotificationEnabled = true;
                            // The new distribution is filled at once with distributions for the
                            // zone's child zones, building the whole nested tree in one pass.
                            ValidateDistributions(pzd, zone.getChildsCast<IZone>());
                            if (_model is ITransactionModel transactionalModel)
                            {
                                transactionalModel.SetMemento(new List<IObject> { pzd });
                            }
                        }
                    }
                }
                else
                {
                    // The name is kept in step with the zone's name.
                    if (!pzd.getName().Equals(zone.getName()))
                    {
                        pzd.setName(zone.getName());
                    }
                    // An existing distribution is kept and aligned one level deeper for worker
                    // groups, or when its zone is an industrial zone or an industrial building;
                    // otherwise it is deleted.
                    if (pg.PeopleCategory == EPeopleCategory.Worker || zone is IIndustrialZone || zone is IIndustrialBuilding)
                    {
                        ValidateDistributions(pzd, zone.getChildsCast<IZone>());
                    }
                    else
                    {
                        DeleteDistribution(pzd);
                    }
                }
            }

            // Visibility is refreshed for the distributions still in the local list.
            peopleZoneDistributions.ForEach(x => x.UpdateVisibility());
        }

        /// <summary>
        /// Runs the checks in order and returns false at the first that fails: zones, substances,
        /// apparatus, people distributions, then building risk. The substance steps and the
        /// distribution step repair the model before it is checked, and the checks may open
        /// dialogs.
        /// </summary>
        private bool IsModelCorrect()
        {
            if (!IsZonesCorrect())
            {
                return false;
            }

            //check substances
            ValidateSubstancesIsNotNull();
            // Substances are pushed down the apparatus lines after missing ones are filled in, so
            // the database comparison sees the repaired values.
            ValidateSubstancesInApparateLines();
            if (!CheckSubstancesDbProperties())
            {
                return false;
            }

            if (!IsApparatesCorrect())
            {
                return false;
            }
            // Distributions are aligned with the current zones before their probabilities are
            // checked, so the check runs on the repaired tree.
            ValidatePeopleDistributionObjects();
            if (!IsPeopleZoneDistributionsCorrect())
            {
                return false;
            }

            if (!IsPotentialRiskInBuildingsCorrect())
            {
                return false;
            }

            IResultsManager resultsManager = _model.getFirstObject<IFactory>()?.getDirectChildCast<IResultsManager>();
            //Удаляем вычисления добавленные при создании дефолтных объектов.
            //Это нужно для того, что бы создание результатов не базировалось на расчетах.
            if (resultsManager != null && resultsManager.getChildCount() == 0)
            {
                // Deletion runs without a confirmation dialog and with IsLockUndo set, like
                // DeleteDistribution, but here the cursor may change afterwards.
                CQuery deleuteResultsQuery = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
                deleuteResultsQuery.setParameter("IsShowQueryDialog", false);
                deleuteResultsQuery.setParameter("IsChangeCursorAfterDeleting", true);
                deleuteResultsQuery.setParameter("Object", resultsManager);
                deleuteResultsQuery.setParameter("IsLockUndo", true);

                MessageBus.sendQuery(deleuteResultsQuery);
            }

            // Reaching here means every check passed or the user chose to continue.
            return true;
        }

        /// <summary>
        /// A factory zone must exist among the zones manager's direct children. After that, polygon
        /// zones must not overlap their siblings at any depth, and each child zone must lie in its
        /// parent. The first violation throws, so only one problem is reported per run before false
        /// is returned.
        /// </summary>
        private bool IsZonesCorrect()
        {
            bool result = true;
            try
            {
                IZonesManager zonesManager = _model.getFirstObject<IFactory>()?.getDirectChildCast<IZonesManager>();

                if (zonesManager.getChildCast<IFactoryZone>() == null)
                    throw new ZennoRenNotSupportedException(zennoren.Properties.Resources.FactoryZoneNotDefinedError);

                List<IPolygonZone> childsZones = zonesManager.getChildsCast<IPolygonZone>();
                AreZonesSeparated(childsZones);
                foreach (IPolygonZone childsZone in childsZones)
                {
                    AreChildZonesInParent(childsZone);
                }
            }
            catch (ZennoRenNotSupportedException exception)
            {
                // The message is shown and the faulty objects carried by the exception are
                // focused.
                CDialogRunner.show(() => System.Windows.MessageBox.Show(exception.Message, "Проверка модели", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation));
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", exception.FaultObjects);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Gives each direct apparatus child that can hold a substance a default substance when it
        /// has none, so the later substance steps have a value to work with.
        /// </summary>
        private void ValidateSubstancesIsNotNull()
        {
            var apps = _model.getFirstObject<IFactory>()
                ?.getDirectChildCast<IApparatesManager>()
                .getChildsCast<IObjectWithSetSubstance>();

            foreach (var app in apps)
            {
                // The pattern test is false when Substance is null, as well as when it is not an
                // ISubstance, so both cases get a default.
                if (app.Substance is ISubstance substance == false)
                    app.CreateDefaultSubstance();
            }
        }

        /// <summary>
        /// Проставляет вещество аппарата верхнего уровня во все его дочерние объекты,
        /// если вещество в них отличается
        /// </summary>
        private void ValidateSubstancesInApparateLines()
        {
            // Only enabled direct children of the apparatus manager are sources; their substance
            // is copied to all their substance-holding descendants.
            var topApparates = _model.getFirstObject<IFactory>()
                ?.getDirectChildCast<IApparatesManager>()
                .getChildsCast<IObjectWithSetSubstance>()
                .Where(app => app.IsEnabled);

            foreach (var apparate in topApparates)
            {
                // When the top substance is not burnable, sub is null, and every child whose
                // property holds a value is set to null.
                var sub = apparate.Substance as IBurnableSubstance;

                foreach (var child in apparate.GetAllChildsCast<IObjectWithSetSubstance>())
                {
                    // Children without a CDBFlammableSubstancesProperty are left alone, and the
                    // comparison is by reference, not by substance content.
                    var subProp = child.getProperty<CDBFlammableSubstancesProperty>();
                    if (subProp != null && subProp.getValue() != sub)
                    {
                        // The substance is set with change notification off, so the copy raises no
                        // change events.
                        child.IsChangeNotificationEnabled = false;
                        child.Substance = sub;
                        child.IsChangeNotificationEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Сравнивает свойства веществ проекта со значениями в базах данных
        /// и предлагает пользователю применить отличающиеся значения
        /// </summary>
        private bool CheckSubstancesDbProperties()
        {
            // Collects the distinct burnable substances of enabled direct apparatus children; the
            // set removes duplicates when several apparatus share one substance instance. It
            // returns true once every difference has been offered to the user.
            var substances = new HashSet<ISubstance>(
                                _model.getFirstObject<IFactory>()
                                ?.getDirectChildCast<IApparatesManager>()
                                .getChildsCast<IObjectWithSubstance>()
                                .Where(app => app.IsEnabled)
                                .Select(app => app.Substance)
                                .OfType<IBurnableSubstance>()
                                );

            if (!substances.Any())
                return true;

            // Two database files share one base path under the common application folder: the base
            // path plus ".db", and the base path plus "User.db", opened as the user database. Both
            // stay open for the whole loop and are closed at the end.
            string path = CCommonFunctions.getFullFileNameFromCommonApp(Path.Combine("db", "ZennoRen"));
            string pathDB = path + ".db";
            string pathUserDB = path + "User.db";

            var dbm = new DBManager { Path = pathDB };
            dbm.open();
            var dbmUser = new DBManager { Path = pathUserDB, IsUserDB = true };
            dbmUser.open();

            List<List<string>> rows = null;
            List<string> userColNames = null;
            List<List<string>> rowsUserDB = null;

            foreach (ISubstance substance in substances)
            {
                List<string> colNames = null;
                // The table is named after the substance's runtime type, and rows are fetched by
                // the substance's name.
                string table = substance.GetType().Name;
                dbm.CurrentTable = table;
                dbm.getAllData(out colNames, out rows, substance.SubstanceName);

                dbmUser.CurrentTable = table;
                dbmUser.getAllData(out userColNames, out rowsUserDB, substance.SubstanceName);

                var differences = new List<(string propDisplayName, DBCol col, double valueInProject, double valueInDB, List<double> valuesInUserDB)>();
                // User database rows are indexed with the same column index i as the main
                // database, so both tables must have the same column order.
                for (int i = 0; i < colNames.Count; i++)
                {
                    DBCol col = DBSubstancesCols.db_cols.Find(x => x.Name == colNames[i]);
                    // Text columns and columns not mapped to a property are not compared.
                    if (col is DBColText || col.PropertyName == "")
                        continue;

                    var prop = substance.getProperty(col.PropertyName);
                    int? iVal = (prop as CIntProperty)?.getValue();
                    double? dVal = (prop as CDoubleProperty)?.getValue();
                    // The project value comes from an int or a double property; any other kind
                    // gives NaN.
                    double valueInProject = iVal ?? dVal ?? double.NaN;

                    // Only the first matching row of the main database is used; no row or an
                    // unparsable cell gives NaN.
                    double valueInDB = rows.Count > 0 &&
                        CCommonFunctions.TryStrToDouble(rows[0][i], out double tryVal)
                            ? tryVal
                            : double.NaN;

                    // Each user database row gives one value, NaN where its cell does not parse.
                    List<double> valuesInUserDB = rowsUserDB.Select(row => CCommonFunctions.TryStrToDouble(row[i], out double val) ? val : double.NaN).ToList();
                    // A missing project value is reported only when some database has a number for
                    // that column.
                    if (double.IsNaN(valueInProject))
                    {
                        if (double.IsNaN(valueInDB) && valuesInUserDB.TrueForAll(item => double.IsNaN(item)))
                            continue;
                    }
                    else
                    {
                        // The number of decimals is read from the property's text form. For
                        // example, "12,35" becomes "12.35", the point is at 2 and the length is 5,
                        // so digits is 2; a database value of 12.349 rounds to 12.35 and counts as
                        // equal.
                        string projectValueString = prop.ToString().Replace(',', '.');
                        int digits = 0;
                        int pointPos = projectValueString.IndexOf('.');
                        if (pointPos > 0)
                        {
                            digits = projectValueString.Length - pointPos - 1;
                        }

                        double valueInProjectRounded = Math.Round(valueInProject, digits);

                        // A column is skipped when the main database matches, or any user row
                        // matches, or neither database has anything to offer.
                        if (this.isProjectValueEqualsDbValue(valueInProjectRounded, valueInDB, digits)
                            || valuesInUserDB.Any(item => this.isProjectValueEqualsDbValue(valueInProjectRounded, item, digits))
                            || (double.IsNaN(valueInDB) && !valuesInUserDB.Any()
                                ))
                            continue;
                    }

                    differences.Add((prop.DisplayName, col, valueInProject, valueInDB, valuesInUserDB));
                }

                // The dialog opens only when something differs; the lambda always returns true,
                // and false is the value passed as the alternative.
                if (differences.Any())
                CDialogRunner.ask(() =>
                {
                    var changesWindow = new SubstanceDbPropertiesDialog(substance.SubstanceName, differences);
                    if (changesWindow.ShowDialog().GetValueOrDefault())
                    {
                        // For each chosen column, a main database value is written into the
                        // substance. Otherwise the chosen user value is written to that column of
                        // every user row fetched for this substance, addressed by the row's first
                        // cell as ID.
                        foreach (var (selectedValueInDB, selectedValueInUserDB, col) in changesWindow.ResultToDo)
                        {
                            if (!Double.IsNaN(selectedValueInDB))
                            {
                                substance.setPropertyValue(col.PropertyName, selectedValueInDB);
                            }
                            else
                            {
                                foreach (var row in rowsUserDB)
                                {
                                    dbmUser.updateByID(row[0], new List<KeyValuePair<string, string>>
                                    { new KeyValuePair<string, string>(col.Name, selectedValueInUserDB.ToString()) });
                                }

                            }
                        }
                    }
                    return true;
                }, false);
            }

            dbm.close();
            dbmUser.close();

            return true;
        }


        /// <summary>
        /// Both values are compared at the same number of decimals; a NaN database value never
        /// matches.
        /// </summary>
        private bool isProjectValueEqualsDbValue(double projectValue, double dbValue, int digits)
        {
            return projectValue == Math.Round(dbValue, digits);
        }

        /// <summary>
        /// Apparatus checks run in this order: incidents exist, liquefied gas temperatures, gravity
        /// supply from pumps, pump pressures, placement inside the factory zone, then placement
        /// outside buildings. The pressure check asks the user itself, so its false return skips
        /// the message box.
        /// </summary>
        private bool IsApparatesCorrect()
        {
            bool result = true;
            try
            {
                var apparatesManager = _model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>();
                // All enabled descendants with a substance are taken, and at least one of them
                // must have an incident as a direct child.
                var enabledApparates = apparatesManager.GetAllChildsCast<IObjectWithSubstance>().Where(app => app.IsEnabled);
                if (!enabledApparates.SelectMany(app => app.getChildsCast<IIncident>()).Any())
                {
                    throw new ZennoRenNotSupportedException(zennoren.Properties.Resources.ThereIsNoIncidentsError
                        + ".\n" + zennoren.Properties.Resources.ItIsNeedToSetIncidents);
                }
                // Here the whole apparatus tree is scanned, unlike the single-object query.
                CheckLiquifiedGasTemperatureException(apparatesManager, true);
                CheckIsPipelinesSupplyMethodCorrect(apparatesManager);
                if (!IsPipelinesPressureCorrect(apparatesManager))
                {
                    return false;
                }

                // The factory zone is taken as the first one in the model, not from the zones
                // manager.
                var factoryZone = _model.getFirstObject<IFactoryZone>();
                CheckIsApparatesInFactoryZone(apparatesManager, factoryZone);
                CheckIsApparatesOutOfBuildings(enabledApparates, factoryZone);
            }
            catch (ZennoRenNotSupportedException exception)
            {
                CDialogRunner.show(() => System.Windows.MessageBox.Show(exception.Message, "Проверка модели", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation));
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", exception.FaultObjects);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Deletes without asking and with undo locked; the cursor is not changed afterwards.
        /// </summary>
        private static void DeleteDistribution(IPeopleZoneDistribution pzd)
        {
            CQuery deleuteResultsQuery = new CQuery((int)telrara.Data.CQueryType.DELETE_OBJECT);
            deleuteResultsQuery.setParameter("IsShowQueryDialog", false);
            deleuteResultsQuery.setParameter("IsChangeCursorAfterDeleting", false);
            deleuteResultsQuery.setParameter("Object", pzd);
            deleuteResultsQuery.setParameter("IsLockUndo", true);

            MessageBus.sendQuery(deleuteResultsQuery);
        }

        /// <summary>
        /// For each enabled group, the Qim values of sibling distributions must sum to more than
        /// zero and at most one at the top level. At nested levels a parent's Qim must not be below
        /// the sum of its children.
        /// </summary>
        private bool IsPeopleZoneDistributionsCorrect()
        {
            foreach (var group in _model.getFirstObject<IFactory>()
                .getDirectChildCast<IPeopleManager>()
                .getChildsCast<IPeopleGroup>()
                .Where(pg => pg.IsEnabled))
            {
                // For example, children with 0.3 and 0.4 under a parent with 0.5 sum to 0.7, so
                // the user is asked whether to raise the parent to 0.7. Children with 0.6 and 0.5
                // sum to 1.1, which is over 1 and is a hard error.
                bool CheckDistribution(IPeopleZoneDistribution peopleZoneDistribution)
                {
                    double s = 0;
                    foreach (var child in peopleZoneDistribution.getChildsCast<IPeopleZoneDistribution>())
                    {
                        // A failure in a nested level stops this level too, as the top-level call
                        // below does.
                        if (!CheckDistribution(child))
                            return false;
                        // The child's Qim is read after its own check, so a value raised one level
                        // down already counts here.
                        s += child.Qim;
                    }
                    if (s > peopleZoneDistribution.Qim)
                    {
                        if(s > 1)
                        {
                            CDialogRunner.show(() => System.Windows.MessageBox.Show(
                                string.Format(zennoren.Properties.Resources.PeoplePresentChildProbabilityError, peopleZoneDistribution.getName() ?? ""),
                                "Проверка модели. " + group.getName(),
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation));
                            MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", group);
                            return false;
                        }
                        var dialogResult = CDialogRunner.ask(() => System.Windows.MessageBox.Show(
                            string.Format(zennoren.Properties.Resources.PeoplePresentChildProbabilityError, peopleZoneDistribution.getName())
                            + "\n" + zennoren.Properties.Resources.PeoplePresentChildProbabilityQuestion,
                            "Проверка модели. " + group.getName(),
                            System.Windows.MessageBoxButton.YesNo,
                            System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes, true);
                        // Yes raises the parent to the children's sum; No focuses the group and
                        // fails the check.
                        if (dialogResult)
                            peopleZoneDistribution.Qim = s;
                        else
                        {
                            MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", group);
                            return false;
                        }
                    }
                    return true;
                }

                double probabilitySum = 0;
                foreach (var peopleZoneDistribution in group.getChildsCast<IPeopleZoneDistribution>())
                {
                    if (!CheckDistribution(peopleZoneDistribution))
                    {
                        return false;
                    }
                    probabilitySum += peopleZoneDistribution.Qim;
                }

                // For example, top-level values of 0.6 and 0.5 sum to 1.1 and fail, and a group
                // whose values are all zero fails too.
                if (probabilitySum > 1)
                {
                    CDialogRunner.show(() => System.Windows.MessageBox.Show(
                        string.Format(zennoren.Properties.Resources.PeoplePresentProbabilityError, group.getName()),
                        "Проверка модели",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation));
                    MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", group);
                    return false;
                }
                else if (probabilitySum == 0)
                {
                    CDialogRunner.show(() => System.Windows.MessageBox.Show(
                        string.Format(zennoren.Properties.Resources.PeoplePresentProbabilityIsZeroError, group.getName()),
                        "Проверка модели",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation));
                    MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", group);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lists every industrial building that has people present (Qim above zero in any
        /// distribution at any depth, from all groups, enabled or not) but a potential risk of 0.
        /// The user may continue anyway; only a No answer returns false.
        /// </summary>
        private bool IsPotentialRiskInBuildingsCorrect()
        {
            var peopleGroups = _model.getFirstObject<IFactory>()
                .getDirectChildCast<IPeopleManager>()
                .getChildsCast<IPeopleGroup>();

            // The set reports each building once, even when several distributions point to it.
            HashSet<IIndustrialBuilding> zonesWhere0 = new();
            foreach (var peopleGroup in peopleGroups)
            {
                foreach (var pd in peopleGroup.GetAllChildsCast<IPeopleZoneDistribution>())
                {
                    if (pd.LinkedZone is IIndustrialBuilding ib && pd.Qim > 0 && ib.PotentialRiskInBuilding == 0)
                    {
                        zonesWhere0.Add(ib);
                    }
                }
            }
            if (zonesWhere0.Count > 0)
            {
                string resultMessage = "Не указано значение потенциального риска в здании (зданиях), где присутствуют люди:" + Environment.NewLine + "- ";
                // Names are sorted with ZennoRenObjectComparer, so the list order does not depend
                // on set order.
                IEnumerable<string> namesEnumerable = zonesWhere0.OrderBy(x => x, new ZennoRenObjectComparer()).Select(x => x.Name);
                if (!CDialogRunner.ask(() => System.Windows.MessageBox.Show(resultMessage + string.Join(";" + Environment.NewLine + "- ", namesEnumerable) + "." + Environment.NewLine + "Продолжить?",
                    "Проверка модели",
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Exclamation) != System.Windows.MessageBoxResult.No, true))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Zones are compared only with siblings in the same list; each zone's children are then
        /// checked as their own group, recursively.
        /// </summary>
        private void AreZonesSeparated(IEnumerable<IPolygonZone> zones)
        {
            foreach (IPolygonZone zone in zones)
            {
                AreZoneSeparated(zone, zones);
            }
            foreach (IPolygonZone zone in zones)
            {
                AreZonesSeparated(zone.getChildsCast<IPolygonZone>());
            }
        }

        /// <summary>
        /// Throws when the zone's edges cross any other zone in the list, or when any of its
        /// vertices is not outside another zone. A zone wholly inside another is caught when the
        /// inner zone is tested, because the outer loop tests every zone in turn.
        /// </summary>
        private void AreZoneSeparated(IPolygonZone zone, IEnumerable<IPolygonZone> zones)
        {
            void ThrowException(IZone zone1, IZone zone2)
            {
                throw new ZennoRenNotSupportedException(String.Format(zennoren.Properties.Resources.ZonesNotSeparatedError, zone1.getName(), zone2.getName()),
                    zone1, zone2);
            }
            // Edges form a closed ring starting from the last vertex: vertices A, B, C give C-A,
            // A-B and B-C, and repeated consecutive points add no zero-length edge.
            List<Segment2D> segments = new List<Segment2D>();
            Point3D prev = zone.Vertices.Last();
            foreach (Point3D vertice in zone.Vertices)
            {
                if (prev != vertice)
                    segments.Add(new Segment2D(prev, vertice));
                prev = vertice;
            }

            foreach (IPolygonZone localZone in zones)
            {
                if (zone == localZone)
                    continue;
                Polygon2D poly = localZone.Polygon;
                // The other polygon's bounding rectangle is refreshed before the intersection and
                // point tests.
                poly.UpdateBoundingRect();
                foreach (Segment2D seg in segments)
                {
                    if (poly.Intersect(seg))
                    {
                        ThrowException(zone, localZone);
                    }
                }
                foreach (Point3D vertice in zone.Vertices)
                {
                    // Any status other than Outside, with tolerance 0.1, counts as overlap.
                    if (poly.IsPointInside(vertice, 0.1) != pointStatusType.Outside)
                    {
                        ThrowException(zone, localZone);
                    }
                }
            }
        }

        /// <summary>
        /// Walks down the polygon zone tree and checks every child zone against its direct parent;
        /// non-polygon children are checked but not descended into.
        /// </summary>
        private void AreChildZonesInParent(IPolygonZone parentZone)
        {
            foreach (var childZone in parentZone.getChildsCast<IZone>())
            {
                AreChildZoneInParent(childZone, parentZone);
                if (childZone is IPolygonZone childPolygonZone)
                {
                    AreChildZonesInParent(childPolygonZone);
                }
            }
        }

        /// <summary>
        /// Polyline zones are checked by their vertices and point zones by their location; other
        /// zone kinds pass. A point counts as inside unless IsPointInside reports Outside with
        /// tolerance 0.1.
        /// </summary>
        private void AreChildZoneInParent(IZone childZone, IPolygonZone parentZone)
        {
            List<Point3D> points = null;
            if (childZone is IPolylineObject polylineZone)
            {
                points = polylineZone.Vertices;
            }
            else if (childZone is IPointObject pointZone)
            {
                points = new List<Point3D> { (pointZone).Location };
            }
            if (points != null)
            {
                foreach (Point3D point in points)
                {
                    if (parentZone.Polygon.IsPointInside(point, 0.1) == pointStatusType.Outside)
                    {
                        throw new ZennoRenNotSupportedException(String.Format(zennoren.Properties.Resources.ZoneIsNotInParentError,
                                                                                childZone.getName(),
                                                                                parentZone.getName()),
                                                                                childZone, parentZone);
                    }
                }
            }
        }

        /// <summary>
        /// Every graphic object under the apparatus manager, at any depth and enabled or not, must
        /// lie inside the factory zone; the bounding rectangle is refreshed once before all the
        /// point tests.
        /// </summary>
        private void CheckIsApparatesInFactoryZone(IApparatesManager apparatesManager, IFactoryZone factoryZone)
        {
            factoryZone.Polygon.UpdateBoundingRect();
            apparatesManager.getChildsCast<IGraphicObject>().ForEach((a) => CheckApparateRecursive(a, factoryZone));
        }

        private void CheckApparateRecursive(IGraphicObject apparate, IFactoryZone factoryZone)
        {
            CheckApparate(apparate, factoryZone);
            apparate.getChildsCast<IGraphicObject>().ForEach((a) => CheckApparateRecursive(a, factoryZone));
        }

        /// <summary>
        /// Stricter than the zone check: every point must be strictly inside, so a point on the
        /// border fails. Graphic objects that are neither points nor polylines pass.
        /// </summary>
        private void CheckApparate(IGraphicObject apparate, IPolygonZone factoryZone)
        {
            if ((apparate is IPointObject pointapp && factoryZone.Polygon.IsPointInside(pointapp.Location, 0.1) != pointStatusType.Internally)
                || (apparate is IPolylineObject polylineapp && polylineapp.Vertices.Any(v => factoryZone.Polygon.IsPointInside(v, 0.1) != pointStatusType.Internally)))
            {
                throw new ZennoRenNotSupportedException(string.Format(zennoren.Properties.Resources.ApparateIsOutOfZoneError, apparate.getName()),
                    apparate, factoryZone);
            }
        }

        /// <summary>
        /// Enabled apparatus may not have any point strictly inside a building anywhere under the
        /// factory zone; points on a building's border are allowed. The first hit throws.
        /// </summary>
        private void CheckIsApparatesOutOfBuildings(IEnumerable<IObjectWithSubstance> enabledApparates, IFactoryZone factoryZone)
        {
            var buildings = factoryZone.GetAllChildsCast<IIndustrialBuilding>();
            buildings.ForEach(b => b.Polygon.UpdateBoundingRect());
            // The dictionary maps each polygon back to its building, so the error can name the
            // building and focus it.
            var buildingsPolygons = buildings.ToDictionary(b => b.Polygon, b => b);
            foreach (IObjectWithSubstance app in enabledApparates)
            {
                foreach (var polygon in buildingsPolygons)
                {
                    if ((app is IPointObject pointapp && polygon.Key.IsPointInside(pointapp.Location, 0.1) == pointStatusType.Internally)
                        || (app is IPolylineObject polylineapp && polylineapp.Vertices.Any(v => polygon.Key.IsPointInside(v, 0.1) == pointStatusType.Internally)))
                    {
                        throw new ZennoRenNotSupportedException(string.Format(zennoren.Properties.Resources.ApparateIsInsideBuildingError, app.Name, polygon.Value.Name),
                            app, polygon.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every liquefied-gas apparatus or main whose temperature t, plus 273, is above
        /// the gas's Tc, then throws once with all of them listed. With withChilds set, it also
        /// descends into enabled deactivatable children.
        /// </summary>
        private void CheckLiquifiedGasTemperatureException(IObject root, bool withChilds)
        {
            if (root is null)
                return;
            var incorrectApparates = new HashSet<IObject>();
            var incorrectApparatesMsgs = new List<string>();

            void AddApparateIfIncorrect(IObject obj)
            {
                if (obj is ITechApparateGas tAG && tAG.GasState == EGasState.Liquified && (tAG.t + 273) > tAG.Gas.Tc)
                {
                    AddIncorrectApparate(tAG, tAG.Gas);
                }
                else if (obj is IMagistralGas mG && mG.GasState == EGasState.Liquified && (mG.t + 273) > mG.Gas.Tc)
                {
                    AddIncorrectApparate(mG, mG.Gas);
                }
                if (withChilds)
                {
                    foreach (var deactivatableObject in obj.getChildsCast<IDeactivatableObject>().Where(o => o.IsEnabled))
                    {
                        AddApparateIfIncorrect(deactivatableObject);
                    }
                }
            }

            void AddIncorrectApparate(IObject incorrectApp, IGas gas)
            {
                string t = incorrectApp.Str("t");
                // The message shows Tc minus 273 with at most one decimal; for Tc 369 and t 100,
                // 373 is above 369, so the line reads "tкр. = 96°C".
                string tc = (gas.Tc - 273).ToString("0.#");
                incorrectApparatesMsgs.Add($"{incorrectApp.Name}: t = {t}°C; {gas.SubstanceName}: tкр. = {tc}°C");
                incorrectApparates.Add(incorrectApp);
            }

            AddApparateIfIncorrect(root);

            if (incorrectApparates.Any())
            {
                throw new ZennoRenNotSupportedException("Газ не может находиться в сжиженном состоянии при температуре выше критической. Измените параметры."
                + System.Environment.NewLine + string.Join(";" + System.Environment.NewLine, incorrectApparatesMsgs),
                    incorrectApparates.ToArray());
            }
        }

        /// <summary>
        /// Climbs past pipeline ancestors to the first ancestor that is not a pipeline, and returns
        /// it when it is of type T. For a pump holding a pipeline that holds another pipeline, the
        /// inner pipeline resolves to the pump.
        /// </summary>
        private static bool TryGetInsertingPumper<T>(IPipeline pipeline, out T pumper) where T : IPumper
        {
            pumper = default;
            var parent = pipeline.getParent();
            while (parent is IPipeline)
            {
                parent = parent.getParent();
            }
            if (parent is T po)
            {
                pumper = po;
            }
            return pumper is not null;
        }

        /// <summary>
        /// Проверка трубопроводов на заполнение насосами неверным способом подачи
        /// </summary>
        private void CheckIsPipelinesSupplyMethodCorrect(IApparatesManager apparatesManager)
        {
            var notValidApparates = apparatesManager
                 .GetAllChildsCast<IPipelineLiquid>()
                 .Where(p => p.IsEnabled && p.SupplyMethod == ESupplyMethod.ByGravity);

            List<IPipelineLiquid> pipelinesPumperSupplyMethodIsNotCorrect = new();
            foreach (var pipeline in notValidApparates)
            {
                var inserter = pipeline.Inlet;
                while (inserter is IPipeline p)
                {
                    inserter = p.Inlet;
                }
                if (inserter is IPumper)
                {
                    pipelinesPumperSupplyMethodIsNotCorrect.Add(pipeline);
                }
            }

            if (pipelinesPumperSupplyMethodIsNotCorrect.Any())
            {
                string message = "У трубопроводов, отходящих от насоса, способ подачи жидкости указан \"самотеком\". Измените параметры."
                     + System.Environment.NewLine + string.Join(";" + System.Environment.NewLine, pipelinesPumperSupplyMethodIsNotCorrect.Select(app => app.getName()));
                IObject[] faultObjects = pipelinesPumperSupplyMethodIsNotCorrect.ToArray();
                throw new ZennoRenNotSupportedException(message, faultObjects);
            }
        }

        /// <summary>
        /// Проверка соответствия давления в трубопроводах давлению подающих насосов (компрессоров)
        /// </summary>
        /// <returns>Возвращает false, если пользователь отказался продолжить при несоответствии давлений</returns>
        private bool IsPipelinesPressureCorrect(IApparatesManager apparatesManager)
        {
            var pipelinesPumperPressureIsNotAgreed = new List<(IPipeline pipeline, IPumper pump)>();

            foreach (var pipeline in apparatesManager
                .GetAllChildsCast<IPipelineLiquid>()
                .Where(p => p.IsEnabled && p.SupplyMethod == ESupplyMethod.ByPressure))
            {
                if (TryGetInsertingPumper<IPumperLiquid>(pipeline, out var insertedPumper))
                {
                    if (insertedPumper.dP != pipeline.dP)
                        pipelinesPumperPressureIsNotAgreed.Add((pipeline, insertedPumper));
                }
            }

            foreach (var pipeline in apparatesManager.GetAllChildsCast<IPipelineGas>().Where(p => p.IsEnabled))
            {
                if (TryGetInsertingPumper<IPumperGas>(pipeline, out var insertedPumper))
                {
                    if (insertedPumper.P != pipeline.P)
                        pipelinesPumperPressureIsNotAgreed.Add((pipeline, insertedPumper));
                }
            }

            if (pipelinesPumperPressureIsNotAgreed.Any())
            {
                string message = "Давление в трубопроводе не соответствует давлению насоса (компрессора):" + System.Environment.NewLine;
                // Mismatches are listed one line per pump, with all of that pump's pipelines named
                // on the same line.
                foreach (var group in pipelinesPumperPressureIsNotAgreed.GroupBy(item => item.pump))
                {
                    message += group.Key.Name + " - " + string.Join(", ", group.Select(g => g.pipeline.Name)) + System.Environment.NewLine;
                }
                message += "Продолжить?";
                // Only an explicit No stops the check; the dialog's other outcomes let the model
                // check continue.
                if (!CDialogRunner.ask(() => System.Windows.MessageBox.Show(message, "Проверка модели",
                        System.Windows.MessageBoxButton.YesNo,
                        System.Windows.MessageBoxImage.Exclamation) != System.Windows.MessageBoxResult.No, true))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Runs the temperature check for the one query object and reports any problem to the user;
        /// the caller gets no result back.
        /// </summary>
        private void ValidateLiquifiedGasTemperature(IObject root, bool withChilds)
        {
            if (root is null)
                return;
            try
            {
                CheckLiquifiedGasTemperatureException(root, withChilds);
            }
            catch (ZennoRenNotSupportedException exception)
            {
                CDialogRunner.show(() => System.Windows.MessageBox.Show(exception.Message, "Проверка модели", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation));
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", exception.FaultObjects);
            }
        }

        /// <summary>
        /// Checks a newly created object against its surroundings: a civilian polygon zone against
        /// the top-level zones, and an industrial polygon zone against its MainObject parent and
        /// all other industrial polygon zones as one flat list. An apparatus must lie strictly
        /// inside MainObject. Errors are shown, not returned.
        /// </summary>
        private void ValideteAfterCreateObject(IQuery query)
        {
            try
            {
                var obj = query.getParameter<IObject>("Object");
                var mainObject = query.getParameter<IPolygonZone>("MainObject");
                if (obj is ICivilianPolygonZone)
                {
                    AreZonesSeparated(_model.getFirstObject<IFactory>()?.getDirectChildCast<IZonesManager>().getChildsCast<IPolygonZone>());
                }
                else if (mainObject is not null && obj is IIndustrialPolygonZone)
                {
                    AreChildZoneInParent(obj as IZone, mainObject);
                    var childrenFactoryZones = _model.getFirstObject<IFactory>()?.getDirectChildCast<IZonesManager>();
                    List<IIndustrialPolygonZone> realChildrenFactoryZones = new List<IIndustrialPolygonZone>();
                    // The filter leaves mainObject out of the collected zones, so the new zone is
                    // not compared with its own parent.
                    childrenFactoryZones.getAllChildsCast<IIndustrialPolygonZone>(realChildrenFactoryZones, x => x != mainObject);
                    AreZonesSeparated(realChildrenFactoryZones);
                }
                else if (mainObject is not null && obj is IGraphicObject apparate)
                {
                    mainObject.Polygon.UpdateBoundingRect();
                    CheckApparate(apparate, mainObject);
                }

                // This is a separate test, not part of the chain above, so a factory zone is
                // checked here whatever happened earlier: against the top-level civilian zones,
                // for child containment, and for holding all apparatus.
                if (obj is IFactoryZone factoryZone)
                {
                    var childrenFactoryZones = _model.getFirstObject<IFactory>()?
                        .getDirectChildCast<IZonesManager>()
                        .getChildsCast<ICivilianPolygonZone>()
                        .Cast<IPolygonZone>();

                    var dbFactoryZone = factoryZone;
                    AreZonesSeparated(childrenFactoryZones.Concat(new IFactoryZone[] { dbFactoryZone }));
                    AreChildZonesInParent(dbFactoryZone);
                    CheckIsApparatesInFactoryZone(_model.getFirstObject<IFactory>()?.getDirectChildCast<IApparatesManager>(), dbFactoryZone);
                }
            }
            catch (ZennoRenNotSupportedException exception)
            {
                CDialogRunner.show(() => System.Windows.MessageBox.Show(exception.Message, "Проверка модели", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation));
                MessageBus.sendQuery((int)zennoren.Info.ZennoRenQueryCode.FOCUS_OBJECT, "Object", exception.FaultObjects);
            }
        }

        /// <summary>
        /// Makes sure a map territory manager exists, creating one under the factory when the model
        /// has none; without a factory nothing is done.
        /// </summary>
        private void checkDefaultObjects(IQuery query)
        {
            IFactory factory = _model.getFirstObject<IFactory>();
            if (factory is null) return;

            IMapTerritoryManager mapTerritoryManager = _model.getFirstObject<IMapTerritoryManager>();
            if (mapTerritoryManager is null)
            {
                CQuery createMapTerritoryManagerQuery = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT, "ClassName", "CMapTerritoryManager");
                MessageBus.sendQuery(createMapTerritoryManagerQuery);
                mapTerritoryManager = createMapTerritoryManagerQuery.getParameter<IMapTerritoryManager>("Object", null);
                if (mapTerritoryManager is not null)
                {
                    // Notification is switched off while the new manager is attached to the
                    // factory.
                    mapTerritoryManager.IsChangeNotificationEnabled = false;
                    mapTerritoryManager.setParent(factory);
                    mapTerritoryManager.IsChangeNotificationEnabled = true;
                }
            }
        }
    }
}
