/*
 * A drop-down choice whose value is a text-and-number pair. Values from code or from saved text
 * all pass through tryConvert and tryParse, which map them onto Items via itemOf. ToString saves
 * only the number, and ToFormattedString shows the item's text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace telrara.Objects
{
    /// <summary>
    /// A choice from Items (shown text → number). The value is the chosen pair; its text form is the
    /// number, and a number, an enum or an item's text is accepted as a value.
    /// </summary>
    public class CComboBoxProperty : CProperty<KeyValuePair<string, int>>
    {
        public CComboBoxProperty()
        {
        }

        public CComboBoxProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        public CComboBoxProperty(string name, IObject linkedObject, Expression<Func<KeyValuePair<string, int>>> getter,
            Action<KeyValuePair<string, int>> setter = null) : base(name, linkedObject, getter, setter)
        {
        }

        public Dictionary<string, int> Items { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Finds the first item with this number. If there is none, it keeps the current value's
        /// text when the numbers match, and otherwise uses the number itself. With Items {"Low":1}
        /// and a current value of ("Custom",5), 5 gives ("Custom",5) and 7 gives ("7",7).
        /// </summary>
        private KeyValuePair<string, int> itemOf(int value)
        {
            foreach (var item in Items)
                if (item.Value == value)
                    return item;
            synchronizeField();
            return new KeyValuePair<string, int>(_value.Value == value ? _value.Key : value.ToString(CultureInfo.InvariantCulture), value);
        }

        /// <summary>
        /// Enum is checked before IConvertible because enums are also IConvertible. A double such
        /// as 2.7 becomes item 3. Null, or a value that cannot be converted, gives false with a
        /// default pair.
        /// </summary>
        protected override bool tryConvert(object value, out KeyValuePair<string, int> result)
        {
            switch (value)
            {
                case KeyValuePair<string, int> pair:
                    result = pair;
                    return true;
                case string text:
                    return tryParse(text, out result);
                case Enum e:
                    result = itemOf(Convert.ToInt32(e, CultureInfo.InvariantCulture));
                    return true;
                case IConvertible c:
                    try
                    {
                        result = itemOf(c.ToInt32(CultureInfo.InvariantCulture));
                        return true;
                    }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                    {
                        break;
                    }
            }
            result = default(KeyValuePair<string, int>);
            return false;
        }

        /// <summary>
        /// An item's text is tried first, using the dictionary's key comparison. After that, an
        /// invariant integer with spaces trimmed: with Items {"High":2}, both "High" and " 2 " give
        /// ("High",2), while "2.0" fails.
        /// </summary>
        protected override bool tryParse(string str, out KeyValuePair<string, int> value)
        {
            if (str != null && Items.TryGetValue(str, out var number))
            {
                value = new KeyValuePair<string, int>(str, number);
                return true;
            }
            if (int.TryParse(str?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                value = itemOf(number);
                return true;
            }
            value = default(KeyValuePair<string, int>);
            return false;
        }

        public override string ToString()
        {
            return getValue().Value.ToString(CultureInfo.InvariantCulture);
        }

        public override string ToFormattedString()
        {
            var value = getValue();
            // A default KeyValuePair has a null Key, so when no item has the number, the stored
            // text and then an empty string are shown instead.
            return Items.FirstOrDefault(i => i.Value == value.Value).Key ?? value.Key ?? string.Empty;
        }
    }
}
