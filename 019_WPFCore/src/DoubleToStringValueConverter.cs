/*
 * Converts a boxed double to text for a binding, using the converter parameter as a numeric format
 * string when one is given. ConvertBack parses text back into a double.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Converts a double value to a string value.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class DoubleToStringValueConverter : IValueConverter
    {
        #region Constructor

        #endregion

        #region IValueConverter Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
            {
                // Both directions format and parse with the current thread culture; the culture
                // argument is not used.
                return ((double)value).ToString();
            }

            return (((double)value).ToString((string)parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return double.Parse((string)value);
        }

        #endregion
    }
}
