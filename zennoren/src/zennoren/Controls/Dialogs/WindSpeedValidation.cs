/*
 * WPF validation rule that accepts any text CCommonFunctions.TryStrToDouble reads as a number of
 * zero or more; empty or unparsable text fails.
 */
using System.Globalization;
using System.Windows.Controls;
using telrara.Common;

namespace zennoren.Controls.Dialogs
{
    public class WindSpeedValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = System.Convert.ToString(value);
            string errorMessage = "Введите положительное число";

            if (string.IsNullOrEmpty(stringValue))
                return new ValidationResult(false, errorMessage);

            bool correct = CCommonFunctions.TryStrToDouble(stringValue, out double wind);
            // Zero passes, and no upper limit is checked.
            if (correct && wind >= 0)
                return new ValidationResult(true, null);

            return new ValidationResult(false, errorMessage);
        }
    }
}
