/*
 * Converts a duration held as a long tick count to and from clock-style text. Parsing accepts "s",
 * "m:s" or "h:m:s", pads the shorter forms with leading zero fields and returns ticks, or null if
 * the text cannot be parsed. Formatting drops the hour field when the hour component is zero.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WELTETIX.BaseMedia
{
	public class DurationConverter : TypeConverter
	{
		#region Default Members

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;

			return base.CanConvertFrom (context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if(CanConvertFrom(context, value.GetType()) == true)
			{
				string val = (string)value;

				// Padding example: "45" becomes "00:00:45" and "3:05" becomes "00:03:05". Three or
				// more parts are passed to TimeSpan.Parse unchanged.
				string[] elem = val.Split(':');
				if(elem.Length == 1)
					val = "00:00:" + val;
				else if(elem.Length == 2)
					val = "00:" + val;

				try
				{ 
					return System.TimeSpan.Parse(val).Ticks; 
				}
				catch
				{
					// Unparsable text yields null instead of throwing, so callers must handle a
					// null result.
					return null;
				}
			}
			
			return base.ConvertFrom (context, culture, value);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(string))
				return true;

			return base.CanConvertTo (context, destType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if(CanConvertTo(context, destinationType) == true)
			{
				// The value must be a boxed long holding ticks.
				System.TimeSpan ts = System.TimeSpan.FromTicks((long)value);

				// Example: 3725 s (1 h 2 min 5 s) gives "1:02:05", and 125 s gives "2:05". Hours
				// use TotalHours, so they can exceed 23 in the formatted text.
				if(ts.Hours > 0)
					return string.Format ("{0}:{1}:{2}", ((int)ts.TotalHours).ToString("D"), ts.Minutes.ToString("D2"), ts.Seconds.ToString("D2"));
				else
					return string.Format ("{0}:{1}", ts.Minutes.ToString("D"), ts.Seconds.ToString("D2"));
			}

			return base.ConvertTo (context, culture, value, destinationType);
		}

		#endregion
	}
}
