/*
 * Shows the tables of a SQLite substance base as tabs of a grid and turns the row the user picks
 * into a program object. Each tab's x:Name is used both as the table name in the query and as the
 * class name sent to the message bus, so the two must match. The host window assigns OwnerWindow
 * and calls refresh on load. OK then fills Result, either a preset object or a newly created one,
 * copies row values onto its properties by name, and closes the host with a DialogResult.
 */
using telrara.Buses;
using telrara.Objects;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SQLite;

namespace zennoren.Controls.Dialogs
{
	/// <summary>
	/// Логика взаимодействия для DBFlammableSubstancesDialog.xaml
	/// </summary>
	public partial class DBFlammableSubstancesDialog : UserControl
	{
		public DBFlammableSubstancesDialog()
		{
			InitializeComponent();
            Result = null;
            // This runs before the host assigns OwnerWindow, so the first load ignores DBFilePath
            // and reads the default base. The host's Window_Loaded reloads once DBFilePath can
            // apply.
            refresh();
		}

        /// <summary>
        /// Fills the grid with the rows of the table that the selected tab names (its x:Name), read
        /// from the host window's DBFilePath, else from the substance base; each column goes to the
        /// Customer property of its name. A missing file or table leaves the grid empty.
        /// </summary>
        public void refresh()
        {
            // With no tab selected nothing is read, and the grid is given an empty list.
            var tab = tabControl?.SelectedItem as TabItem;
            var rows = new System.Collections.Generic.List<Customer>();
            // OwnerWindow is null until the host sets it, and a host of any other window type
            // yields no path. In both cases the path falls back to the bundled base.
            var path = (OwnerWindow as DBFlammableSubstancesDialogWindow)?.DBFilePath;
            if (string.IsNullOrEmpty(path))
                path = telrara.Common.CCommonFunctions.getFullFileNameFromCommonApp(@"db\ZennoRen.db");
            if (tab != null && System.IO.File.Exists(path))
            {
                try
                {
                    using (var connection = new SQLiteConnection("Data Source=" + path + ";Read Only=True"))
                    {
                        connection.Open();
                        // The table name is wrapped in square brackets so names with spaces or
                        // reserved words still parse as identifiers.
                        using (var command = new SQLiteCommand("select * from [" + tab.Name + "]", connection))
                        using (var reader = command.ExecuteReader())
                            while (reader.Read())
                            {
                                var row = new Customer();
                                for (int i = 0; i < reader.FieldCount; i++)
                                    typeof(Customer).GetProperty(reader.GetName(i))?.SetValue(row, Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
                                rows.Add(row);
                            }
                    }
                }
                catch (SQLiteException)
                {
                }
            }
            dataGrid.ItemsSource = rows;
        }

		/// <summary>
		/// Returns the first column whose header text equals name, compared ordinally and
		/// case-sensitively, or null when none matches.
		/// </summary>
		DataGridColumn getColumnByName(DataGrid dataGrid, string name)
		{
			foreach (var c in dataGrid.Columns.ToArray())
			{
				if (c.Header.ToString() == name)
					return c;
			}

			return null;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Asks the message bus to create an object of the named class. The query carries ClassName
		/// in and reads Object back, returning null when no handler set it.
		/// </summary>
		IObject createObjectByClassName(string className)
		{
			var query01 = new telrara.Executors.CQuery(
				(int)telrara.Data.CQueryType.CREATE_OBJECT);
			query01.setParameter("ClassName", className);
			telrara.Buses.MessageBus.sendQuery(query01);
			return query01.getParameter<IObject>("Object", null);
		}

        /// <summary>
        /// Does nothing unless both a tab and a row are selected, so a click with no selection
        /// leaves the dialog open.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var window = this.OwnerWindow;

            if (tabControl.SelectedItem != null)
            {
                var Customer = dataGrid.SelectedItem as Customer;

                if (Customer != null)
                {
                    // A Result preset through the host's setObject is filled in place. A new
                    // object is created from the selected tab's name only when none was preset.
                    if (Result == null)
                        Result = createObjectByClassName((tabControl.SelectedItem as TabItem).Name);

                    if (Result != null)
                    {
                        var className = Result.GetType().Name;

                        // Values are copied by property name. A property with no case here keeps
                        // its current value, and a Customer field the table lacked passes null to
                        // setValue.
                        foreach (var prop in Result.getProperties())
                        {
                            switch (prop.Name)
                            {
                                case "Name":
                                    prop.setValue(Customer.Name);
                                    break;

                                case "Pmax":
                                    prop.setValue(Customer.MaximumExplosionPressure_kPa);
                                    break;

                                case "Clow":
                                    prop.setValue(Customer.NKPR_percent_of_volume);
                                    break;

                                case "Mmolar":
                                    prop.setValue(Customer.MolarMass_kg_per_kmol);
                                    break;

                                case "q":
                                    prop.setValue(Customer.CriticalDensityOfTheIncidentRadiantFlux_kW_dot_m__2);
                                    break;

                                case "H":
                                    prop.setValue(Customer.LowerHeatingValue_MJ_per_kg);
                                    break;

                                case "DustRo":
                                    prop.setValue(Customer.DustRo_g_per_m3);
                                    break;
                                    
                                case "Ro_liquid":
                                    prop.setValue(Customer.Density_kg_per_m3);
                                    break;

                                case "Tvsp":
                                    prop.setValue(Customer.FlashPoint_C);
                                    break;

                                case "Cp_liquid":
                                    prop.setValue(Customer.HeatCapacityOfLiquid_J_per_kgK);
                                    break;
                                                                

                                case "Tkip":
                                    prop.setValue(Customer.BoilingPoint_C);
                                    break;

                                case "A":
                                    prop.setValue(Customer.ConstantAntoine_A);
                                    break;

                                case "B":
                                    prop.setValue(Customer.ConstantAntoine_B);
                                    break;

                                case "Ca":
                                    prop.setValue(Customer.ConstantAntoine_Ca);
                                    break;

                                case "beta":
                                    prop.setValue(Customer.Coefficient_beta_StoichiometricCoefficientOfOxygenInTheCombustionReaction);
                                    break;

                                case "Description":
                                    prop.setValue(Customer.Name);
                                    break;

                                case "SensitivityClass":
                                    prop.setValue(Customer.SensitivityClass);
                                    break;

                                case "CorrectBeta":
                                    prop.setValue(Customer.CorrectBeta);
                                    break;
                                
                                case "Tc":
                                    prop.setValue(Customer.CriticalTemperature_K);
                                    break;

                                case "Pc":
                                    prop.setValue(Customer.CriticalPressure_MPa);
                                    break;

                                case "nkpv":
                                    prop.setValue(Customer.NKPV_g_per_m3);
                                    break;

                                case "SUG_Tkip":
                                    prop.setValue(Customer.BoilingPointLiquefiedGas_C);
                                    break;

                                case "SUG_Ro_liquid":
                                    prop.setValue(Customer.DensityLiquefiedGas_kg_per_m3);
                                    break;

                                
                                case "SUG_L_Jpermol":
                                    prop.setValue(Customer.MolarHeatOfVaporization_J_per_mol);
                                    break;                                                                
                            }
                        }
                    }

                    // If no object could be created, the host closes with DialogResult false,
                    // which the caller sees as a cancel.
                    window.DialogResult = Result != null;

                    window.Close();
                }
            }
        }
       

        /// <summary>
        /// Shared with the host window: setObject writes it before the dialog is shown, and
        /// getObject reads it after OK.
        /// </summary>
        public IObject Result { get; set; } = null;
		private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// The host window that OK and Escape close. The host assigns itself here when loaded, and
		/// refresh reads its DBFilePath.
		/// </summary>
		public Window OwnerWindow
		{
			get
			{
				return this.ownerWindow;
			}

			set
			{
				this.ownerWindow = value;
			}
		}

		private Window ownerWindow;

        /// <summary>
        /// Each tab shows a different table, so switching tabs reloads the grid from the base.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            refresh();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Closing without setting DialogResult makes the host's ShowDialog return false and
            // leaves Result unchanged.
            if (e.Key == Key.Escape)
                OwnerWindow.Close();
        }
    }
}
