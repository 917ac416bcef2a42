/*
 * Implements an edit dialog for climate parameters: temperature, mean temperature, per-direction
 * wind probabilities, wind velocity and windless percent, taken from an IClimate set as
 * DataContext. When DataContext is set, the values are copied into a ClimateBuf and the text
 * boxes. OK parses and checks every field into that buffer and writes back to the IClimate only if
 * every check passes. On load, a SQLite climate database fills the region and city combo boxes.
 * Picking a city, by hand or through the nearest-city lookup from the map coordinates, fills the
 * fields from the database; the database is disposed on unload.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using telrara.Buses;
using telrara.Common;
using telrara.Executors;
using zennoren.BaseClasses;
using zennoren.DB_SQLITE;

namespace zennoren.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for ClimateDialog.xaml
    /// </summary>
    public partial class ClimateDialog
    {
        /// <summary>
        /// Set by OK only when the windless percent crosses zero in either direction, i.e. from
        /// positive to zero or from zero to positive.
        /// </summary>
        public bool IsWindlessPercentChanged { get; protected set; } = false;

        /// <summary>
        /// Working copy of the edited values, created in Window_DataContextChanged; UpdateUI reads
        /// Region and City from it, so DataContext must be an IClimate before Loaded.
        /// </summary>
        private ClimateBuf climateBuf;
        /// <summary>
        /// Opened in Window_Loaded and disposed and nulled in Window_Unloaded; UpdateUI returns
        /// early while it is null.
        /// </summary>
        private CZennoRenClimateDBSQLITE _zennoRenClimateDBSQLITE = null;

        public ClimateDialog()
        {
            InitializeComponent();
            Resources["UIScale"] = ConfigBus.UIScale;
            // The owner comes from the parameter bus under "MainWindow" and is null when no such
            // parameter is registered.
            Owner = ParameterBus.getParameter<System.Windows.Window>("MainWindow", null);
        }

        private void Window_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var climate = DataContext as IClimate;
            if (climate != null)
            {
                // WindPercent is copied into a new dictionary so that parsing in OK does not touch
                // the caller's dictionary before all checks pass.
                climateBuf = new ClimateBuf()
                {
                    Region = climate.Region,
                    City = climate.City,
                    T = climate.T,
                    WindlessPercent = climate.WindlessPercent,
                    WindPercent = new Dictionary<EWindDirection, int>(climate.WindPercent),
                    WindVelocity = climate.WindVelocity,
                };

                edtTemp.Text = climate.T.ToString();
                edtTempMean.Text = climate.Tmean.ToString();

                // Each EWindDirection value needs a TextBox named "edtProb_" plus the value's
                // name, and a key in WindPercent; otherwise the cast or the indexer throws.
                foreach (EWindDirection key in System.Enum.GetValues(typeof(EWindDirection)))
                    (FindName("edtProb_" + key.ToString()) as TextBox).Text = climate.WindPercent[key].ToString();
                edtWindVelocity.Text = climate.WindVelocity.ToString();
                edtWindless.Text = climate.WindlessPercent.ToString();
            }
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Walks the visual tree depth first and yields each matching element before its own
        /// descendants. Evaluation is lazy, and a null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(System.Windows.DependencyObject depObj)
                where T : System.Windows.DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                        yield return (T)child;

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                        yield return childOfChild;
                }
            }
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var climate = DataContext as IClimate;
            if (climate != null)
            {
                // Any binding validation error on any TextBox in the window blocks the whole apply
                // step before any parsing starts.
                foreach (TextBox textbox in FindVisualChildren<TextBox>(this))
                {
                    if (System.Windows.Controls.Validation.GetHasError(textbox))
                    {
                        System.Windows.MessageBox.Show("Невозможно применить ошибочные значения!");
                        return;
                    }
                }

                try
                {
                    var s = edtTemp.Text;
                    double x;
                    if (!CCommonFunctions.TryStrToDouble(s, out x))
                        throw new System.Exception(s + " не число");
                    climateBuf.T = x;
                    // Parsing is not expected to produce NaN; if it does, the throw routes it to
                    // the same message as a parse failure.
                    if (double.IsNaN(climateBuf.T))
                        throw new System.ArgumentException();
                }
                catch (System.Exception)
                {
                    System.Windows.MessageBox.Show("Параметр \"Температура\" должен быть числом", "ZennoRen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    var s = edtTempMean.Text;
                    double x;
                    if (!CCommonFunctions.TryStrToDouble(s, out x))
                        throw new System.Exception(s + " не число");
                    climateBuf.Tmean = x;
                    if (double.IsNaN(climateBuf.Tmean))
                        throw new System.ArgumentException();
                }
                catch (System.Exception)
                {
                    System.Windows.MessageBox.Show("Параметр \"Температура\" должен быть числом", "ZennoRen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                // N accumulates the per-direction percentages; it is checked only after every
                // direction parses.
                int N = 0;
                foreach (EWindDirection key in System.Enum.GetValues(typeof(EWindDirection)))
                {
                    try
                    {
                        var s = (FindName("edtProb_" + key.ToString()) as TextBox).Text;
                        // int.Parse throws on empty text, which is what a NaN database value
                        // leaves in the box, so that case shows the message too.
                        var i = int.Parse(s);
                        climateBuf.WindPercent[key] = i;
                        N += i;
                    }
                    catch (System.Exception)
                    {
                        System.Windows.MessageBox.Show("Параметр \"Вероятность\" должен быть целым числом", "ZennoRen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                }
                // Example: if five directions hold 20 each and the rest 0, N is 100 and the check
                // passes; if eight directions hold 10 each, N is 80 and the message reports 80%.
                if (N != 100)
                {
                    System.Windows.MessageBox.Show($"Сумма вероятностей по направлениям ветра должна быть равна 100%. Указано {N}%", "ZennoRen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                try
                {
                    var s = edtWindVelocity.Text;
                    double x;
                    if (!CCommonFunctions.TryStrToDouble(s, out x))
                        throw new System.Exception(s + " не число");
                    // Velocities below 1, such as 0.5, are rejected with the same message as a
                    // non-number.
                    if (x < 1)
                        throw new System.ArgumentException();
                    climateBuf.WindVelocity = x;
                }
                catch (System.Exception)
                {
                    System.Windows.MessageBox.Show("Параметр \"Скорость ветра\" должен быть числом, не менее 1", "ZennoRen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }
                try
                {
                    climateBuf.WindlessPercent = int.Parse(edtWindless.Text);
                }
                catch (System.Exception)
                {
                    System.Windows.MessageBox.Show("Параметр \"Вероятность штиля\" должен быть целым числом", "ZennoRen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }
                // Accepted range is 0 to 99 inclusive; 100 or more, or a negative value, is
                // rejected.
                if (climateBuf.WindlessPercent < 0 || climateBuf.WindlessPercent >= 100)
                {
                    System.Windows.MessageBox.Show("Параметр \"Вероятность штиля\" должен быть от 0 до 99", "ZennoRen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }

                // Region and City come from the combo boxes, not from the buffer, and become an
                // empty string when nothing is selected.
                climate.Region = cbRegions.SelectedIndex >= 0 ? (cbRegions.SelectedItem as ComboBoxItem).Content.ToString() : string.Empty;
                climate.City = cbCities.SelectedIndex >= 0 ? (cbCities.SelectedItem as ComboBoxItem).Content.ToString() : string.Empty;
                climate.T = climateBuf.T;
                climate.Tmean = climateBuf.Tmean;
                // Computed before WindlessPercent is overwritten, because it compares the old
                // value with the new one. For example, 5→0 and 0→5 give true, while 5→10 gives
                // false.
                IsWindlessPercentChanged = ( climate.WindlessPercent > 0 && climateBuf.WindlessPercent == 0 ) || (climate.WindlessPercent == 0 && climateBuf.WindlessPercent > 0);
                climate.WindlessPercent = climateBuf.WindlessPercent;
                // A fresh dictionary is assigned so the IClimate does not share the buffer's
                // instance.
                climate.WindPercent = new Dictionary<EWindDirection, int>(climateBuf.WindPercent);
                climate.WindVelocity = climateBuf.WindVelocity;

                // Reached only after every check passes; every early return above leaves the
                // dialog open.
                DialogResult = true;
            }
            // Also runs when DataContext is not an IClimate, closing without setting DialogResult.
            Close();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                //DB
                var str = Assembly.GetEntryAssembly().Location;
                var pathExe = Path.GetDirectoryName(str);
                _zennoRenClimateDBSQLITE = new CZennoRenClimateDBSQLITE();
                // The database is looked up under data\db next to the entry assembly; any failure
                // in this block hides the database panel.
                _zennoRenClimateDBSQLITE.Open(pathExe + "\\data\\db");
                UpdateUI(); // все регионы и в них все города

                // лат/лон - об координаты - чтобы не отображалась кнопка, если объект на плоскости, что невозможно определить город
                bool flagPlane = false;
                CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.GET_MAP_COORDINATES);
                MessageBus.sendQuery(query);
                if (query.ResultCode == telrara.Info.ResultCode.QUERY_RESULT)
                {
                    double lon = query.getParameter<double>("Longitude");
                    double lat = query.getParameter<double>("Latitude");
                    // The auto-city button is enabled only when both coordinates are farther than
                    // 0.001 from zero. For example, lon 37.6 and lat 55.7 enable it, while lon
                    // 0.0005 disables it.
                    flagPlane = System.Math.Abs(lon) > 0.001 && System.Math.Abs(lat) > 0.001;
                }
                btnAutoCity.IsEnabled = flagPlane;
                // Reapplied on load so the scale reflects the current configuration value.
                Resources["UIScale"] = ConfigBus.UIScale;
            }
            catch (System.Exception)
            {
                gridDB.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        private void Window_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_zennoRenClimateDBSQLITE != null)
            {
                // Nulling after Dispose keeps later UpdateUI calls from touching the closed
                // database.
                _zennoRenClimateDBSQLITE.Dispose();
                _zennoRenClimateDBSQLITE = null;
            }
        }
        private void UpdateUI()
        {
            if (_zennoRenClimateDBSQLITE == null)
                return;
            // The regions list is loaded first; an "all regions" entry is then inserted at index 0
            // and selected.
            _zennoRenClimateDBSQLITE.UpdateRegionsUI(cbRegions);
            if (cbRegions.Items.Count > 0)
            {
                cbRegions.Items.Insert(0, new ComboBoxItem() { Content = "Все регионы" });
                // Setting SelectedIndex raises cbRegions_SelectionChanged synchronously, which
                // refills cbCities for that region before the city search below runs.
                cbRegions.SelectedIndex = 0;
            }
            else
            {
                // With no regions in the database, the database panel is hidden instead.
                gridDB.Visibility = System.Windows.Visibility.Hidden;
            }

            if (!string.IsNullOrWhiteSpace(climateBuf.Region))
            {
                // If the region appears more than once, the last match wins. Selecting it again
                // refills cbCities for that region.
                for (int i = 0; i < cbRegions.Items.Count; i++)
                {
                    var region = (cbRegions.Items[i] as ComboBoxItem).Content as string;
                    if (  region.Equals(climateBuf.Region))
                        cbRegions.SelectedIndex = i;
                }
            }
            if (!string.IsNullOrWhiteSpace(climateBuf.City))
            {
                // Searches the cities loaded for the region just selected; if the stored city is
                // absent, no city is selected.
                for (int i = 0; i < cbCities.Items.Count; i++)
                {
                    var city = (cbCities.Items[i] as ComboBoxItem).Content as string;
                    if (city.Equals(climateBuf.City))
                        cbCities.SelectedIndex = i;
                }
            }
        }
        private void cbRegions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem ci = e.AddedItems[0] as ComboBoxItem;
            if (ci != null)
            {
                int cIndex = cbRegions.Items.IndexOf(ci);
                // Index 0 is the inserted "all regions" entry, so an empty region string is passed
                // to UpdateCitiesUI for it.
                string strRegion = cIndex > 0 ? ci.Content.ToString() : "";
                _zennoRenClimateDBSQLITE.UpdateCitiesUI(cbCities, strRegion);
            }
        }
        private void cbCities_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //удалили объект на стадии открытия диалога и список е.AddedItems пуст
            if (e.AddedItems.Count == 0)
                return;
            // Guards against the list being refilled, which fires this handler with no selection.
            if (cbCities.SelectedIndex < 0)
                return;
            var ci = e.AddedItems[0] as ComboBoxItem;
            if (ci == null)
                return;

            string strCity = ci.Content.ToString();
            // Each key from the database row is mapped onto its text box; unknown keys are
            // ignored. "CWind" goes to the windless field.
            Dictionary<string, double> dictValues = _zennoRenClimateDBSQLITE.GetClimate(strCity);
            foreach (var v in dictValues)
            {
                // NaN values become empty text, which the OK checks then reject until the user
                // fills them in.
                string strValue = double.IsNaN(v.Value) ? "" :  v.Value.ToString();
                switch (v.Key)
                {
                    case "WindVelocity": edtWindVelocity.Text = strValue; break;
                    case "CWind": edtWindless.Text = strValue; break;

                    case "PWindN": edtProb_N.Text = strValue; break;
                    case "PWindNE": edtProb_NE.Text = strValue; break;
                    case "PWindE": edtProb_E.Text = strValue; break;
                    case "PWindSE": edtProb_SE.Text = strValue; break;
                    case "PWindS": edtProb_S.Text = strValue; break;
                    case "PWindSW": edtProb_SW.Text = strValue; break;
                    case "PWindW": edtProb_W.Text = strValue; break;
                    case "PWindNW": edtProb_NW.Text = strValue; break;
                    case "Temperature": edtTemp.Text = strValue; break;
                    case "Tmean": edtTempMean.Text = strValue; break;
                }
            }
        }

        private void ResetRegionAndCity(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Reverts to "all regions", which refills the city list through the region handler,
            // and clears the city selection.
            cbRegions.SelectedIndex = 0;
            cbCities.SelectedIndex = -1;
        }

        private void ButtonAutoCity_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //1) Получение через инфо запрос лат, лон
            CQuery query = new CQuery((int)zennoren.Info.ZennoRenQueryCode.GET_MAP_COORDINATES);
            MessageBus.sendQuery(query);
            if (query.ResultCode == telrara.Info.ResultCode.QUERY_RESULT)
            {
                double lon = query.getParameter<double>("Longitude");
                double lat = query.getParameter<double>("Latitude");
                // Passed to the database as the search radius and shown in the not-found message.
                double max_distance = 200;//км
        
                //2) Выборка города в БД в радиусе 200 км от данной координаты
                double distance = double.MaxValue;
                // The distance is shown divided by 1000 as kilometres, so 123456 is displayed as
                // 123.46 km.
                string city_name = _zennoRenClimateDBSQLITE.GetNearCity(lon, lat, max_distance, out distance);
                if (!string.IsNullOrEmpty(city_name))
                {
                    // текст: Выбрать город <название>, расположенный на расстоянии 123 км?
                    if (System.Windows.MessageBox.Show($"Выбрать город \"{city_name}\", расположенный на расстоянии {distance/1000:0.00} км?", "Результат", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                    {
                        ComboBoxItem cbItem = null;
                        int regionIndex = 0; // all Country
                        int cityIndex = -1; // if region is found, but city is not - set null
                        //3) Определяем регион и устанавливаем его
                        bool flagRegion = true;
                        if (flagRegion)
                        {
                            string region_name = _zennoRenClimateDBSQLITE.GetRegionName(city_name);
                            // Selects the city's region in the combo box, or "all regions" (index
                            // 0) when the region name is not listed.
                            cbItem = cbRegions.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == region_name.ToString());
                            regionIndex = cbRegions.Items.IndexOf(cbItem);
                            if (regionIndex < 0)
                                regionIndex = 0;
                        }
                        // Selecting the region first refills cbCities, so the city lookup below
                        // searches that region's list.
                        cbRegions.SelectedIndex = regionIndex;
                        //работа с городами
                        cbItem = cbCities.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == city_name.ToString());
                        // IndexOf(null) returns -1 when the city is not in the refilled list, so
                        // the city selection is cleared.
                        cityIndex = cbCities.Items.IndexOf(cbItem);
                        cbCities.SelectedIndex = cityIndex;
                    }
                }
                else
                {
                    // Shown only when no city lies within max_distance; a declined confirmation
                    // shows nothing.
                    System.Windows.MessageBox.Show($"Город в радиусе {max_distance} км. не найден", "Результат");
                }
            }
        }
    }
}
