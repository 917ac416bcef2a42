/*
 * WPF validation rule that accepts text CCommonFunctions.TryStrToDouble reads as a number from 0
 * to 61; empty or unparsable text fails with one message.
 */
using System.Globalization;
using System.Windows.Controls;
using telrara.Common;

namespace zennoren.Controls.Dialogs
{
    public class TemperatureValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = System.Convert.ToString(value);
            string errorMessage = "Введите значение от 0 до 61";

            if (string.IsNullOrEmpty(stringValue))
                return new ValidationResult(false, errorMessage);

            bool correct = CCommonFunctions.TryStrToDouble(stringValue, out double temperature);
            // Both bounds are inclusive: 61 passes, 61.5 and -0.1 fail.
            if (correct && temperature >= 0 && temperature <= 61)
                return new ValidationResult(true, null);

            return new ValidationResult(false, errorMessage);
        }
    }
}
