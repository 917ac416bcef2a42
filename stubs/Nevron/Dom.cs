// Stand-in for Nevron.Dom: the numeric value formatter that axis labels use and that
// ZennoRenNevronScientificValueFormatter overrides. Written from the callers in this repository.
using System;
using System.Globalization;

namespace Nevron.Dom
{
    public class NNumericValueFormatter
    {
        public virtual string FormatValue(object obj) => FormatValue(Convert.ToDouble(obj, CultureInfo.CurrentCulture));

        public virtual string FormatValue(double value) => value.ToString(CultureInfo.CurrentCulture);
    }
}
