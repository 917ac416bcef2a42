/*
 * Property holding a name–number pair chosen from a three-column database file, kept as text with
 * "&quot;" as the piece delimiter. For example, ("A", 2) is written as
 * &quot;Key=A&quot;&quot;Value=2&quot;. parse splits that into "Key=A" and "Value=2" and reads it
 * back as ("A", 2).
 */
using telrara.Common;
using telrara.Helpers.DB;
using System;
using System.Collections.Generic;

namespace telrara.Objects
{
    public class CSelectDBPropery : CProperty<KeyValuePair<string, double>>
    {
        private string _dbFilePath = string.Empty;
        public CSelectDBPropery() : base()
        {
        }

        public CSelectDBPropery(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public override string ToString()
        {
            synchronizeField();
            return "&quot;Key=" + _value.Key + "&quot;&quot;Value=" + _value.Value.ToString() + "&quot;";
        }

        public override bool parse(string str)
        {
            string key = "";
            string str_value = "0";
            double value;

            // An empty or null string resets the value to an empty pair.
            if (string.IsNullOrEmpty(str))
                return setValue(new KeyValuePair<string, double>());

            string[] strs = str.Split(new string[] { "&quot;" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in strs)
            {
                // Pieces are matched by their prefix. When no Value piece is present, the text
                // stays "0", so the number is 0.
                if (s.Substring(0, 4) == "Key=")
                    key = s.Substring(4);
                else if (s.Substring(0, 6) == "Value=")
                    str_value = s.Substring(6);

            }

            CCommonFunctions.TryStrToDouble(str_value, out value);

            return setValue(new KeyValuePair<string, double>(key, value));
        }

        public string DBFilePath { get => _dbFilePath; set => _dbFilePath = value; }



        public static Dictionary<string, double> getDB(string dbFilePath)
        {
            // The path is joined to the entry assembly's folder by plain concatenation, so
            // dbFilePath needs a leading separator, as in "\data.db".
            return DBSimpleHelper.getDB3Col(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + dbFilePath);
        }
    }
}
