/*
 * List item that enables or disables itself on Loaded, according to whether the channel in its
 * DataContext is available. The configured channel checker decides. It receives the underlying
 * player only when the given media player is a PvrMediaPlayer, otherwise null. Items built with
 * the parameterless constructor skip the check and are always enabled.
 */
namespace TvApp
{
  using System.Windows;
  using System.Windows.Controls;

  using WELTETIX.TV.Channels;
  using WELTETIX.TV.Configuration;
  using WELTETIX.TV.Helper;
  using WELTETIX.TV.PvrManager;
  using WELTETIX.WPFCoreMedia;

  public class ChannelListBoxItem : ListBoxItem
  {
    public ChannelListBoxItem()
      : this(null)
    {
      // Set after the chained constructor has run, so the Loaded handler sees it.
      m_SkipAvailabilityCheck = true;
    }

    public ChannelListBoxItem(IMediaPlayer player)
      : base()
    {
      m_MediaPlayer = player;

      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      var c = this.DataContext as ChannelBase;
      var checker = App.Current.TvContext.Configuration.ChannelChecker;

      bool isEnabled = m_SkipAvailabilityCheck;
      if (!isEnabled)
      {
        // Any player that is not a PvrMediaPlayer, including null, gives the checker a null
        // player.
        IPlayer player = (m_MediaPlayer as PvrMediaPlayer) == null ? null : (m_MediaPlayer as PvrMediaPlayer).Player;
        isEnabled = checker.IsAvailable(c, player);
      }

      this.IsEnabled = isEnabled;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
    }

    private IMediaPlayer m_MediaPlayer;

    private bool m_SkipAvailabilityCheck;
  }
}
