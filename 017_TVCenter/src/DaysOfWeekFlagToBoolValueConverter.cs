using System;
using System.Windows.Data;
using WELTETIX.TV.Tasks;
using System.Globalization;

namespace TvApp
{
    /// <summary>
    /// DaysOfWeekFlagToBoolValueConverter.
    /// </summary>
    [ValueConversion(typeof(DayOfWeek), typeof(string))]
    public class DaysOfWeekFlagToBoolValueConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Convert DaysOfWeek to Bool.
        /// <param name="values">DaysOfWeek.</param>
        /// <param name="targetType">targetType.</param>
        /// <param name="parameter">parameter.</param>
        /// <param name="culture">culture.</param>
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            DaysOfWeek dows = (DaysOfWeek)values[0];
            // values[1] is taken as a day index and turned into its flag bit, e.g. Tuesday (2)
            // gives 1 << 2 = 4.
            DaysOfWeek val = (DaysOfWeek)(1 << (int)values[1]);
            // True only when that day's bit is set in the first value.
            return (dows & val) == val;
        }

        /// <summary>
        /// Convert bool back to DaysOfWeek
        /// <param name="value">value.</param>
        /// <param name="targetTypes">targetTypes.</param>
        /// <param name="parameter">parameter.</param>
        /// <param name="culture">culture.</param>
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only the one-way direction is supported.
            throw new NotImplementedException();
        }
        #endregion
    }
}
