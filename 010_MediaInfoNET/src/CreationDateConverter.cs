/*
 * Converts creation dates to and from text and adds bare-year input: a string made only of digits
 * becomes January 1 of that year. Anything else falls through to the standard DateTimeConverter.
 * When formatting to a string, a date at or before the DateConstants sentinel becomes an empty
 * string, so unknown dates show as blank.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WELTETIX.BaseMedia
{
	public class CreationDateConverter : DateTimeConverter
	{
		#region Default Members

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if(value is string)
			{
				string str = (string)value;

				// Empty text maps to January 1 of the sentinel year, which is the unknown date
				// itself.
				if(str.Length == 0)
				{
					DateTime dt = DateConstants.UnknownDate;
					return new DateTime(dt.Year, 1, 1);
				}

				// Any character outside 0–9, including a sign, a space or a separator, sends the
				// text to the base DateTime parser.
				bool isInt = true;
				foreach(char c in str)
					if((c < '0') || (c > '9'))
					{
						isInt = false;
						break;
					}

				if(isInt == true)
				{
					int year = int.Parse(str);
					// Two-digit years pivot at 50: "49" becomes 2049 and "50" becomes 1950. Longer
					// values such as "123" are kept as they are and are then raised by the clamp
					// below.
					if(year < 100)
						year += (year < 50) ? 2000 : 1900;

					// Years before the sentinel clamp to 1753, so "0005" becomes 1753-01-01 and
					// later displays as blank.
					if(year < DateConstants.UnknownDate.Year)
						year = DateConstants.UnknownDate.Year;

					return new DateTime(year, 1, 1);
				}
			}

			return base.ConvertFrom (context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if(destinationType == typeof(string))
			{
				// Assumes the value is a DateTime whenever the target is a string.
				DateTime dt = (DateTime)value;

				if(dt <= DateConstants.UnknownDate)
					return string.Empty;
			}
			
			return base.ConvertTo (context, culture, value, destinationType);
		}

		#endregion
	}
}
