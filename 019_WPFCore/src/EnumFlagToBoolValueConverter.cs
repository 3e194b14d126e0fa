/*
 * A binding converter that reports whether an enum value shares any bit with the flags named in
 * the converter parameter. A value that is not an enum, or a parameter that is not a string, gives
 * UnsetValue, and ConvertBack always returns UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace WELTETIX.WPFCore
{
	[ValueConversion(typeof(Enum), typeof(Boolean))]
	public class EnumFlagToBoolValueConverter : IValueConverter
	{
       public object Convert(object value, Type targetType, object parameter,CultureInfo culture)
        {
            if(value==null || !typeof(Enum).IsAssignableFrom(value.GetType()))
                return DependencyProperty.UnsetValue;
            if(parameter==null || !(parameter is string))
                return DependencyProperty.UnsetValue;
            // The parameter is parsed against the value's own enum type, and Enum.Parse also
            // accepts comma-separated names that combine their bits.
            object valueToCompare = Enum.Parse(value.GetType(), parameter as string);
            // True when any bit overlaps; a parameter with bits 1|2 and a value with bit 2 gives
            // true. A flag whose value is 0 always gives false. The unboxing casts need an enum
            // whose underlying type is int.
            return ((int)valueToCompare & (int)value) != 0;
        }

        public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
