/*
 * Inverts a boolean in both directions for WPF data binding, so ConvertBack undoes Convert
 * exactly; a null or non-bool value makes the unboxing cast throw.
 */
using System;
using System.Windows.Data;

namespace WELTETIX.WPFCore
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolInvertValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        #endregion
    }
}
