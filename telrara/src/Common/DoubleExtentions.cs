namespace telrara.Common
{
    public static class DoubleExtentions
    {
        /// <summary> The value as text by the format, in the current culture (the decimal separator the user reads). </summary>
        public static string ToStringEx(this double value, string format)
        {
            return value.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary> The value in scientific notation (mantissa with up to two decimals, e.g. 1,5E-06), in the current culture. </summary>
        public static string ToStringScientific(this double value)
        {
            return value.ToString("0.##E+00", System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
