/*
 * Converts between an AmplifierMode and a bool for WPF bindings: APP_IN_USE reads as true and any
 * other mode as false, while false converts back to APP_IS_FORBIDDEN.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using WELTETIX.TV.Configuration;

namespace TvApp
{
    public class AmplifierModeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return (AmplifierMode) value == AmplifierMode.APP_IN_USE;
        }

        public object ConvertBack(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return (bool) value ? AmplifierMode.APP_IN_USE : AmplifierMode.APP_IS_FORBIDDEN;
        }
    }
}
