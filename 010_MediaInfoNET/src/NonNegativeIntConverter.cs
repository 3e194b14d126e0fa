/*
 * Converts between text and int while rejecting negative input: parsing goes through uint and
 * returns null instead of throwing on bad text. Formatting is a plain ToString.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WELTETIX.BaseMedia
{
	public class NonNegativeIntConverter : TypeConverter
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
				try
				{
					// Text such as "-5" or "abc" makes uint.Parse throw; the catch turns that into
					// null, so callers must expect a null result.
					return (int)(uint.Parse((string)value));
				}
				catch
				{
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
			// Uses the value's own ToString, ignoring the culture argument.
			if(CanConvertTo(context, destinationType) == true)
				return value.ToString();
			
			return base.ConvertTo (context, culture, value, destinationType);
		}

		#endregion
	}
}
