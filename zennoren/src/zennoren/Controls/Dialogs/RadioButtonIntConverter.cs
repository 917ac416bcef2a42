using System;
using System.Windows.Data;

namespace zennoren.Controls.Dialogs
{
    public class RadioButtonIntConverter : IValueConverter
    {
        // возвращает True, когда значения совпадают
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The ConverterParameter must be an integer string, or int.Parse throws.
            return value != null && value.Equals(int.Parse(parameter.ToString()));
        }

        // возвращает значение параметра, только когда RadioButton отмечен
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
                // An unchecked button returns DoNothing, so only the checked button writes back
                // its value.
                return (bool)value ? int.Parse(parameter.ToString()) : Binding.DoNothing; //Binding.DoNothing - если RadioButton не отмечен
        }
    }
}
