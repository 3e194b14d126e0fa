/*
 * Converts a boxed int to text for a binding, using the converter parameter as a numeric format
 * string when one is given. ConvertBack parses text back into an int.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Converts an int value to a string value.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class IntToStringValueConverter : IValueConverter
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
                return ((int)value).ToString();
            }

            return (((int)value).ToString((string)parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return int.Parse((string)value);
        }

        #endregion
    }
}
