/*
 * Type converters that map enum values to translated display names and back.
 * LocalizedEnumConverter builds a value-to-name table once per instance from HelperMediaItem and
 * matches names case-insensitively when parsing. MediaRatingConverter binds it to MediaRatings.
 * ParentalControlConverter keeps a fixed nine-entry array indexed by the integer value instead of
 * a table.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Collections;

namespace WELTETIX.BaseMedia
{
	public class LocalizedEnumConverter : TypeConverter
	{
		#region Members

		/// <summary>
		/// Maps each enum value to its translated name; it is filled in the constructor and only
		/// read after that.
		/// </summary>
		Hashtable m_Names = new Hashtable();

		#endregion

		#region Constructors

		public LocalizedEnumConverter(Type enumType)
		{
            // Translation happens once, when the converter is constructed, so names reflect the
            // language active at that moment.
            foreach (object value in HelperMediaItem.EnumGetValues(enumType))
                m_Names[value] = HelperMediaItem.EnumTranslate(enumType, value);
		}

		#endregion

		#region Default Members

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;

			return base.CanConvertFrom (context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Searches the translated names case-insensitively and returns the first matching enum
			// value. If two values share a name, which one is returned depends on Hashtable order.
			// With no match, conversion falls to the base converter.
			if(CanConvertFrom(context, value.GetType()) == true)
				foreach(object key in m_Names.Keys)
					if(string.Compare((string)m_Names[key], (string)value, true) == 0)
						return key;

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
			// A value missing from the table makes the indexer return null rather than throw.
			if(CanConvertTo(context, destinationType) == true)
				return m_Names[value];
			
			return base.ConvertTo (context, culture, value, destinationType);
		}

		#endregion
	}

	/// <summary>
	/// Binds the localized converter to MediaRatings for property grids.
	/// </summary>
	public class MediaRatingConverter : LocalizedEnumConverter
	{
		public MediaRatingConverter() 
            : base(typeof(MediaRatings))
		{
		}
	}

    /// <summary>
    /// Converts ParentalControls values by integer position 0 through 8, and relies on those being
    /// the only values.
    /// </summary>
    public class ParentalControlConverter : TypeConverter
    {
        #region Members

        private string[] m_Names;

        #endregion

        #region Constructors

        public ParentalControlConverter()
        {
            m_Names = new string[9];
            // Each name is translated from the plain integer i, not from a boxed enum value.
            for (int i = 0; i <= 8; i++)
                m_Names[i] = HelperMediaItem.EnumTranslate(typeof(ParentalControls), i);
        }

        #endregion

        #region Default Members

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (CanConvertFrom(context, value.GetType()) == true)
            {
                // The first case-insensitive match gives the index, which is cast back to
                // ParentalControls.
                for (int i = 0; i < m_Names.Length; i++)
                    if (string.Compare(m_Names[i], (string)value, true) == 0)
                        return (ParentalControls)i;
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            if (destType == typeof(string))
                return true;

            return base.CanConvertTo(context, destType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The value is cast to int and used as an array index, so it must lie between 0 and 8.
            if (CanConvertTo(context, destinationType) == true)
                return m_Names[(int)value];

            return base.ConvertTo(context, culture, value, destinationType);
        }

        #endregion
    }
}
