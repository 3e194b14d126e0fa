/*
 * Extends ChannelList with one routine that sends a property-change notification either to the
 * list itself or down to its channels.
 */
using WELTETIX.TV.Channels;
using WELTETIX.WPFCore;

namespace TvApp {
  public class AppChannelListBase : ChannelList {

    #region ctors
    public AppChannelListBase() { }

    public AppChannelListBase(IChannelManager channelManager) : base(channelManager) { }
    #endregion

    #region methods
    public virtual void FirePropertyChanged(string changedPropertyName) {
      switch (changedPropertyName) {
        case "ChannelList":
          OnPropertyChanged(changedPropertyName);
          break;
        // Any other name is forwarded to every channel that is an AppChannel; channels of other
        // types are skipped silently.
        default:
          foreach (IChannelBase channel in Channels) {
            AppChannel appChnl = channel as AppChannel;
            if (appChnl != null)
              appChnl.FirePropertyChanged(changedPropertyName);
          }
          break;
      }
    }
    #endregion
  }
}
