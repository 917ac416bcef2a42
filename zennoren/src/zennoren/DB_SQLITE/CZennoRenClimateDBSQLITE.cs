using System;
using System.Collections.Generic;

using System.Data.SQLite;
using System.Windows.Controls;
using System.Device.Location;
using System.Globalization;

namespace zennoren.DB_SQLITE
{
    /// <summary>
    /// Holds one SQLite connection to the climate database. Every query expects Open to have been
    /// called first, and Dispose closes the connection.
    /// </summary>
    public class CZennoRenClimateDBSQLITE : IDisposable
    {
        /// <summary>
        /// Имя файла базы данных sqlite
        /// Фиксированное значение
        /// </summary>
        public string DBFileName { get; set; } = "Climate.db";

        /// <summary>
        /// Конструктор
        /// </summary>
        public CZennoRenClimateDBSQLITE()
        {
        }

        public void Dispose()
        {
            Close();
        }

        string GetFullPathDB(string db_path)
        {
            // The parts are joined with this system's separator (a backslash on Windows), so db_path
            // is expected without a trailing separator. For example, "C:\data" gives "C:\data\Climate.db".
            return System.IO.Path.Combine(db_path, DBFileName);
        }

        /// <summary>
        /// Открыть файл
        /// </summary>
        public void Open(string db_path)
        {
            // закрываем открытую базу
            Close();

            // Открываем указанную
            _dbConnection = new SQLiteConnection("Data Source=" + GetFullPathDB(db_path) + ";Version=3;");
            // If Open throws, the previous connection is already closed. _dbConnection then holds
            // the new, unopened connection, and _last_db_path keeps the old path.
            _dbConnection.Open();

            _last_db_path = db_path;
        }

        /// <summary>
        /// Закрыть файл
        /// </summary>
        private void Close()
        {
            // The null check makes repeated calls (from Open and from Dispose) do nothing after
            // the first.
            if (_dbConnection != null)
            {
                _dbConnection.Close();
                _dbConnection.Dispose();
                _dbConnection = null;
            }
        }

        /// <summary>
        /// Отдать имя ближайшего населенного пункта в заданном диапазоне
        /// </summary>
        /// <param name="longitude">Долгота в градусах</param>
        /// <param name="latitude">Ширина в градусах</param>
        /// <param name="eps_km">Окресность поиска в километрах</param>
        public string GetNearCity(double longitude, double latitude, double eps_km, out double distance)
        {
            // DistanceMeters returns meters, so the radius is converted first. For example, 50 km
            // gives 50000 m.
            double eps_meter = eps_km * 1000;
            double min_meter = double.MaxValue;
            string result = "";
            // -1 means no locality was found within the radius.
            distance = -1;

            // Формируем запрос
            string sql =
                    "SELECT CITY, LONGITUDE, LATITUDE " +
                    "FROM Cities;";

            using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
            {
                // команда выполняется для получения результата
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string CITY = reader[0].ToString(); 
                        double LONGITUDE = StringToDouble(reader[1].ToString());
                        double LATITUDE = StringToDouble(reader[2].ToString());
                        // Rows whose coordinates do not parse as numbers are skipped, so they
                        // never take part in the distance comparison.
                        if (double.IsNaN(LONGITUDE) || double.IsNaN(LATITUDE) )
                            continue;
                        //расчитать дистанцию
                        double v = MapBrowser.MapHelper.DistanceMeters(longitude, latitude, LONGITUDE, LATITUDE);
                        // The comparison is strict, so a locality exactly eps_km away is not
                        // accepted.
                        if (v < eps_meter ) // диапазон соблюден
                        {
                            // The comparison is strict, so among equally distant localities the
                            // first row read wins.
                            if (min_meter > v) // наименьший из множества
                            {
                                result = reader[0].ToString();
                                min_meter = v;
                            }
                        } // ближе
                    } // while
                } // SQLiteDataReader
            } // SQLiteCommand

            // A matching locality stored with an empty name also leaves distance at -1.
            if( !string.IsNullOrEmpty(result))
                distance = min_meter;

            return result;
        }

        /// <summary>
        /// Отдать id региона
        /// </summary>
        /// <param name="RegionName"></param>
        private long GetRegionID(string RegionName, bool check_exist )
        {
            // -1 is returned when no region has this name.
            long result = -1;
            // Формируем запрос
            string sql =
                    "SELECT COUNT(ID), ID FROM Regions WHERE REGION=@region;";

            using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
            {
                command.Parameters.AddWithValue("@region", RegionName ?? "");
                // команда выполняется для получения результата
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // COUNT(ID) always yields one row, so the count, not Read, decides whether
                        // a match exists. If several regions share the name, the ID comes from one
                        // of them.
                        long res_count = long.Parse(reader[0].ToString());
                        if (res_count > 0)
                            result = long.Parse(reader[1].ToString());
                    } // read
                } // SQLiteDataReader
            } // SQLiteCommand
            return result;
        }

        /// <summary>
        /// Отдать id населенного пункта
        /// </summary>
        private long GetCityID(string CityName)
        {
            // Same pattern as GetRegionID: -1 when no locality has this name.
            long result = -1;
            // Формируем запрос
            string sql =
                    "SELECT COUNT(ID), ID FROM Cities WHERE CITY=@city;";

            using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
            {
                command.Parameters.AddWithValue("@city", CityName ?? "");
                // команда выполняется для получения результата
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        long res_count = long.Parse(reader[0].ToString());
                        if (res_count > 0)
                            result = long.Parse(reader[1].ToString());
                    } // read
                } // SQLiteDataReader
            } // SQLiteCommand
            return result;
        }

        /// <summary>
        /// Вспомогательная функция - преобразование числа с плавающей запятой в строку
        /// </summary>
        private string DoubleToStringDot(double v)
        {
            // NaN is written as the SQL literal null, so missing values become NULL rather than
            // the text "NaN".
            if (double.IsNaN(v))
                return "null";

            return v.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Вспомогательная функция - преобразование строки в число с плавающей запятой 
        /// </summary>
        private double StringToDouble(string s)
        {
            double v;
            // Parses with the current culture. Text that fails to parse becomes NaN, including the
            // empty string that a NULL column gives.
            if (double.TryParse(s, out v))
                return v;

            return double.NaN;
        }

        /// <summary>
        /// Вспомогательная функция - преобразует массив строк в словарь для хранения в БД
        /// </summary>
        private Dictionary<string, double> CreateDBValues(string[] line_values)
        {
            // line_values must hold the city id followed by 18 values in the order of ColumnNames.
            // A shorter array throws IndexOutOfRangeException.
            Dictionary<string, double> dictionaryValues = new Dictionary<string, double>();

            // Первый столбец с id города, его пропускаем
            string[] ColumnNames = new string[] 
            {
                "PWindN",
                "PWindNE",
                "PWindE",
                "PWindSE",
                "PWindS",
                "PWindSW",
                "PWindW",
                "PWindNW",
                "CWind",
                "FWindN",
                "FWindNE",
                "FWindE",
                "FWindSE",
                "FWindS",
                "FWindSW",
                "FWindW",
                "FWindNW",
                "Temperature"
            };

            for (int i = 0; i < ColumnNames.Length; i++)
            {
                double v;
                // The index is shifted by one because column 0 holds the city id. Cells that do
                // not parse become NaN.
                if (!double.TryParse(line_values[i + 1], out v))
                    v = double.NaN;
                dictionaryValues[ColumnNames[i]] = v;
            }

            return dictionaryValues;
        }

        /// <summary>
        /// Splits one CSV line on commas that are outside quotes. Each quote character toggles
        /// quoting and is dropped, so a doubled quote leaves no quote in the field. For example,
        /// a,"b,c",d gives a, b,c and d. Empty input gives one empty element, and a trailing comma
        /// gives a trailing empty element.
        /// </summary>
        private string[] ParseCSV(string csv)
        {
            List<string> result = new List<string>();
            string element = "";

            bool in_quote = false;

            for (int i = 0; i < csv.Length; i++)
            {
                if (csv[i] == '"')
                {
                    in_quote = !in_quote;
                    continue;
                }

                if (csv[i] == ',' && !in_quote)
                {
                    result.Add(element);
                    element = "";
                }
                else
                {
                    element += csv[i];
                }
            }

            result.Add(element);

            return result.ToArray();
        }

        /// <summary>
        /// Все регионы
        /// </summary>
        private List<string> GetRegionsNames()
        {
            List<string> regions = new List<string>();

            // With no open database an empty list is returned, so the picker stays empty instead
            // of throwing.
            if (_dbConnection == null)
                return regions;

            // Формируем запрос
            string sql =
                    "SELECT REGION FROM Regions;";

            using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
            {
                // команда выполняется для получения результата
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        regions.Add(reader[0].ToString());
                    } // while
                } // SQLiteDataReader
            } // SQLiteCommand

            regions.Sort();

            return regions;
        }

        /// <summary>
        /// Все города
        /// </summary>
        private List<string> GetCitiesNames( string RegionFilter )
        {
            List<string> cities = new List<string>();

            if (_dbConnection == null)
                return cities;

            if (string.IsNullOrEmpty(RegionFilter))
            {  // фильтр пустой - вернуть все города
                // Формируем запрос
                string sql =
                        "SELECT CITY FROM Cities ORDER BY CITY ASC;";

                using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
                {
                    // команда выполняется для получения результата
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            cities.Add(reader[0].ToString());
                        } // while
                    } // SQLiteDataReader
                } // SQLiteCommand
            } // all
            else
            {   // фильтр указан - вернуть все города по региону
                // An unknown region gives id -1, which matches no cities, so the list comes back
                // empty.
                string RegionID = GetRegionID(RegionFilter, true).ToString();
                // Формируем запрос
                string sql =
                    "SELECT CITY FROM Cities WHERE REGIONID=" + RegionID + ";";
                using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
                {
                    // команда выполняется для получения результата
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            cities.Add(reader[0].ToString());
                        } // while
                    } // SQLiteDataReader
                } // SQLiteCommand
            } // filter

            // Both branches are sorted here with the current culture, so the final order does not
            // depend on the ORDER BY in SQL.
            cities.Sort();

            return cities;
        }

        /// <summary>
        /// Отдать имя региона по id
        /// </summary>
        /// <param name="RegionID"></param>
        private string GetRegionName(long RegionID)
        {
            // Stays empty when no region has this id.
            string result = "";
            // Формируем запрос
            string sql =
                    "SELECT REGION " +
                    "FROM Regions " +
                    "WHERE ID='" + RegionID.ToString() + "';";

            using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
            {
                // команда выполняется для получения результата
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        result = reader[0].ToString();
                } // SQLiteDataReader
            } // SQLiteCommand
            return result;
        }

        /// <summary>
        /// Отдать имя региона по населенному пункту
        /// </summary>
        public string GetRegionName(string CityName)
        {
            string result = "";
            // Формируем запрос
            string sql =
                    "SELECT COUNT(ID), REGIONID FROM Cities WHERE CITY=@city;";

            using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
            {
                command.Parameters.AddWithValue("@city", CityName ?? "");
                // команда выполняется для получения результата
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Stays empty for an unknown locality. Otherwise the region name is read
                        // by a second query while this reader is still open.
                        long res_count = long.Parse(reader[0].ToString());
                        if (res_count > 0)
                        {
                            long RegionID = long.Parse(reader[1].ToString());
                            result = GetRegionName(RegionID);
                        }
                    } // read
                } // SQLiteDataReader
            } // SQLiteCommand
            return result;
        }

        /// <summary>
        /// Выдать данные о климате
        /// </summary>
        public Dictionary<string, double> GetClimate( string CityName )
        {
            // Keys are the Climate table column names, including any id columns, and values that
            // do not parse become NaN. An unknown city gives id -1 and an empty dictionary. If
            // several rows match, later rows overwrite earlier values.
            Dictionary<string, double> result = new Dictionary<string, double>();
            // Формируем запрос
            string sql =
                    "SELECT * FROM Climate WHERE CITYID=" + GetCityID(CityName).ToString() + "; ";

            using (SQLiteCommand command = new SQLiteCommand(sql, _dbConnection))
            {
                // команда выполняется для получения результата
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            result[reader.GetName(i)] = StringToDouble( reader[i].ToString() );
                        }
                    } // while
                } // SQLiteDataReader
            } // SQLiteCommand
            return result;
        }

        /// <summary>
        /// Обновить UI для выбора города
        /// С фильтром, в данный момент пустая строка - значит все 
        /// </summary>
        /// <param name="cbCities"></param>
        public void UpdateCitiesUI( ComboBox cbCities, string Region = "")
        {
            // Each item is a ComboBoxItem with the name as Content, so callers read the selection
            // through Content. An empty Region means no filter.
            cbCities.Items.Clear();
            List<string> l = GetCitiesNames(Region);
            foreach( string c in l)
            { 
                ComboBoxItem item = new ComboBoxItem();
                cbCities.Items.Add(item);
                item.Content = c;
            }
        }

        /// <summary>
        /// Обновить UI для выбора региона
        /// </summary>
        /// <param name="cbRegions"></param>
        public void UpdateRegionsUI(ComboBox cbRegions)
        {
            cbRegions.Items.Clear();
            List<string> l = GetRegionsNames();
            foreach (string c in l)
            {
                ComboBoxItem item = new ComboBoxItem();
                cbRegions.Items.Add(item);
                item.Content = c;
            }
        }

        /// <summary>
        /// Хранилище открытой ранее 
        /// </summary>
        private SQLiteConnection _dbConnection = null;

        /// <summary>
        /// Последний открытый путь, из которого был открыт файл соединения
        /// </summary>
        private string _last_db_path = "";
    } // class CZennoRenClimateDBSQLITE 
}
