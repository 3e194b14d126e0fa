using System;
using System.Globalization;
using System.Windows.Data;

using WELTETIX.Translation;

namespace WELTETIX.WPFCore {
	/// <summary>
	/// Value converter from <see cref="TimeSpan"/> to <see cref="String"/>.
	/// Returns the time span in the format of "time [unit]".
	/// So 82 seconds (1 minute and 22 seconds) will be returned as "1:22 Minutes".
	/// Other example: 31 hours and 10 minutes will be returned as "31:10 Hours"
	/// </summary>
	[ValueConversion(typeof(TimeSpan), typeof(String))]
	public class TimeSpanUnitToStringValueConverter : IValueConverter {

		#region IValueConverter implementation
		/// <summary>
		/// See <see cref="IValueConverter.Convert"/> for more information.
		/// </summary>
		/// <param name="value">Must be of type <see cref="TimeSpan"/>.</param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns>Type <see cref="String"/></returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// A null or non-TimeSpan value throws.
			return Convert((TimeSpan) value);
		}

		/// <summary>
		/// Converting back is not supported.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns>Never returns.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
		#endregion

		public static string Convert(TimeSpan timeSpan) {
			string time;
			string unit;
			// One hour or more. TotalHours is truncated, so days fold into hours: 31 hours 10
			// minutes gives "31:10". Seconds appear only when nonzero: 3725 seconds gives
			// "1:02:05".
			if (timeSpan.TotalMinutes >= 60) {
				unit = "Hours";
				if (timeSpan.Seconds > 0) {
					time = string.Format("{0:D}:{1:D2}:{2:D2}", (int) timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
				} else {
					time = string.Format("{0:D}:{1:D2}", (int) timeSpan.TotalHours, timeSpan.Minutes);
				}
			} else if (timeSpan.TotalSeconds >= 60) {
				unit = "Minutes";
				if (timeSpan.Seconds > 0) {
					// 82 seconds gives "1:22", while exactly 120 seconds gives "2".
					time = string.Format("{0:D}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
				} else {
					time = string.Format("{0:D}", timeSpan.Minutes);
				}
			} else {
				unit = "Seconds";
				// Fractions of a second are dropped (0.5 seconds gives "0"), and negative spans
				// always land here.
				time = string.Format("{0:D}", timeSpan.Seconds);
			}
			return string.Format("{0} {1}", time, Translator.Global.Localize(unit));
		}
	}
}
