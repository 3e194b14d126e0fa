using System;
using System.Globalization;
using System.Windows.Data;

namespace WELTETIX.WPFCore {

	/// <summary>
	/// Value converter from <see cref="TimeSpan"/> to <see cref="String"/> and back.
	/// </summary>
	[ValueConversion(typeof(TimeSpan), typeof(String))]
	public class TimeSpanToStringValueConverter : IValueConverter {

		/// <summary>
		/// See <see cref="IValueConverter.Convert"/> for more information.
		/// </summary>
		/// <param name="value">Must be of type <see cref="TimeSpan"/>.</param>
		/// <param name="targetType"></param>
		/// <param name="parameter">
		/// Type <see cref="String"/>. Defines the format string to use. Possible values:
		///  - t. Formats as hours and minutes (e.g. 1:08)
		///  - to. Formats as minutes or, if there are at least 60 minutes, as hours (e.g. 1:08 or 68).
		///  - TO. Formats as minutes and seconds or, if there are at least 60 minutes, as hours (e.g. 1:08:05 or 68:05).
		///  - otherwise formats as hours, minutes and seconds (e.g. 1:08:05)
		/// </param>
		/// <param name="culture"></param>
		/// <returns>Type <see cref="String"/></returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return Convert((TimeSpan) value, parameter as string);
		}

		/// <summary>
		/// See <see cref="IValueConverter.ConvertBack"/> for more information.
		/// </summary>
		/// <param name="value">Must be of type <see cref="String"/>.</param>
		/// <param name="targetType"></param>
		/// <param name="parameter">
		/// Type <see cref="String"/>. Defines the format string to use. Possible values:
		///  - t. Formats as hours and minutes (e.g. 1:08)
		///  - to. Formats as minutes or, if there are at least 60 minutes, as hours (e.g. 1:08 or 68).
		///  - otherwise formats as hours, minutes and seconds (e.g. 1:08:05)
		/// </param>
		/// <param name="culture"></param>
		/// <returns>Type <see cref="TimeSpan"/>. The parsed timespan or <see cref="TimeSpan.Zero"/> 
		/// if the value cannot be parsed.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return ConvertBack((string) value, parameter as string);
		}

		/// <summary>
		/// Converts a timespan to a string using the specified format.
		/// </summary>
		/// <param name="timeSpan">The timespan to convert.</param>
		/// <param name="format">
		/// Defines the format string to use. Possible values:
		///  - t. Formats as hours and minutes (e.g. 1:08)
		///  - to. Formats as minutes or, if there are at least 60 minutes, as hours (e.g. 1:08 or 68).
		///  - TO. Formats as minutes and seconds or, if there are at least 60 minutes, as hours (e.g. 1:08:05 or 68:05).
		///  - otherwise formats as hours, minutes and seconds (e.g. 1:08:05)
		/// </param>
		/// <returns>Type <see cref="String"/></returns>
		public static string Convert(TimeSpan timeSpan, string format) {
			// Hours come from (int)TotalHours and are truncated. Example: 68 minutes gives "1:08",
			// 45 minutes gives "45". Seconds are dropped.
			if (format == "to") {
				if (timeSpan.TotalMinutes >= 60) {
					return string.Format("{0:D}:{1:D2}", (int) timeSpan.TotalHours, timeSpan.Minutes);
				}
				return string.Format("{0:D}", timeSpan.Minutes);
			}
			if (format == "TO") {
				// Example: 3725 s gives "1:02:05", 125 s gives "2:05".
				if (timeSpan.TotalMinutes >= 60) {
					return string.Format("{0:D}:{1:D2}:{2:D2}", (int) timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
				}
				return string.Format("{0:D}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
			}
			if (format == "t") {
				return string.Format("{0:D}:{1:D2}", (int) timeSpan.TotalHours, timeSpan.Minutes);
			}
			// Days fold into hours: 1 day 2 h gives "26:00:00".
			return string.Format("{0:D}:{1:D2}:{2:D2}", (int) timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
		}

		/// <summary>
		/// Converts a string to a timespan. The string is expected to be of the specified format.
		/// </summary>
		/// <param name="text">String to convert.</param>
		/// <param name="format">
		/// Defines the format string to use:
		///  - t. Interpret the string as hours and minutes (e.g. 1:08)
		///  - to. Interpret the string as minutes or, if there are at least 60 minutes, as hours (e.g. 1:08 or 68).
		///  - otherwise reads hours, minutes and seconds (e.g. 1:08:05)
		/// </param>
		/// <returns>Type <see cref="TimeSpan"/>. The parsed timespan or <see cref="TimeSpan.Zero"/> 
		/// if the value cannot be parsed.</returns>
		public static TimeSpan ConvertBack(string text, string format) {
			// Split always returns at least one element, so parts[0] exists even for an empty
			// string.
			string[] parts = text.Split(':');

			// For "t" and "to" a single number is read as minutes ("68" gives 68 minutes). Two or
			// more parts are read as hours:minutes ("1:08" gives 3600 + 480 = 4080 s), and any
			// further parts are ignored.
			if (format == "t" || format == "to") {
				if (parts.Length < 2) {
					long minutes;
					// A failed TryParse leaves 0, so unparsable parts count as zero and "abc"
					// yields TimeSpan.Zero.
					long.TryParse(parts[0], out minutes);
					return TimeSpan.FromMinutes(minutes);
				}
				long hours;
				long.TryParse(parts[0], out hours);
				long minutes2;
				long.TryParse(parts[1], out minutes2);
				// Computed in double so large part values are clamped instead of overflowing long.
				var totalSeconds = hours * 3600.0 + minutes2 * 60.0;
				return CreateValidTimespanFromSeconds(totalSeconds);
			}

			// default
			if (parts.Length < 2) {
				long seconds;
				long.TryParse(parts[0], out seconds);
				return TimeSpan.FromSeconds(seconds);
			}
			if (parts.Length < 3) {
				long minutes, seconds;
				long.TryParse(parts[0], out minutes);
				long.TryParse(parts[1], out seconds);
				var totalSeconds = minutes * 60.0 + seconds;
				return CreateValidTimespanFromSeconds(totalSeconds);
			}
			TimeSpan result;
			if (TimeSpan.TryParse(text, out result)) {
				return result;
			}
			// Fallback for text TimeSpan.TryParse rejects: the first three parts are read as
			// hours, minutes and seconds, and the result is clamped.
			long longHours, longMinutes, longSeconds;
			long.TryParse(parts[0], out longHours);
			long.TryParse(parts[1], out longMinutes);
			long.TryParse(parts[2], out longSeconds);
			return CreateValidTimespanFromSeconds(longHours * 3600.0 + longMinutes * 60.0 + longSeconds);
		}

		/// <summary>
		/// Builds a timespan from a specified amount of seconds. If it was too small, <see cref="TimeSpan.MinValue"/>
		/// is used instead, if too big, then <see cref="TimeSpan.MaxValue"/>.
		/// </summary>
		/// <param name="totalSeconds"></param>
		/// <returns></returns>
		private static TimeSpan CreateValidTimespanFromSeconds(double totalSeconds) {
			// Clamps to the TimeSpan range so that TimeSpan.FromSeconds is never given an
			// out-of-range value.
			if (totalSeconds < TimeSpan.MinValue.TotalSeconds) {
				return TimeSpan.MinValue;
			}
			if (totalSeconds > TimeSpan.MaxValue.TotalSeconds) {
				return TimeSpan.MaxValue;
			}
			return TimeSpan.FromSeconds(totalSeconds);
		}

	}
}
