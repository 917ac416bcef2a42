/*
 * Turns a stored object into the asked type T by trying, in order, a direct type match, an enum
 * parsed from a name or made from a number, Convert.ChangeType with the invariant culture, and a
 * type converter reading an invariant string. Null, no matching route, or a format, cast,
 * overflow, argument or not-supported failure gives the caller's default.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace telrara.Buses
{
    /// <summary> Turns a stored value into the type that a reader asks for. </summary>
    internal static class ValueConverter
    {
        public static T convert<T>(object value, T defaultValue)
        {
            if (value is T typed)
                return typed;
            if (value == null)
                return defaultValue;
            // For int? the conversion is done as int, so "7" becomes 7.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type.IsEnum)
                    return (T)(value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value));
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                    return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                var converter = TypeDescriptor.GetConverter(type);
                if (value is string text && converter.CanConvertFrom(typeof(string)))
                    return (T)converter.ConvertFromInvariantString(text);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException || ex is NotSupportedException)
            {
            }
            return defaultValue;
        }
    }
}
