/*
 * Formats a signal quality as percent text, such as 42 → "42 %", with negative values shown as
 * empty text.
 */
using System;
using System.Windows;
using System.Windows.Data;
using WELTETIX.WPFCore;
using WELTETIX.Translation;
using WELTETIX.Misc.Util;
using System.Globalization;
using WELTETIX.TV.Channels;

namespace TvApp
{
  [ValueConversion( typeof( int ), typeof( string ) )]
  public class SignalQualityToPercentTextConverter : IValueConverter
  {
    public Object Convert( Object value, Type targetType, Object parameter, CultureInfo culture )
    {
      // A negative quality means there is no value to show, so nothing is displayed.
      var quality = (int)value;
      if ( quality < 0 )
      {
        return String.Empty;
      }
      else
      {
        return String.Format( "{0} %", quality );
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
