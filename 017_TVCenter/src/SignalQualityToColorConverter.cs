/*
 * Maps a signal quality value to a background brush: transparent below 0, light red under 15,
 * light yellow under 60, and light green otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using WELTETIX.WPFCore;
using WELTETIX.Translation;
using WELTETIX.TV.Channels;


namespace TvApp
{
  [ValueConversion( typeof( int ), typeof( Brush ) )]
  public class SignalQualityToColorConverter :  IValueConverter
  {
    public Object Convert( Object value, Type targetType, Object parameter, CultureInfo culture )
    {
      // The unboxing cast throws if the bound value is not an int.
      var quality = (int)value;
      if ( quality < 0 )
      {
        return new SolidColorBrush( Colors.Transparent );
      }
      else if ( quality < 15 )
      {
        return new SolidColorBrush( Color.FromRgb( 255, 128, 128 ) );
      }
      else if ( quality < 60 )
      {
        return new SolidColorBrush( Color.FromRgb( 255, 255, 128 ) );
      }
      else
      {
        return new SolidColorBrush( Color.FromRgb( 128, 255, 128 ) );
      }
    }

    /// <summary>
    /// One-way conversion only.
    /// </summary>
    public Object ConvertBack( Object value, Type targetType, Object parameter, CultureInfo culture )
    {
      throw new NotSupportedException( );
    }
  }
}
