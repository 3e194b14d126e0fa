/*
 * Converts a bound channel to the short number shown for it in the UI. When the settings ask for
 * major/minor ids it formats those, otherwise it shows the channel's one-based position in the
 * current channel list, and it returns "-" for anything it cannot resolve.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using WELTETIX.WPFCore;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;

namespace TvApp
{
  #region ChannelToIndexDisplayConverter (binding converter)
  public class ChannelToIndexDisplayConverter : IValueConverter
  {
    private const string ErrorChannel = "-";

    public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
    {
      if ( value == null )
      {
        return ErrorChannel;
      }

      var app = App.Current;
      if ( app == null )
      {
        return ErrorChannel;
      }

#region Major minor channel ids
      var channel = value as IChannelBase;
      if ( channel == null )
      {
        return ErrorChannel;
      }
      // This setting takes precedence: the list index is never consulted once major/minor ids are
      // enabled.
      if ( app.SettingsBag.UseMajorMinorChannelIds )
      {
        return ChannelHelper.ChannelNo2String( channel.MajorChannelNo, channel.MinorChannelNo );
      }
#endregion

      if ( app.TvContext == null )
      {
        return "No channel index";
      }

      int index = channel.ChannelListIndex;
      // A negative stored index means the position is not cached, so the channel list is searched
      // instead; device channels are looked up by their virtual channel id rather than their own
      // id.
      if ( index < 0 )
      {
        int id = (channel is IDeviceChannel) ? (channel as IDeviceChannel).VirtualChannelId : channel.Id;
        index = app.TvContext.ChannelList.IndexOf( id );
      }

      if ( index < 0 )
      {
        return ErrorChannel;
      }
      else
      {
        // The list index is zero-based, so index 0 is shown as "1".
        return (index + 1).ToString( );
      }
    }

    public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
    {
      throw new Exception( "The method or operation is not implemented." );
    }
  }
  #endregion
}
