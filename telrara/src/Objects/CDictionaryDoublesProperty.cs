/*
 * A table from number to number, bound to a field or getter. The constructors' describe fills a
 * null table with a copy of the given default or with an empty table. GetDiscreteValueByKey reads
 * it as a step function. The saved text form is round-trip "key=value;" pairs, and the displayed
 * form uses the current culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using telrara.Helpers;

namespace telrara.Objects
{
    /// <summary>
    /// A table of numbers by number (e.g. switch-off time by flow). Title and the column headers are
    /// for its editor; a table given at construction fills an empty field. The text form is
    /// "key=value" pairs separated by ';'.
    /// </summary>
    public class CDictionaryDoublesProperty : CProperty<CloneableDictionary<double, double>>
    {
        public CDictionaryDoublesProperty()
        {
        }

        public CDictionaryDoublesProperty(string name, IObject linkedObject, string fieldName, string title = null, string keyHeader = null,
            string valueHeader = null, CloneableDictionary<double, double> defaultValue = null) : base(name, linkedObject, fieldName)
        {
            describe(title, keyHeader, valueHeader, defaultValue);
        }

        public CDictionaryDoublesProperty(string name, IObject linkedObject, Expression<Func<CloneableDictionary<double, double>>> getter,
            string title = null, string keyHeader = null, string valueHeader = null, CloneableDictionary<double, double> defaultValue = null)
            : base(name, linkedObject, getter)
        {
            describe(title, keyHeader, valueHeader, defaultValue);
        }

        /// <summary>
        /// Runs after the base constructor, so getValue already reads the bound field. The default
        /// is cloned, so instances never share one default table.
        /// </summary>
        private void describe(string title, string keyHeader, string valueHeader, CloneableDictionary<double, double> defaultValue)
        {
            Title = title;
            KeyHeader = keyHeader;
            ValueHeader = valueHeader;
            if (getValue() == null)
                restoreValue(defaultValue?.Clone() ?? new CloneableDictionary<double, double>());
        }

        public string Title { get; set; }
        public string KeyHeader { get; set; }
        public string ValueHeader { get; set; }

        /// <summary> The value of the greatest key not above the given one (the first key's value below all keys; 0 for an empty table). </summary>
        public double GetDiscreteValueByKey(double key)
        {
            var table = getValue();
            if (table == null || table.Count == 0)
                return 0;
            // Sorting is needed because the loop does not stop early: each key not above the
            // request overwrites the result. With {0:10, 5:20, 10:30}, key 7 gives 20, key 10
            // gives 30, and key -1 falls back to the first value, 10.
            var ordered = table.OrderBy(p => p.Key).ToList();
            var result = ordered[0].Value;
            foreach (var pair in ordered)
                if (pair.Key <= key)
                    result = pair.Value;
            return result;
        }

        public override string ToString()
        {
            var table = getValue();
            if (table == null)
                return string.Empty;
            var text = new StringBuilder();
            // The "R" format and the invariant culture make the text parse back to the same
            // doubles. Every pair ends with ';', so {1:2} becomes "1=2;".
            foreach (var pair in table)
                text.Append(pair.Key.ToString("R", CultureInfo.InvariantCulture)).Append('=').Append(pair.Value.ToString("R", CultureInfo.InvariantCulture)).Append(';');
            return text.ToString();
        }

        protected override bool tryParse(string str, out CloneableDictionary<double, double> value)
        {
            value = new CloneableDictionary<double, double>();
            // Null or empty text gives an empty table. Any piece without exactly one '=' or with
            // an unparsable number fails the whole parse. A repeated key keeps its last value.
            foreach (var item in (str ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = item.Split('=');
                if (parts.Length != 2 || !CPropertyHelper.tryParseDouble(parts[0], out var k) || !CPropertyHelper.tryParseDouble(parts[1], out var v))
                    return false;
                value[k] = v;
            }
            return true;
        }

        public override string ToFormattedString()
        {
            var table = getValue();
            // Keys use the current culture's default form, and values use the property's Format.
            return table == null ? string.Empty : string.Join("; ", table.Select(p => p.Key.ToString(CultureInfo.CurrentCulture) + " → " + p.Value.ToString(Format, CultureInfo.CurrentCulture)));
        }
    }
}
