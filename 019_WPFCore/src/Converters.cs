/*
 * Two WPF value converters build a CornerRadius for bindings, with the corners chosen by a
 * CornerRadiusValueConverterParam flag value passed as ConverterParameter. The first turns a
 * double into a radius of half that size. The second copies the chosen corners of an existing
 * radius and sets the rest to zero. Both convert one way only, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Converts a double to a CornerRadius of half its value, applied to the corners selected by the parameter.
    /// </summary>
	[ValueConversion(typeof(double), typeof(CornerRadius))]
    public class DoubleToCornerRadiusValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed double; any other numeric type, such as a boxed int,
            // throws InvalidCastException.
            double dbl = (double)(value);

			// The radius is half the bound value, e.g. 20 becomes 10.
			dbl /= 2;
            // With no parameter, every corner gets the halved value.
            if (parameter == null)
            {
                return new CornerRadius(dbl);
            }

            CornerRadius cr = new CornerRadius(0);

            // The parameter must already be the enum value, so a plain string would fail this
            // cast. Example: value 20 with TopLeft | BottomLeft gives TopLeft 10, BottomLeft 10
            // and 0 on both right corners.
            CornerRadiusValueConverterParam crParam = ((CornerRadiusValueConverterParam)parameter);
            if ((crParam & CornerRadiusValueConverterParam.TopLeft) != CornerRadiusValueConverterParam.None)
            {
                cr.TopLeft = dbl;
            }
            if ((crParam & CornerRadiusValueConverterParam.TopRight) != CornerRadiusValueConverterParam.None)
            {
                cr.TopRight = dbl;
            }
            if ((crParam & CornerRadiusValueConverterParam.BottomLeft) != CornerRadiusValueConverterParam.None)
            {
                cr.BottomLeft = dbl;
            }
            if ((crParam & CornerRadiusValueConverterParam.BottomRight) != CornerRadiusValueConverterParam.None)
            {
                cr.BottomRight = dbl;
            }

            return cr;
        }
        /// <summary>
        /// Write-back is not supported, so a TwoWay binding that pushes a value back throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Keeps only the corners of a CornerRadius that are selected by the parameter.
    /// </summary>
	[ValueConversion(typeof(CornerRadius), typeof(CornerRadius))]
    public class CornerRadiusValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no parameter the radius passes through unchanged. With one, unselected corners
            // become 0, e.g. (8,8,8,8) with TopRight keeps only TopRight at 8.
            if (parameter != null)
            {
                CornerRadiusValueConverterParam param = (CornerRadiusValueConverterParam)parameter;
                CornerRadius outerRadius = (CornerRadius)value;

                CornerRadius innerRadius = new CornerRadius(0.0);
                if ((param & CornerRadiusValueConverterParam.TopLeft) != CornerRadiusValueConverterParam.None)
                    innerRadius.TopLeft = outerRadius.TopLeft;
                if ((param & CornerRadiusValueConverterParam.TopRight) != CornerRadiusValueConverterParam.None)
                    innerRadius.TopRight = outerRadius.TopRight;
                if ((param & CornerRadiusValueConverterParam.BottomLeft) != CornerRadiusValueConverterParam.None)
                    innerRadius.BottomLeft = outerRadius.BottomLeft;
                if ((param & CornerRadiusValueConverterParam.BottomRight) != CornerRadiusValueConverterParam.None)
                    innerRadius.BottomRight = outerRadius.BottomRight;

                return innerRadius;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
