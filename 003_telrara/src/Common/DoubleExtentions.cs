namespace telrara.Common
{
    public static class DoubleExtentions
    {
        /// <summary> The value as text by the format, in the current culture (the decimal separator the user reads). </summary>
        public static string ToStringEx(this double value, string format)
        {
            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
