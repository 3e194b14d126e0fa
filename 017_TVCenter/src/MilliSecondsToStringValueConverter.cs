/*
 * WPF one-way converter that formats a millisecond count as text through
 * TimeSpanToStringValueConverter with the "T" format.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace TvApp
{
	public class MilliSecondsToStringValueConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed double; unboxing any other type, such as int, throws
			// InvalidCastException.
			return WELTETIX.WPFCore.TimeSpanToStringValueConverter.Convert( TimeSpan.FromMilliseconds( (double)value ), "T" );
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new Exception( "The method or operation is not implemented." );
		}

		#endregion
	}
}
