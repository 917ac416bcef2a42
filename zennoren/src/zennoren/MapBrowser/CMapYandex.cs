/*
 * Reads coordinates and zoom from Yandex Maps URLs and strips page elements from a Yandex map
 * shown in a WPF WebBrowser. ParseCoords takes the query string, splits it on '=', ',' and '&',
 * finds the ll token, and reads longitude then latitude after it and the zoom after z. Control
 * removal works two ways: RemoveControls edits the loaded MSHTML document directly, and
 * GetRemovalControlsScript returns the text of an embedded resource ending in y.js.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Controls;
using System.Collections;
using Microsoft.Win32;

namespace zennoren.MapBrowser
{
    /// <summary>
    /// Для интеграции с яндекс картами
    /// </summary>
    public class CMapYandex : IMapInterface
    {
        /// <summary>
        /// Разбирать координаты с яндекс карт
        /// </summary>
        public bool ParseCoords(Uri uri, out double latitude, out double longitude, out double z)
        {
            // Uri.Query keeps its leading '?', so the string overload sees '?' at index 0 and
            // skips its own substring step.
            string url = HttpUtility.UrlDecode(uri.Query);
            return ParseCoords(url, out latitude, out longitude, out z);
        }

        /// <summary>
        /// Разбирать координаты с яндекс карт
        /// </summary>
        public bool ParseCoords(string url, out double latitude, out double longitude, out double z)
        {
            latitude = longitude = 0;
            z = 0;

            // the url looks something like https://yandex.ru/maps/?ll=40.205664%2C47.764561&panorama%5Bpoint%5D=40.204427%2C47.763851&panorama%5Bdirection%5D=317.414055%2C9.234164&panorama%5Bspan%5D=120.000000%2C54.179688&z=16.48
            int queryStart = url.IndexOf('?');
            if (queryStart > 0)
                url = HttpUtility.UrlDecode(url.Substring(queryStart));
            // That example splits into ["?ll","40.2","47.7","z","16"], so llIdx is 0 and zIdx is
            // 3.
            string[] parts = url.Split('=', ',', '&');
            // "?ll" matches when ll is the first parameter.
            int llIdx = Array.FindIndex(parts, s => s == "?ll");
            if (llIdx < 0)
            {
                // When the query starts with l=..., the search for "ll" begins at that token's
                // index.
                llIdx = Array.FindIndex(parts, s => s == "?l");
                if (llIdx >= 0)
                    llIdx = Array.FindIndex(parts, llIdx, s => s == "ll");
            }
            // As a last resort, an "ll" token anywhere in the query is used.
            if (llIdx < 0)
                llIdx = Array.FindIndex(parts, s => s == "ll");

            // Zoom may be the first parameter ("?z") or a later one ("z").
            int zIdx = Array.FindIndex(parts, s => s.Equals("z") || s.Equals("?z"));
            if (llIdx < 0 || zIdx < 0)
                return false;

            try
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

                // Yandex lists longitude before latitude, the reverse of the OpenStreetMap
                // fragment.
                longitude = Double.Parse(parts[llIdx + 1], ci);
                latitude = Double.Parse(parts[llIdx + 2], ci);
                z = Double.Parse(parts[zIdx + 1], ci);
            }
            catch (Exception)
            {
                // A missing token (index past the end) or non-numeric text lands here. Any output
                // parsed before the failure keeps its value even though false is returned.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Убрать лишние контролы
        /// </summary>
        /// <param name="webBrowser"></param>
        public void RemoveControls(WebBrowser webBrowser)
        {
            // This relies on the browser document being MSHTML. A non-MSHTML document makes the
            // as-cast yield null.
            var doc = webBrowser.Document as mshtml.HTMLDocument;
            IEnumerable<mshtml.HTMLDivElement> divs = doc.getElementsByTagName("div").OfType<mshtml.HTMLDivElement>();

            foreach (var div in divs)
            {
                if (div is mshtml.HTMLDivElement element)
                {
                    if (element.className == "header")
                        element.removeNode(true);
                    // legal info
                    else if (element.id == "sidebar-container")
                        element.removeNode(true);
                    // zoom button bottom left
                    else if (element.className == "map-controls-view")
                        element.removeNode(true);

                    // regards stuff
                    else if (element.className != null && element.className.Contains("copyright"))
                        element.removeNode(true);
                }
            }
        }

        /// <summary>
        /// Скриптовый код для удаления лишних контролов на яндекс картах
        /// </summary>
        public string GetRemovalControlsScript()
        {
            // Script text is loaded from the assembly each time it is requested.
            return ReadFromResource("y.js");
        }

        string ReadFromResource( string name )
        {
            String result = String.Empty;
            System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
            // Single throws if no manifest resource name, or more than one, ends with the given
            // name.
            String resName = a.GetManifestResourceNames().Single(str => str.EndsWith(name));
            using (System.IO.Stream stream = a.GetManifestResourceStream(resName))
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }
            return result;
        }
    }
}
