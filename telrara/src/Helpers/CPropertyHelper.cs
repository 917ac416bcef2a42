/*
 * Gathers the value handling that properties share: undo records, copies that share no collections
 * with the original, and a text form that toText writes and fromText reads back. Both text methods
 * try the same kinds of type, from plain text and numbers to model objects by id, type converters
 * and base64 binary.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using telrara.Objects;

namespace telrara.Helpers
{
    /// <summary> Property helpers: undo records, copies of values, and the text form of values. </summary>
    public static class CPropertyHelper
    {
        /// <summary> Records the property's current value as an undo step (before a change made in place). </summary>
        public static void SetMemento(IProperty property)
        {
            property?.SetMemento();
        }

        /// <summary> A copy of a value that shares no list, dictionary or cloneable object with it. </summary>
        public static object copyValue(object value)
        {
            // Strings and value types come back as they are, and so do model objects and
            // properties, which are shared by reference rather than duplicated.
            if (value == null || value is string || value.GetType().IsValueType || value is IObject || value is IProperty)
                return value;
            // Cloneable values copy themselves before the collection cases; a LegendRangesList,
            // for one, comes back with its bands cloned too.
            if (value is ICloneable cloneable)
                return cloneable.Clone();
            try
            {
                if (value is IDictionary dictionary)
                {
                    // The copy is a new instance of the same type from its parameterless
                    // constructor, with every key and value copied by this method in turn.
                    var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary)
                        copy[copyValue(entry.Key)] = copyValue(entry.Value);
                    return copy;
                }
                if (value is IList list)
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        copy.Add(copyValue(item));
                    return copy;
                }
            }
            catch (MissingMethodException)
            {
            }
            // Reached for other reference types and for collections without a parameterless
            // constructor, whose MissingMethodException is swallowed above: the value itself comes
            // back, shared.
            return value;
        }

        /// <summary> Reads a number written with a point or a comma as the decimal separator. </summary>
        public static bool tryParseDouble(string text, out double value)
        {
            // Spaces, no-break ones too, are dropped and a comma becomes a point, e.g. " 1 234,5"
            // gives "1234.5" and so 1234.5; a null text stays null and fails.
            text = text?.Trim().Replace(',', '.').Replace(" ", string.Empty).Replace("\u00A0", string.Empty);
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary> The text form of a value: culture-independent numbers, enums as numbers, objects by id. </summary>
        public static string toText(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case string s:
                    return s;
                case double d:
                    // The round-trip format, so fromText reads back exactly the same number.
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IObject obj:
                    return obj.getId();
                case IConvertible c:
                    return c.ToString(CultureInfo.InvariantCulture);
            }
            var converter = TypeDescriptor.GetConverter(value.GetType());
            // A non-serializable type with a two-way string converter is written by that
            // converter; one without it gets an empty string.
            if (!value.GetType().IsSerializable && converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
                return converter.ConvertToInvariantString(value);
            if (!value.GetType().IsSerializable)
                return string.Empty;
            using (var stream = new MemoryStream())
            {
                // Other serializable values, a LegendRangesList included, become base64 of their
                // BinaryFormatter bytes, which fromText decodes.
                new BinaryFormatter().Serialize(stream, value);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary> Reads a value of the type from its text form (toText); objects are found by id in the owner's model. </summary>
        public static bool fromText(string text, Type type, IObject owner, out object value)
        {
            value = null;
            var underlying = Nullable.GetUnderlyingType(type);
            // Empty text means null for nullable and reference types and "" for strings; a plain
            // value type goes on to the parsers, which reject it.
            if (string.IsNullOrEmpty(text) && (underlying != null || !type.IsValueType))
            {
                value = type == typeof(string) ? string.Empty : null;
                return true;
            }
            type = underlying ?? type;
            try
            {
                if (type == typeof(string))
                    value = text;
                else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                {
                    if (!tryParseDouble(text, out var d))
                        return false;
                    value = Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
                }
                else if (type == typeof(bool))
                {
                    var t = text.Trim();
                    // "1" and "0" count besides bool.Parse's true and false; any other text throws
                    // and gives false.
                    value = t == "1" || (t != "0" && bool.Parse(t));
                }
                else if (type.IsEnum)
                    value = long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? Enum.ToObject(type, n) : Enum.Parse(type, text.Trim());
                else if (typeof(IConvertible).IsAssignableFrom(type))
                    value = Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
                else if (typeof(IObject).IsAssignableFrom(type))
                {
                    value = owner?.Model?.getObjectById(text);
                    // False without an owner model, for an unknown id or for an object of another
                    // class.
                    return value != null && type.IsInstanceOfType(value);
                }
                else if (type.IsSerializable)
                {
                    using (var stream = new MemoryStream(Convert.FromBase64String(text)))
                        value = new BinaryFormatter().Deserialize(stream);
                    // The bytes must deserialize to the requested type; otherwise false, though
                    // value holds what was read.
                    return type.IsInstanceOfType(value);
                }
                else
                {
                    var converter = TypeDescriptor.GetConverter(type);
                    if (!converter.CanConvertFrom(typeof(string)))
                        return false;
                    value = converter.ConvertFromInvariantString(text);
                }
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException
                || ex is ArgumentException || ex is NotSupportedException || ex is System.Runtime.Serialization.SerializationException)
            {
                // These exceptions, e.g. from an unknown enum name, bad base64 or an out-of-range
                // number, give false; any other propagates.
                return false;
            }
        }
    }
}
