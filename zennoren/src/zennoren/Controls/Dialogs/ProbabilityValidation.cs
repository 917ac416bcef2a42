/*
 * WPF validation rule that accepts only text parsing as an integer from 0 to 99; empty text,
 * decimals and 100 all fail with the same message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace zennoren.Controls.Dialogs
{
    public class ProbabilityValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = System.Convert.ToString(value);
            string errorMessage = "Введите целое число от 0 до 99";
            if (string.IsNullOrEmpty(stringValue))
                return new ValidationResult(false, errorMessage);

            // cultureInfo is not used; int.TryParse allows surrounding whitespace and a sign, so "
            // 5" passes.
            bool correct = int.TryParse(stringValue, out int wind);
            if (correct && wind >= 0 && wind < 100)
                return new ValidationResult(true, null);

            return new ValidationResult(false, errorMessage);
        }
    }
}
