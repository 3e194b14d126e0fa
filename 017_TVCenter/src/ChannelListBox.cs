/*
 * Channel list box whose item containers are ChannelListBoxItems. With DoCheckAvailability set,
 * each container gets the bound MediaPlayer and so checks channel availability. Otherwise
 * containers skip the check and stay enabled.
 */
#pragma warning disable 1591

namespace TvApp
{
  using System.Windows;
  using System.Windows.Controls;
  using WELTETIX.WPFCoreMedia;

  public class ChannelListBox : ListBox
  {
    #region MediaPlayerProperty

    public static readonly DependencyProperty MediaPlayerProperty
      = DependencyProperty.Register(
      "MediaPlayer",
      typeof(IMediaPlayer),
      typeof(ChannelListBox),
      new UIPropertyMetadata(null)
    );

    public IMediaPlayer MediaPlayer
    {
      get { return (IMediaPlayer)GetValue(MediaPlayerProperty); }
      set { SetValue(MediaPlayerProperty, value); }
    }

    #endregion

    /// <summary>
    /// Plain property read only when containers are generated, so changing it does not affect items
    /// already created.
    /// </summary>
    public bool DoCheckAvailability { get; set; }

    protected override DependencyObject GetContainerForItemOverride()
    {
      if (!DoCheckAvailability)
      {
        return new ChannelListBoxItem();
      }

      return new ChannelListBoxItem(MediaPlayer);
    }
  }
}
