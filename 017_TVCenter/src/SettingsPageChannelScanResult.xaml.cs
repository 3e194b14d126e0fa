/*
 * Shows the channels found by a scanner as a tree of groups: satellite, terrestrial and radio.
 * Each group keeps a live, filtered copy of the scanner's channel collection and counts the
 * scrambled entries. A template selector draws group nodes and channel leaves differently, and
 * nested lists expand their parent item once they load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using WELTETIX.WPFCore;
using WELTETIX.TV.Channels;
using WELTETIX.Translation;

namespace TvApp
{
	/// <summary>
	/// Interaction logic for SettingsPageChannelScanResult.xaml
	/// </summary>
	public partial class SettingsPageChannelScanResult : UserControl
	{
    #region TreeView Nodes
    /// <summary>
    /// Holds only the channels of one ChannelType. It follows the source collection's Add and Reset
    /// notifications and raises property changes so the group header text and the scrambled
    /// indicators update.
    /// </summary>
    class ChannelList : ObservableCollection<IDeviceChannel>
    {
      public ChannelList( ChannelType channelType, IList<IDeviceChannel> channels )
      {
        m_ChannelType = channelType;
        m_nScrambled = 0;

        // Populate items.
        Add( channels );

        // Update items added later.
        INotifyCollectionChanged notifier = channels as INotifyCollectionChanged;
        if ( notifier != null )
        {
          notifier.CollectionChanged += OnCollectionChanged;
        }
      }

      #region Properties
      public string DisplayName
      {
        get
        {
          // Example header: the translated type name, then the count, then the localized word for
          // channels, such as "Radio - 12 Channels".
          return String.Format( "{0} - {1} {2}", 
            TranslatorHelper.EnumGetValue( typeof( ChannelType ), m_ChannelType ),
            Count,
            ((ITranslate)Translator.Global).Localize( "Settings.ChannelScanResult.Channels" ) );
        }
      }

      public bool HasScrambled
      {
        get { return m_nScrambled > 0; }
      }

      public int ScrambledCount
      {
        get { return m_nScrambled; }
      }
      #endregion


      #region Private Methods
      private void OnCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
        if ( e.Action == NotifyCollectionChangedAction.Add )
        {
          Add( e.NewItems );
        }
        else if ( e.Action == NotifyCollectionChangedAction.Reset )
        {
          // A Reset on the source empties this group and clears the scrambled count, so the next
          // additions recount from zero.
          Clear( );
          m_nScrambled = 0;

          // Raise notification.
          OnPropertyChanged( new PropertyChangedEventArgs( "DisplayName" ) );
          OnPropertyChanged( new PropertyChangedEventArgs( "HasScrambled" ) );
          OnPropertyChanged( new PropertyChangedEventArgs( "ScrambledCount" ) );
        }
      }

      /// <summary>
      /// This overload takes any enumerable, so it serves both the initial list and e.NewItems;
      /// items are cast to IDeviceChannel, and those of other types are skipped. Any ScrambleMode
      /// other than Unscrambled counts as scrambled.
      /// </summary>
      private void Add( System.Collections.IEnumerable channels )
      {
        foreach ( IDeviceChannel channel in channels )
        {
          if ( channel.ChannelType == m_ChannelType )
          {
            Add( channel );
            if ( channel.Scrambled != WELTETIX.Misc.Media.ScrambleMode.Unscrambled )
            {
              ++m_nScrambled;
            }
          }
        }

        OnPropertyChanged( new PropertyChangedEventArgs( "DisplayName" ) );
        OnPropertyChanged( new PropertyChangedEventArgs( "HasScrambled" ) );
        OnPropertyChanged( new PropertyChangedEventArgs( "ScrambledCount" ) );
      }
      #endregion


      #region Data
      private ChannelType m_ChannelType;
      private int m_nScrambled;
      #endregion
    }
    #endregion


    #region DataTemplateSelector
    class TreeViewTemplateSelector : DataTemplateSelector
    {
      public override System.Windows.DataTemplate SelectTemplate( object item, System.Windows.DependencyObject container )
      {
        String templateName = (item is ChannelList) ? "TreeViewTemplateChannelList" : "TreeViewTemplateChannel";
        // FindResource throws if no resource with that key is reachable from the container.
        return (DataTemplate)((FrameworkElement)container).FindResource( templateName );
      }
    }
    #endregion


    #region Constructors
    /// <summary>
    /// Constructor.
    /// </summary>
    public SettingsPageChannelScanResult( ) : this( null )
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="scanner">Scanner whose channels are displayed.</param>
    internal SettingsPageChannelScanResult( Scanner scanner )
    {
      InitializeComponent( );

      // Set in code rather than in the XAML; the selector relies on resources defined for this
      // control.
      m_TreeView.ItemTemplateSelector = new TreeViewTemplateSelector( );
      Scanner = scanner;
    }
    #endregion


    #region Properties
    public Scanner Scanner
    {
      get
      {
        return m_Scanner;
      }
      set
      {
        m_Scanner = value;
        List<ChannelList> channels = new List<ChannelList>( );
        if ( m_Scanner != null )
        {
          // DVB-T scanners get no satellite group and DVB-S scanners no terrestrial group; other
          // tuner types get both. The radio group is always added. Each group listens to the same
          // Channels collection.
          if ( m_Scanner.TunerType != Interop.TaldeVel._TunerType.TunerType_DvbT )
            channels.Add( new ChannelList( ChannelType.Satellite, m_Scanner.Channels ) );
          if ( m_Scanner.TunerType != Interop.TaldeVel._TunerType.TunerType_DvbS )
            channels.Add( new ChannelList( ChannelType.Terrestrial, m_Scanner.Channels ) );
          channels.Add( new ChannelList( ChannelType.Radio, m_Scanner.Channels ) );
        }
        // A null scanner leaves the tree empty.
        m_TreeView.ItemsSource = channels;
      }
    }

    public bool ShowDescription
    {
      get
      {
        // IsVisible also depends on the element being shown on screen, so this can read false
        // after setting true.
        return m_Description.IsVisible;
      }
      set
      {
        if ( value )
        {
          m_Description.Visibility = Visibility.Visible;
          m_TreeView.Margin = new Thickness( 30 );
        }
        else
        {
          m_Description.Visibility = Visibility.Collapsed;
          m_TreeView.Margin = new Thickness( 0 );
        }
      }
    }
    #endregion



    #region Private Methods
    private void OnSubTreeViewLoaded( object sender, RoutedEventArgs e )
    {
      // Expands the tree item that hosts the loaded sub-tree, so groups open already expanded.
      TreeViewItem item = VisualTree.FindAssignableParent<TreeViewItem>( sender as DependencyObject );
      if ( item != null )
      {
        item.IsExpanded = true;
      }
    }
    #endregion

    #region Data
    private Scanner m_Scanner;
    #endregion
  }
}
