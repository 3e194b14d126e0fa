/*
 * Channel picker control that shows the channels of the current channel list in a templated
 * ChannelListBox, with a search box that filters by display name. It is built either from a
 * ChannelMediaPlayerContext, whose lists and current list are bound to it, or from a single
 * channel, where all lists come from the application TV context. Setting CurrentChannelList
 * rebuilds a CollectionViewSource, which the list box shows through FilterChannel and a sort
 * description built from SortPropertyName and IsSortAscending. Enter, a click on an item, a
 * device-channel menu entry or Escape finishes: Selected fires if the channel changed, and IsOpen
 * is cleared, closing the hosting popup. PVR acquisition changes queue one deferred rebuild at a
 * time.
 */
#pragma warning disable 1591

namespace TvApp
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Markup;
  using System.Windows.Media;
  using System.Windows.Threading;

  using WELTETIX.Misc.Util;
  using WELTETIX.Translation;
  using WELTETIX.TV;
  using WELTETIX.TV.Channels;
  using WELTETIX.TV.Configuration;
  using WELTETIX.TV.Epg;
  using WELTETIX.TV.Helper;
  using WELTETIX.TV.PvrManager;
  using WELTETIX.WPFCore;
  using WELTETIX.WPFCoreMedia;

  using Interop.TaldeVel;
  using IChannelList = WELTETIX.TV.Channels.IChannelList;
  using IChannel = WELTETIX.TV.Channels.IChannel;
  using Window = System.Windows.Window;

  /// <summary>
  /// Parts are looked up in OnApplyTemplate and any of them may be missing; the selector part is
  /// used only if it is a ChannelListBox.
  /// </summary>
  [TemplatePart(Name = "PART_ChannelSelector", Type = typeof(Selector))]
  [TemplatePart(Name = "PART_ComboBoxChannelLists", Type = typeof(ComboBox))]
  [TemplatePart(Name = "PART_SearchTextBox", Type = typeof(WELTETIX.WPFCore.SearchTextBox))]
  public class ChannelSelectorView : Control, IDisposable
  {
    #region Fields

    /// <summary>
    /// Defaults to on. It is passed to the list box for its containers and read directly by
    /// FilterChannel, which then hides channels whose Available is zero or less.
    /// </summary>
    private bool m_DoCheckAvailability = true;

    #endregion

    #region Constructors

    /// <summary>
    /// Registers all dependency properties. The callbacks on CurrentChannelList, IsSortAscending,
    /// SortPropertyName and IsOpen rebuild the view, re-sort or open and close the popup.
    /// </summary>
    static ChannelSelectorView()
    {
      ChannelMediaPlayerContextProperty = DependencyProperty.Register(
        "ChannelMediaPlayerContext",
        typeof(ChannelMediaPlayerContext),
        typeof(ChannelSelectorView),
        new UIPropertyMetadata(null)
        );

      ChannelListsProperty = DependencyProperty.Register(
        "ChannelLists",
        typeof(IList<IChannelList>),
        typeof(ChannelSelectorView),
        new UIPropertyMetadata(null) { });

      CurrentChannelListProperty = DependencyProperty.Register(
        "CurrentChannelList",
        typeof(IChannelList),
        typeof(ChannelSelectorView),
        new UIPropertyMetadata(null, OnCurrentChannelListChanged) { });

      IsSortAscendingProperty = DependencyProperty.Register(
        "IsSortAscending",
        typeof(bool),
        typeof(ChannelSelectorView),
        new UIPropertyMetadata(true, OnIsSortAscendingChanged) { });

      SortPropertyNameProperty = DependencyProperty.Register(
        "SortPropertyName",
        typeof(string),
        typeof(ChannelSelectorView),
        new UIPropertyMetadata("DisplayChannelListIndexInfo", OnSortPropertyNameChanged) { });

      MediaPlayerProperty = DependencyProperty.Register(
        "MediaPlayer",
        typeof(IMediaPlayer),
        typeof(ChannelSelectorView),
        new UIPropertyMetadata(null)
        );

      IsOpenProperty = DependencyProperty.Register(
        "IsOpen",
        typeof(bool),
        typeof(ChannelSelectorView),
        new UIPropertyMetadata(false, OnIsOpenChanged)
        );

      // Makes the default style lookup use this type, so the theme template that supplies the
      // PART_ elements is applied.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ChannelSelectorView), new FrameworkPropertyMetadata(typeof(ChannelSelectorView)));
    }

    /// <summary>
    /// Sort choices offered to the template; each pairs a label with a property name that can be
    /// used as SortPropertyName.
    /// </summary>
    private SortingInfoCollection m_SortingInfos = new SortingInfoCollection(){ 
                new SortingInfo("123", "DisplayChannelListIndexInfo", false), 
                new SortingInfo("ABC", "DisplayName", false), 
              };

    /// <summary>
    /// Sets no DataContext, bindings or Loaded handlers; only the wiring in OnApplyTemplate applies
    /// to instances built this way.
    /// </summary>
    public ChannelSelectorView()
    {
    }

    public ChannelSelectorView(ChannelMediaPlayerContext mpc)
    {
      this.DataContext = this;
      this.ChannelMediaPlayerContext = mpc;
      // Keeps m_CurrentChannel in step with whatever the context starts playing.
      mpc.PropertyChanged += new PropertyChangedEventHandler(OnMediaPlayerContextPropertyChanged);

      int currentChannelListIndex = -1;
      var currentChannel = mpc.CurrentSource as IChannelBase;
      if (currentChannel != null)
      {
        int currentChannelId = currentChannel.Id;
        // The list is searched by the virtual channel a device channel belongs to. Example: a
        // device channel with Id 7 and VirtualChannelId 3 is looked up as 3.
        if (currentChannel is IDeviceChannel)
        {
          currentChannelId = (currentChannel as IDeviceChannel).VirtualChannelId;
        }

        var currentList = mpc.CurrentChannelList;
        if (currentList != null)
        {
          currentChannelListIndex = currentList.IndexOf(currentChannelId);
          if (currentChannelListIndex >= 0)
          {
            // If the playing channel is not in the current list, m_CurrentChannel stays null and
            // nothing is preselected.
            m_CurrentChannel = currentList[currentChannelListIndex];
          }
        }
      }

      // Lists flow one way from the context. CurrentChannelList is TwoWay, so a list picked here
      // is written back to the context. Setting it also runs OnCurrentChannelListChanged, which
      // builds the view.
      ControlHelper.SetBinding(mpc, "ChannelLists", this, ChannelListsProperty, BindingMode.OneWay);
      ControlHelper.SetBinding(mpc, "CurrentChannelList", this, CurrentChannelListProperty, BindingMode.TwoWay);

      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
    }

    public ChannelSelectorView(IChannelBase channel)
    {
      this.DataContext = this;

      // Uses every list known to the TV context, not only those of a player context.
      ChannelLists = GetAllChannelsLists();

      // sets the beginning own list: first take care of the channel-part, if this works, try with the tvcontext
      if (ChannelLists.Count > 0)
      {
        if (channel != null)
        {
          // Prefers the first list of the channel's type and falls back to the first list overall
          // when there is none.
          CurrentChannelList = GetFirstChannelsListOfType(channel.ChannelType);
        }

        if (CurrentChannelList == null)
        {
          CurrentChannelList = ChannelLists[0];
        }
      }

      if (CurrentChannelList != null)
      {
        var tvc = App.Current.TvContext;
        int currentChannelListIndex = -1;

        if (channel != null)
        {
          int currentChannelId = channel.Id;
          if (channel is IDeviceChannel)
          {
            currentChannelId = (channel as IDeviceChannel).VirtualChannelId;
          }

          currentChannelListIndex = CurrentChannelList.IndexOf(currentChannelId);
          if (currentChannelListIndex >= 0)
          {
            // An unknown channel falls back to the first channel of the list. With no channel
            // given, m_CurrentChannel stays null.
            m_CurrentChannel = CurrentChannelList[currentChannelListIndex];
          }
          else if (CurrentChannelList.Count > 0)
          {
            m_CurrentChannel = CurrentChannelList[0];
          }
        }
      }

      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised whenever the hosting popup closes, whether through IsOpen or by a click outside it.
    /// </summary>
    public event EventHandler Closed;

    /// <summary>
    /// Raised by ChannelSelectionDone only when the chosen channel differs from the previous one;
    /// the result is read from CurrentChannel.
    /// </summary>
    public event EventHandler Selected;

    #endregion

    #region Properties

    /// <summary>
    /// Pushes the value to the list box if the template is applied. Existing containers and the
    /// current filter results are not refreshed by this setter.
    /// </summary>
    public bool DoCheckAvailability
    {
      get { return m_DoCheckAvailability; }
      set
      {
        if (m_DoCheckAvailability != value)
        {
          m_DoCheckAvailability = value;

          if (m_ChannelSelector != null)
          {
            m_ChannelSelector.DoCheckAvailability = m_DoCheckAvailability;
          }
        }
      }
    }

    public void Dispose()
    {
    }

    public ChannelMediaPlayerContext ChannelMediaPlayerContext
    {
      get { return (ChannelMediaPlayerContext)GetValue(ChannelMediaPlayerContextProperty); }
      set { SetValue(ChannelMediaPlayerContextProperty, value); }
    }

    public IList<IChannelList> ChannelLists
    {
      get { return (IList<IChannelList>)GetValue(ChannelListsProperty); }
      set { SetValue(ChannelListsProperty, value); }
    }

    public IChannelList CurrentChannelList
    {
      get { return (IChannelList)GetValue(CurrentChannelListProperty); }
      set { SetValue(CurrentChannelListProperty, value); }
    }

    /// <summary>
    /// Set only by the constructors, by CurrentSource changes on the context and by
    /// ChannelSelectionDone.
    /// </summary>
    public IChannelBase CurrentChannel
    {
      get { return m_CurrentChannel; }
    }

    public bool IsSortAscending
    {
      get { return (bool)GetValue(IsSortAscendingProperty); }
      set { SetValue(IsSortAscendingProperty, value); }
    }

    public string SortPropertyName
    {
      get { return (string)GetValue(SortPropertyNameProperty); }
      set { SetValue(SortPropertyNameProperty, value); }
    }

    public SortingInfoCollection SortingInfos
    {
      get { return m_SortingInfos; }
    }

    public IMediaPlayer MediaPlayer
    {
      get { return (IMediaPlayer)GetValue(MediaPlayerProperty); }
      set { SetValue(MediaPlayerProperty, value); }
    }

    public bool IsOpen
    {
      get { return (bool)GetValue(IsOpenProperty); }
      set { SetValue(IsOpenProperty, value); }
    }

    /// <summary>
    /// Stored and copied to the popup if it exists; otherwise it is applied when OnIsOpenChanged
    /// creates the popup. PlacementTarget below works the same way.
    /// </summary>
    public PlacementMode Placement
    {
      get { return m_PlacementMode; }
      set
      {
        if (m_PlacementMode != value)
        {
          m_PlacementMode = value;

          if (m_Popup != null)
          {
            m_Popup.Placement = m_PlacementMode;
          }
        }
      }
    }

    public UIElement PlacementTarget
    {
      get { return m_PlacementTarget; }
      set
      {
        if (m_PlacementTarget != value)
        {
          m_PlacementTarget = value;

          if (m_Popup != null)
          {
            m_Popup.PlacementTarget = m_PlacementTarget;
          }
        }
      }
    }
    #endregion

    #region Methods

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      m_CbChannelLists = GetTemplateChild("PART_ComboBoxChannelLists") as ComboBox;
      m_ChannelSelector = GetTemplateChild("PART_ChannelSelector") as ChannelListBox;
      m_SearchTextBox = GetTemplateChild("PART_SearchTextBox") as WELTETIX.WPFCore.SearchTextBox;

      if (m_ChannelSelector != null)
      {
        // The context menu is created empty and refilled each time it opens, only when a player
        // context was given.
        m_ChannelSelector.ItemTemplateSelector = new ChannelSelectorViewTemplateSelector();
        m_ChannelSelector.DoCheckAvailability = m_DoCheckAvailability;

        // create a context menu for the channel selector
        if (this.ChannelMediaPlayerContext != null) // we assume, that we have a pvr context...
        {
          m_ChannelSelector.ContextMenu = new ContextMenu();
          m_ChannelSelector.ContextMenuOpening += OnChannelSelectorContextMenuOpening;
        }

        // Both constructors set CurrentChannelList before the template exists, so the view built
        // then is attached here.
        if (m_CollectionViewSource != null)
        {
          m_ChannelSelector.ItemsSource = m_CollectionViewSource.View;
          m_ChannelSelector.Items.Filter = FilterChannel;
        }

        // Calls the two-argument overload directly, which does not wait for IsLoaded.
        UpdateSelection(true, CurrentChannel);

        m_ChannelSelector.KeyDown += OnChannelSelectorKeyDown;
        m_ChannelSelector.MouseDoubleClick += OnMouseDoubleClick;
        m_ChannelSelector.PreviewMouseLeftButtonUp += OnChannelSelectorPreviewMouseLeftButtonUp;
      }

      if (m_SearchTextBox != null)
      {
        m_SearchTextBox.TextChanged += OnSearchTextChanged;
        m_SearchTextBox.KeyDown += OnSearchTextBoxKeyDown;
      }
    }

    /// <summary>
    /// Preview handling catches Escape before child controls do. Escape passes CurrentChannel back,
    /// so Selected does not fire, but the popup closes.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);

      if (e.Key == Key.Escape)
      {
        ChannelSelectionDone(e, CurrentChannel);
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Focus goes to the list first so keyboard navigation starts there. Selection is redone now
      // that IsLoaded is true.
      if (m_ChannelSelector != null)
      {
        m_ChannelSelector.Focus();
        UpdateSelection(true);
      }

      UpdateSorting();

      // update channel selector, if the pvr status changes
      var context = App.Current.TvContext;
      // Paired with the removal in OnUnloaded, so each load holds exactly one subscription.
      context.Configuration.PvrManager.AcquisitionStateChanged += OnAcquisitionStateChanged;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      var context = App.Current.TvContext;
      context.Configuration.PvrManager.AcquisitionStateChanged -= OnAcquisitionStateChanged;
    }

    private static void OnCurrentChannelListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ChannelSelectorView)d).UpdateCurrentChannelList();
    }

    private void OnMediaPlayerContextPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "CurrentSource")
      {
        m_CurrentChannel = ((MediaPlayerContext)sender).CurrentSource as IChannelBase;
        UpdateSelection(true);
      }
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ChannelSelectorView)d).OnIsOpenChanged();
    }

    private void OnIsOpenChanged()
    {
      if (IsOpen)
      {
        // The popup is created on first open and reused afterwards, with this control as its
        // child. StaysOpen false lets a click outside close it, which raises Closed through
        // OnPopupClosed.
        if (m_Popup == null)
        {
          m_Popup = new Popup();
          m_Popup.Child = this;
          m_Popup.AllowsTransparency = true;
          m_Popup.StaysOpen = false;
          m_Popup.PlacementTarget = m_PlacementTarget;
          m_Popup.Placement = m_PlacementMode;
          m_Popup.Closed += OnPopupClosed;
        }

        m_Popup.IsOpen = true;
      }
      else
      {
        if (m_Popup != null)
        {
          m_Popup.IsOpen = false;
        }
      }
    }

    private void OnPopupClosed(object sender, EventArgs e)
    {
      if (Closed != null)
      {
        Closed(this, e);
      }
    }

    private void OnAcquisitionStateChanged(IPvrMgrObj obj, AcquisitionReason reason)
    {
      // No need for refreshing the channel list after a signal level change
      if (obj is IEpgDecoder || obj is IVbiDecoder)
      {
        return;
      }

      // Coalesces bursts: m_UpdateScheduled lets only one UpdateChannelSelector wait on the
      // dispatcher until it runs and clears the flag. Example: three state changes before it runs
      // queue a single rebuild.
      if (m_UpdateScheduled)
      {
        return;
      }

      m_UpdateScheduled = true;

      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT(UpdateChannelSelector));
    }

    /// <summary>
    /// Cancels the menu through Handled when the click is not on an item, when the item's data is
    /// not an IChannel, or when the channel maps to no device channels. Otherwise it adds one entry
    /// per device channel, showing tuner type, antenna, frequency and device. Entries the checker
    /// reports unavailable are disabled, and the entry matching the player's current device channel
    /// is checked.
    /// </summary>
    private void OnChannelSelectorContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // bring LB-item and DataContext together
      System.Windows.Controls.ListBoxItem listBoxItem = VisualTree.FindAssignableParent<System.Windows.Controls.ListBoxItem>(e.OriginalSource as DependencyObject);
      if (listBoxItem == null)
      {
        e.Handled = true;
        return;
      }

      IChannel channel = listBoxItem.DataContext as IChannel;
      if (channel == null)
      {
        e.Handled = true;
        return;
      }

      var conf = App.Current.TvContext.Configuration;

      var dChannels = conf.ChannelMapper.Channel2DeviceChannels(channel);
      if (dChannels.Count == 0)
      {
        e.Handled = true;
        return;
      }

      // clear context menu ...
      ContextMenu cm = (sender as System.Windows.FrameworkElement).ContextMenu;
      cm.Items.Clear();

      // get device channel of media player, to mark play source
      IDeviceChannel activeChannel = null;
      if (MediaPlayer != null)
      {
        activeChannel = MediaPlayer.CurrentSource as IDeviceChannel;
      }

      PvrMediaPlayer pvrMediaPlayer = MediaPlayer as PvrMediaPlayer;

      // ... and fill it
      DeviceChannel2AntennaValueConverter d2AvConv = new DeviceChannel2AntennaValueConverter();
      foreach (IDeviceChannel dc in dChannels)
      {
        MenuItem mi = new MenuItem();
        mi.Click += OnChannelSelectorContextMenuItemClick;
        mi.Header = String.Format("{0} | {1} | {2} | {3}",
          TranslatorHelper.EnumGetValue(typeof(_TunerType), dc.TunerType),
          d2AvConv.Convert(dc, typeof(string), null, Translator.Global.CurrentCulture),
          ChannelHelper.FrequencyToString(dc),
          ProductManager.Global.Localize(dc.Device)
          );

        mi.IsEnabled = conf.ChannelChecker.IsAvailable(dc, pvrMediaPlayer == null ? null : pvrMediaPlayer.Player);
        // The click handler reads the device channel back from Tag.
        mi.Tag = dc;

        if (ChannelHelper.IsSameDeviceChannel(dc, activeChannel))
        {
          mi.IsChecked = true;
        }

        cm.Items.Add(mi);
      }
    }

    private void OnChannelSelectorContextMenuItemClick(object sender, RoutedEventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      // Hands back the device channel itself rather than the virtual channel, so the chosen tuner
      // reaches the caller.
      IChannelBase c = mi.Tag as IDeviceChannel;

      ChannelSelectionDone(e, c);
    }

    private void OnChannelSelectorKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        IChannelBase channel = m_ChannelSelector.SelectedItem as IChannelBase;
        ChannelSelectionDone(e, channel);
      }
    }

    /// <summary>
    /// Reacts only when the pointer is released over an item, and takes the list box's SelectedItem
    /// as the choice.
    /// </summary>
    private void OnChannelSelectorPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // We only react on clicking the listboxitem, not the corresponting listbox-form.
      System.Windows.Controls.ListBoxItem listBoxItem = VisualTree.FindAssignableParent<System.Windows.Controls.ListBoxItem>(e.OriginalSource as DependencyObject);
      if (listBoxItem == null)
      {
        return;
      }

      IChannelBase channel = m_ChannelSelector.SelectedItem as IChannelBase;
      ChannelSelectionDone(e, channel);
    }

    /// <summary>
    /// Hit-tests at the pointer so only left double clicks on an item close the window hosting this
    /// view; no selection is made here.
    /// </summary>
    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton != MouseButton.Left)
      {
        return;
      }

      UIElement src = sender as UIElement;
      if (src == null)
      {
        return;
      }

      Point point = e.GetPosition(src);
      object obj = src.InputHitTest(point);

      System.Windows.Controls.ListBoxItem listBoxItem = VisualTree.FindAssignableParent<System.Windows.Controls.ListBoxItem>(obj as DependencyObject);
      if (listBoxItem == null)
      {
        return;
      }

      Window w = Window.GetWindow(this);
      if (w != null)
      {
        w.Close();
      }
    }

    private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
    {
      UpdateFilter();
    }

    private void OnSearchTextBoxKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        // Takes the first visible item, after filtering and sorting, if there is one; otherwise it
        // keeps CurrentChannel. Example: if "ard" leaves two matches, Enter picks the upper one.
        IChannelBase channel = CurrentChannel;

        if (m_ChannelSelector != null && m_ChannelSelector.Items.Count > 0)
        {
          channel = m_ChannelSelector.Items[0] as IChannelBase;
        }

        ChannelSelectionDone(e, channel);
      }
    }

    private static void OnIsSortAscendingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ChannelSelectorView csv = (ChannelSelectorView)d;
      csv.UpdateSorting();
    }

    private static void OnSortPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ChannelSelectorView csv = (ChannelSelectorView)d;
      csv.UpdateSorting();
    }

    /// <summary>
    /// Returns the first list of the type in list order, or null.
    /// </summary>
    private IChannelList GetFirstChannelsListOfType(ChannelType channelType)
    {
      foreach (IChannelList cl in ChannelLists)
      {
        if (cl.Type == channelType)
        {
          return cl;
        }
      }

      return null;
    }

    private IList<IChannelList> GetAllChannelsLists()
    {
      // we need all, so never use channelgroup; use tvcontext
      var context = App.Current.TvContext;
      return context.ChannelLists;
    }

    /// <summary>
    /// Orders players by device name and then by input name when the device names tie.
    /// </summary>
    private static int ComparePlayers(IPlayer p1, IPlayer p2)
    {
      int result = String.Compare(p1.DeviceName, p2.DeviceName);

      // in case of digital tv, multiple players have the same name
      if (result == 0)
      {
        result = String.Compare(p1.InputName, p2.InputName);
      }

      return result;
    }
    /// <summary>
    /// Builds a fresh CollectionViewSource over the new list's channels and rebinds. A null list
    /// detaches the list box's source.
    /// </summary>
    private void UpdateCurrentChannelList()
    {
      IChannelList channelList = null;

      // get current list
      channelList = CurrentChannelList;
      // configure view
      if (channelList != null)
      {
        m_CollectionViewSource = new CollectionViewSource();
        m_CollectionViewSource.Source = channelList.Channels;

        UpdateChannelSelector();
      }
      else
      {
        m_CollectionViewSource = null;

        if (m_ChannelSelector != null)
        {
          m_ChannelSelector.ItemsSource = null;
        }
      }
    }

    /// <summary>
    /// Detaches the source and forces a layout pass before reattaching, so the list box rebuilds
    /// its items and containers for the current channel states. The previous selection is
    /// remembered and restored afterwards. The flag is cleared in every case, so later acquisition
    /// changes can queue another run.
    /// </summary>
    private void UpdateChannelSelector()
    {
      if (m_ChannelSelector != null && m_CollectionViewSource != null)
      {
        IChannelBase oldSelectedChannel = m_ChannelSelector.SelectedItem as IChannelBase;

        m_ChannelSelector.ItemsSource = null;
        m_ChannelSelector.UpdateLayout();

        m_ChannelSelector.ItemsSource = m_CollectionViewSource.View;
        m_ChannelSelector.Items.Filter = FilterChannel;

        UpdateSelection(true, oldSelectedChannel);
      }

      m_UpdateScheduled = false;
    }

    private void UpdateFilter()
    {
      if (m_SearchTextBox == null)
      {
        return;
      }

      // Empty text means no name filter. Otherwise the text is lower-cased once, so FilterChannel
      // can match case-insensitively.
      if (String.IsNullOrEmpty(m_SearchTextBox.Text))
      {
        m_FilterText = null;
      }
      else
      {
        m_FilterText = m_SearchTextBox.Text.ToLowerInvariant();
      }

      // Reassigning Filter makes the view run it again over all channels.
      m_ChannelSelector.Items.Filter = FilterChannel;

      // Selection is updated without moving focus, so typing stays in the search box.
      UpdateSelection(false);
    }

    private void UpdateSorting()
    {
      if (m_ChannelSelector == null)
      {
        return;
      }

      // Replaces any earlier sort with a single description, so only one key applies at a time.
      SortDescriptionCollection sdc = m_ChannelSelector.Items.SortDescriptions;
      sdc.Clear();
      sdc.Add(new SortDescription(SortPropertyName, IsSortAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));

      UpdateSelection(true);
    }

    /// <summary>
    /// Does nothing until the control is loaded; OnLoaded repeats the call.
    /// </summary>
    private void UpdateSelection(bool bUpdateFocus)
    {
      if (IsLoaded)
      {
        UpdateSelection(bUpdateFocus, CurrentChannel);
      }
    }

    /// <summary>
    /// If the channel is not in the filtered view, nothing is selected and the list scrolls to its
    /// first item instead. The selected item's container may not exist yet, and then focus is not
    /// moved.
    /// </summary>
    private void UpdateSelection(bool bUpdateFocus, IChannelBase channel)
    {

      m_ChannelSelector.SelectedItem = channel;
      if (m_ChannelSelector.SelectedItem != null)
      {
        m_ChannelSelector.ScrollIntoView(m_ChannelSelector.SelectedItem);
        UIElement element = m_ChannelSelector.ItemContainerGenerator.ContainerFromItem(m_ChannelSelector.SelectedItem) as UIElement;
        if (element != null)
        {
          if (bUpdateFocus)
          {
            element.Focus();
          }
        }
      }
      else if (m_ChannelSelector.Items.Count > 0)
      {
        m_ChannelSelector.ScrollIntoView(m_ChannelSelector.Items[0]);
      }
    }

    /// <summary>
    /// With checking on, channels whose Available is zero or less are hidden before the name test.
    /// Example: the filter "sport" keeps "Eurosport 1", because "eurosport 1" contains "sport".
    /// </summary>
    private bool FilterChannel(object obj)
    {
      IChannelBase channel = obj as IChannelBase;
      if (m_DoCheckAvailability && channel != null &&
          channel.Available <= 0)
      {
        return false;
      }

      if (m_FilterText == null)
      {
        return true;
      }

      string displayName = channel.DisplayName.ToLowerInvariant();
      return displayName.Contains(m_FilterText);
    }

    private void ChannelSelectionDone(RoutedEventArgs e, IChannelBase channel)
    {
      // don't check availability: we need to consider time shifting!
      if (CurrentChannel != channel)
      {
        m_CurrentChannel = channel;

        if (Selected != null)
        {
          Selected(this, EventArgs.Empty);
        }
      }
      e.Handled = true;

      IsOpen = false;
    }

    #endregion

    #region Fields

    private Popup m_Popup;
    private PlacementMode m_PlacementMode;
    private UIElement m_PlacementTarget;

    private ComboBox m_CbChannelLists;
    private ChannelListBox m_ChannelSelector;
    private WELTETIX.WPFCore.SearchTextBox m_SearchTextBox;

    /// <summary>
    /// View over the current list's channels; null while no list is set.
    /// </summary>
    private CollectionViewSource m_CollectionViewSource;

    private IChannelBase m_CurrentChannel;
    private string m_FilterText;

    /// <summary>
    /// True while an UpdateChannelSelector call is queued on the dispatcher.
    /// </summary>
    private bool m_UpdateScheduled;

    #endregion

    #region Dependency Properties

    /// <summary>
    /// Assigned in the static constructor rather than at declaration.
    /// </summary>
    public static readonly DependencyProperty ChannelMediaPlayerContextProperty;

    public static readonly DependencyProperty ChannelListsProperty;

    public static readonly DependencyProperty CurrentChannelListProperty;

    public static readonly DependencyProperty IsSortAscendingProperty;

    public static readonly DependencyProperty SortPropertyNameProperty;

    public static readonly DependencyProperty MediaPlayerProperty;

    public static readonly DependencyProperty IsOpenProperty;
    #endregion
  }
}
