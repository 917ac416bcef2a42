/*
 * Modal substance picker built around the same dlgDB control, showing one or more tables merged by
 * loadDBAsOne. show_dialog sets the database paths and editor mode, then clears and re-adds the
 * table names. It loads the data, scrolls to the given substance and blocks in ShowDialog. When
 * the user confirms, it asks the message bus to CREATE_OBJECT of the class named by
 * dlgDB.CurrentTable. It then copies each recognised column of the selected row into that object
 * under the model's property name.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using telrara.Objects;
using zennoren.Objects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;


namespace BDConvertorForZennoRen.DBManager
{
    /// <summary>
    /// Логика взаимодействия для DBManagerWindow.xaml
    /// </summary>
    public partial class DBManagerWindow : Window
    {
        /// <summary>
        /// Same setup as DBManagerSingleWindow, except that the on-top request is sent from
        /// Window_Loaded instead of right after construction.
        /// </summary>
        public DBManagerWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.DataContext = this;
            dlgDB.OwnerWindow = this;
        }

        /// <summary>
        /// Runs once the window is loaded, that is after ShowDialog has started, so the message bus
        /// receives a window that is already being shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MessageBus.sendQuery((int)telrara.Data.CQueryType.SET_WINDOW_TO_MENU_ON_TOP, "Window", this);
        }

        /// <summary>
        /// Column-name/value pairs of the row chosen in dlgDB; show_dialog reads them after the
        /// dialog has closed.
        /// </summary>
        public List<KeyValuePair<string, string>> getSelected()
        {
            return dlgDB.getSelected();
        }

        public void setDBPath(string db_path)
        {
            dlgDB.DBPath = db_path;
        }

        public void setDBUserPath(string db_user_path)
        {
            dlgDB.DBUserPath = db_user_path;
        }

        public void setTable(string table_name)
        {
            dlgDB.CurrentTable = table_name;
        }

        /// <summary>
        /// With false, the Select button is shown and the editor grid and table selector are
        /// hidden; with true, the control keeps the visibility set in its XAML.
        /// </summary>
        public void setIsEditor(bool is_editor)
        {
            if (!is_editor)
            {
                dlgDB.btnSelect.Visibility = Visibility.Visible;

                dlgDB.gridEditor.Visibility = Visibility.Collapsed;
                dlgDB.panelSelectTable.Visibility = Visibility.Collapsed;

            }
            else
            {

            }
        }

        /// <summary>
        /// The sub-type filter panel appears as soon as any table whose name contains "Gas" or
        /// "Liquid" is added, for example "CMixtureLiquid". Adding other tables afterwards does not
        /// hide it; only clearTables does.
        /// </summary>
        public void addTable(string table_name)
        {
            dlgDB.addTableName(table_name);

            if (table_name.Contains("Gas") || table_name.Contains("Liquid"))
            {
                dlgDB.panelFilterSubType.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Empties the table list and hides both panels, so after the tables are re-added the
        /// panels reflect only the tables passed to show_dialog.
        /// </summary>
        public void clearTables()
        {
            dlgDB.cbDB.Items.Clear();
            dlgDB.panelSelectTable.Visibility = Visibility.Collapsed;
            dlgDB.panelFilterSubType.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Показ диалога списка Вещества. При выборе Вещества, оно записывается в 
        /// исходящие параметры. Вернется true/false , если закрыли крестиком
        /// </summary>
        /// <param name="tables">Вставляем список таблиц для отображения</param>
        /// <param name="substance_result">p_Out Selected substance</param>
        /// <returns>true if selected</returns>
        /// 
        //Вернёт true, если выбрали, иначе false
        public static bool show_dialog(List<string> tables, string table_name, string substance_name, out ISubstance substance_result)
        {
            //Предустановки
            bool result = false;
            // With is_editor true, setIsEditor below changes no visibility, so the editor parts
            // keep their XAML state.
            bool is_editor = true;
            substance_result = null;


            //Инициализация
            var window = new DBManagerWindow();
            string db_path = CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRen.db");
            string db_user_path = CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRenUser.db");
            window.setDBPath(db_path);
            window.setDBUserPath(db_user_path);
            window.setIsEditor(is_editor);
            window.clearTables();




            //Загрузка таблиц
            bool was_loaded = false;
            // There is no try/catch in show_dialog, so a null tables list or an exception from
            // dlgDB reaches the caller.
            foreach (string table in tables)
            {
                window.addTable(table);


                //Корректность - если диалог вызван с одной таблицей, как раньше, перелючение не нужно
                if (!was_loaded && table == table_name)
                {
                    was_loaded = true;
                }
            }

            // CurrentSubstance is set before loadDBAsOne, and scrolling to it happens only when a
            // name was given.
            window.dlgDB.CurrentSubstance = substance_name;
            window.dlgDB.loadDBAsOne();
            if(!string.IsNullOrEmpty(substance_name))
            {
                window.dlgDB.ScrollToItemByName(substance_name);
            }



            //Показ диалога
            bool? isShown = window.ShowDialog();
            // The selection is read whether or not the user confirmed, but it is used only on the
            // true branch.
            var select = window.getSelected();

            //Обработка события показа
            if (isShown == true)
            {
                // The result is true whenever the dialog was confirmed, even if select is null or
                // no object is created. Callers must therefore test substance_result for null as
                // well.
                result = true;

                if (select != null)
                {
                    // CREATE_OBJECT asks for a new model object of the class named by the selected
                    // table. If no object comes back, the result is null while the return value is
                    // still true.
                    var query = new CQuery((int)telrara.Data.CQueryType.CREATE_OBJECT);
                    // The class name is the table currently chosen in dlgDB, such as
                    // "CSingleLiquid", one of the table names CZennoRenDBSQLITE creates.
                    query.setParameter("ClassName", window.dlgDB.CurrentTable);
                    MessageBus.sendQuery(query);
                    substance_result = query.getParameter<ISubstance>("Object");

                    if (substance_result != null)
                    {
                        // Keys are database column names, and each recognised one sets a model
                        // property, passing the value as a string; for example, "BoilingPoint_C"
                        // with value "80" sets "Tkip" to "80". Keys that no case names, such as
                        // ID, are skipped. If a key appears twice, the later pair's value is the
                        // one left on the object.
                        foreach (var pair in select)
                        {
                            string value = pair.Key;
                            switch (value)
                            {
                                case "Name":
                                    substance_result.setPropertyValue("SubstanceName", pair.Value);
                                    break;
                                case "Description":
                                    substance_result.setPropertyValue("Description", pair.Value);
                                    break;
                                case ("LowerHeatingValue_MJ_per_kg"):
                                    substance_result.setPropertyValue("H", pair.Value);
                                    break;
                                case ("CriticalDensityOfTheIncidentRadiantFlux_kW_dot_m__2"):
                                    substance_result.setPropertyValue("q", pair.Value);
                                    break;
                                case ("FlashPoint_C"):
                                    substance_result.setPropertyValue("Tvsp", pair.Value);
                                    break;
                                case ("BoilingPoint_C"):
                                    substance_result.setPropertyValue("Tkip", pair.Value);
                                    break;
                                case ("MaximumExplosionPressure_kPa"):
                                    substance_result.setPropertyValue("Pmax", pair.Value);
                                    break;
                                case ("NKPR_percent_of_volume"):
                                    substance_result.setPropertyValue("Clow", pair.Value);

                                    break;
                                case ("Coefficient_beta_StoichiometricCoefficientOfOxygenInTheCombustionReaction"):
                                    substance_result.setPropertyValue("beta", pair.Value);
                                    break;
                                case ("CorrectBeta"):
                                    substance_result.setPropertyValue("CorrectBeta", pair.Value);
                                    break;
                                case ("ConstantAntoine_Ca"):
                                    substance_result.setPropertyValue("Ca", pair.Value);
                                    break;
                                case ("MassBurningRate_kg_per_m2_per_s"):
                                    substance_result.setPropertyValue("psi", pair.Value);
                                    break;
                                case ("NKPV_g_per_m3"):
                                    substance_result.setPropertyValue("nkpv", pair.Value);
                                    break;
                                case ("SensitivityClass"):
                                    substance_result.setPropertyValue("SensitivityClass", pair.Value);
                                    break;

                                // Liquefied-gas columns go to SUG_-prefixed properties, kept apart
                                // from Tkip and Ro_liquid, which come from BoilingPoint_C and
                                // Density_kg_per_m3.
                                case ("BoilingPointLiquefiedGas_C"):
                                    substance_result.setPropertyValue("SUG_Tkip", pair.Value);
                                    break;
                                case ("DensityLiquefiedGas_kg_per_m3"):
                                    substance_result.setPropertyValue("SUG_Ro_liquid", pair.Value);
                                    break;
                                case ("MolarHeatOfVaporization_J_per_mol"):
                                    substance_result.setPropertyValue("SUG_L_Jpermol", pair.Value);
                                    break;

                                case ("ConstantAntoine_A"):
                                    substance_result.setPropertyValue("A", pair.Value);
                                    break;
                                case ("ConstantAntoine_B"):
                                    substance_result.setPropertyValue("B", pair.Value);
                                    break;


                                case ("MolarMass_kg_per_kmol"):
                                    substance_result.setPropertyValue("Mmolar", pair.Value);
                                    break;
                                case ("CriticalPressure_MPa"):
                                    substance_result.setPropertyValue("Pc", pair.Value);
                                    break;
                                case ("CriticalTemperature_K"):
                                    substance_result.setPropertyValue("Tc", pair.Value);
                                    break;
                                case ("HeatCapacityOfLiquid_J_per_kgK"):
                                    substance_result.setPropertyValue("Cp_liquid", pair.Value);
                                    break;
                                case ("Density_kg_per_m3"):
                                    substance_result.setPropertyValue("Ro_liquid", pair.Value);
                                    break;
                                case ("DustRo_g_per_m3"):
                                    substance_result.setPropertyValue("DustRo", pair.Value);
                                    break;
                            }

                        }
                    }



                }
            }

            return result;
        }
        

        /// <summary>
        /// Escape closes without a true DialogResult, so show_dialog returns false and leaves
        /// substance_result null.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }
}
