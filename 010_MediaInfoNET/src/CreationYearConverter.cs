/*
 * Formats a creation year as text. Years at or before the sentinel year 1753, including 0, are
 * shown as an empty string; parsing and every other value use the non-negative integer rules it
 * inherits.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WELTETIX.BaseMedia
{
	public class CreationYearConverter : NonNegativeIntConverter
	{
		#region Default Members

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if(CanConvertTo(context, destinationType) == true)
			{
				int val = (int)value;

				// The value must be a boxed int, so 1753 gives "" and 1999 gives "1999" through
				// the base converter.
				if(val <= DateConstants.UnknownDate.Year)
					return string.Empty;
			}
			
			return base.ConvertTo (context, culture, value, destinationType);
		}

		#endregion
	}
}
