/*
 * Formats Nevron numeric values with the ToStringScientific extension.
 */
using telrara.Common;
using Nevron.Dom;
using System;
using System.Globalization;



namespace zennoren
{
    public class ZennoRenNevronScientificValueFormatter : NNumericValueFormatter
    {
        public override string FormatValue(object obj)
        {
            // Objects are converted to double via IConvertible using the current culture; a
            // non-convertible object throws InvalidCastException.
            return FormatValue(((IConvertible)obj).ToDouble(CultureInfo.CurrentCulture.NumberFormat));
        }

        public override string FormatValue(double value)
        {
            return value.ToStringScientific();
        }
    }
}
