/*
 * Chooses a map provider by looking for "yandex." or "openstreetmap.org" in an address, then
 * delegates coordinate parsing and control removal to it. Unrecognised addresses get neutral
 * results: false with zeroed outputs, no removal, and the script "{}". Both provider instances are
 * static and shared by every call. DistanceMeters measures between two longitude/latitude points
 * using two shared GeoCoordinate objects that each call overwrites.
 */
using System;
using System.Windows.Controls;
using System.Device.Location;

namespace zennoren.MapBrowser
{
    /// <summary>
    /// Интегратор работы с картами
    /// </summary>
    public class MapHelper
    {
        /// <summary>
        /// Яндекс точка интеграции
        /// </summary>
        private static CMapYandex yandex = new CMapYandex();

        /// <summary>
        /// Открытые карты точка интеграции
        /// </summary>
        private static CMapOpenStreetMap osm = new CMapOpenStreetMap();

        /// <summary>
        /// Отдать код скрипта
        /// </summary>
        internal static string GetRemovalControlsScript(string address)
        {
            // "{}" is the fallback when no provider matches, and also what the OpenStreetMap
            // provider returns.
            string script = "{}";
            IMapInterface i = GetMap(address);
            if (i != null)
                script = i.GetRemovalControlsScript();
            return script;
        }

        /// <summary>
        /// Определить о какой карте идет речь
        /// </summary>
        private static IMapInterface GetMap(string address)
        {
            IMapInterface map = null;

            // Yandex is tested first, so an address containing both substrings goes to Yandex.
            if (address.Contains("yandex."))
                map = yandex;
            else if (address.Contains("openstreetmap.org"))
                map = osm;

            return map;
        }

        /// <summary>
        /// Убрать контролы из отображения
        /// </summary>
        public static void RemoveControls(WebBrowser webBrowser)
        {
            // The provider is chosen from the browser's current Source address.
            IMapInterface map = GetMap(webBrowser.Source.ToString());
            if (map != null)
                map.RemoveControls(webBrowser);
        }

        /// <summary>
        /// Разобрать строку на предмет координат
        /// </summary>
        public static bool ParseCoords(Uri uri, out double latitude, out double longitude, out double z)
        {
            bool b = false;
            IMapInterface map = GetMap( uri.ToString() );
            // Outputs are zeroed before dispatch, so an unmatched address returns false with all
            // three at 0.
            latitude = longitude = z = 0;
            if (map != null)
                b = map.ParseCoords(uri, out latitude, out longitude, out z);
            return b;
        }

        /// <summary>
        /// Разобрать строку на предмет координат
        /// </summary>
        public static bool ParseCoords(string url, out double latitude, out double longitude, out double z)
        {
            bool b = false;
            IMapInterface map = GetMap( url );
            latitude = longitude = z = 0;
            if (map != null)
                b = map.ParseCoords( url, out latitude, out longitude, out z );
            return b;
        }

        /// <summary>
        /// These two instances are reused by every distance call instead of being allocated each
        /// time.
        /// </summary>
        private static GeoCoordinate _geo1 = new GeoCoordinate();
        private static GeoCoordinate _geo2 = new GeoCoordinate();
        /// <summary>
        /// Arguments come longitude first. Setting a latitude outside -90..90 or a longitude
        /// outside -180..180 on GeoCoordinate throws.
        /// </summary>
        public static double DistanceMeters( double LongitudeDeg1, double LatitudeDeg1, double LongitudeDeg2, double LatitudeDeg2 )
        {
            _geo1.Longitude = LongitudeDeg1;
            _geo1.Latitude = LatitudeDeg1;
            _geo2.Longitude = LongitudeDeg2;
            _geo2.Latitude = LatitudeDeg2;

            // GetDistanceTo returns metres. The climate database's nearest-city search compares
            // this value with its radius in kilometres times 1000.
            return _geo1.GetDistanceTo( _geo2 );
        }
    }
}
