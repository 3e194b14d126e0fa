/*
 * Formats a DateTime for display as short date, short time and full weekday name; ConvertBack
 * always throws, so the converter suits only one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;

using WELTETIX.TV.Tasks;

namespace TvApp
{
	public class ExecutionTimeToStringValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			DateTime executionTime = (DateTime)value;
			// The format strings use the current thread culture rather than the culture parameter,
			// giving the date, two spaces, the time, four spaces, then the weekday name.
			return string.Format("{0}  {1}    {2}", executionTime.ToString("d"), executionTime.ToString("t"), executionTime.ToString("dddd"));
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
