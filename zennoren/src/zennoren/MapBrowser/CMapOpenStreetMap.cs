using System;
using System.Windows.Controls;

namespace zennoren.MapBrowser
{
    /// <summary>
    /// Для интеграции с ОпенСтритМап
    /// </summary>
    public class CMapOpenStreetMap : IMapInterface
    {
        /// <summary>
        /// Разбирать координаты из строки
        /// </summary>
        public bool ParseCoords(Uri uri, out double latitude, out double longitude, out double z)
        {
            // For this map the coordinates are in the fragment, not the query.
            string url = System.Web.HttpUtility.UrlDecode(uri.Fragment);
            return ParseCoords(url, out latitude, out longitude, out z);
        }

        /// <summary>
        /// Разбирать координаты из строки
        /// </summary>
        public bool ParseCoords(string url, out double latitude, out double longitude, out double z)
        {
            latitude = longitude = 0;
            z = 0;

            // the url looks something like http://www.openstreetmap.org/#map=11/57.9695/38.0023
            string[] parts = url.Split('=', '/');
            // Splitting "#map=11/57.9/38.0" on '=' and '/' gives "#map", zoom, latitude and
            // longitude. Latitude comes first here, the opposite of the ll order.
            int mapIdx = Array.FindIndex(parts, s => s.Equals("#map"));
            if (mapIdx < 0)
                return false;

            try
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

                // Zoom is parsed as an integer, so a fractional zoom makes parsing fail and
                // returns false.
                z = int.Parse(parts[mapIdx + 1]);
                latitude = Double.Parse(parts[mapIdx + 2], ci);
                longitude = Double.Parse(parts[mapIdx + 3], ci);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Убирать контролы в браузере
        /// </summary>
        public void RemoveControls(WebBrowser webBrowser)
        {
        }

        /// <summary>
        /// Отдать скриптовый код для тракта
        /// </summary>
        public string GetRemovalControlsScript()
        {
            // "{}" is the same do-nothing script that MapHelper returns for unrecognised maps.
            return "{}";
        }
    }
}
