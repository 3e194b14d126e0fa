/*
 * Manages player contexts, each tying a media player, a view, a transport control model and an
 * optional window together under one Id. MediaPlayerContext holds these parts and links them: the
 * player's PropertyChanged events are sent on to the UI thread, attaching a window moves the View
 * into it, and closing that window detaches the context and removes it from MasterControl.Global.
 * ChannelMediaPlayerContext adds the channel handling. It keeps a filtered mirror of the TvContext
 * channel lists and builds the player, transport model and view in Initialize, after the lists are
 * filled. It then restores the last channel list and channel from settings, and saves them again
 * in Terminate. The TV and radio subclasses choose the accepted channel types, the player setup
 * and the window, and run license feature checks from the current audio and video formats.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;

using WELTETIX.Misc.Media;
using WELTETIX.WPFCoreMedia;
using WELTETIX.Misc.Util;
using System.Collections.Generic;
using WELTETIX.WPFCore;
using WELTETIX.QUASL;
using WELTETIX.Translation;
using System.Collections.Specialized;

using WELTETIX.TV.Channels;
using WELTETIX.TV.Licensing;
using Window = System.Windows.Window;

namespace TvApp {
  // ------------------------------------------------------------------
  /// <summary>
  /// MediaPlayerContext is a base class for supporting various player windows.
  /// </summary>
  public class MediaPlayerContext : ViewModel {
    /// <summary>
    /// Set once in the constructor; it becomes the attached window's Name and, in the channel
    /// subclass, the prefix of its settings keys.
    /// </summary>
    private string m_Id;
    /// <summary>
    /// Only changed through the MediaPlayer setter, which keeps the PropertyChanged subscription
    /// matched to the player currently held.
    /// </summary>
    private IMediaPlayer m_MediaPlayer;
    private FrameworkElement m_View;
    private TransportControlModel m_TransportControlModel;
    /// <summary>
    /// Only changed through the AttachedWindow setter, which moves the Closing and Closed handlers
    /// and the window content along with it.
    /// </summary>
    private Window m_AttachedWindow;

    // ----------------------------------------------------------------
    /// <summary>
    /// ctor()
    /// </summary>
    public MediaPlayerContext(string id) {
      m_Id = id;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// Id
    /// </summary>
    public virtual string Id {
      get {
        return m_Id;
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// MediaPlayerContextType
    /// </summary>
    public virtual MediaPlayerContextType MediaPlayerContextType {
      get {
        // The base getter throws, so every concrete context must override it.
        // ChannelMediaPlayerContext reads it while creating the transport model in Initialize, and
        // a throw there is caught and logged, leaving TransportControlModel and View unset.
        throw new Exception("Override me !");
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// MediaPlayer
    /// </summary>
    public IMediaPlayer MediaPlayer {
      get {
        return m_MediaPlayer;
      }
      set {
        // Assigning the same instance does nothing. Otherwise the old player is unsubscribed
        // before the new one is subscribed, so a replaced player no longer reaches this context.
        if (m_MediaPlayer != value) {
          if (m_MediaPlayer != null) {
            m_MediaPlayer.PropertyChanged -= new PropertyChangedEventHandler(OnMediaPlayerPropertyChangedInternal);
          }
          m_MediaPlayer = value;
          if (m_MediaPlayer != null) {
            m_MediaPlayer.PropertyChanged += new PropertyChangedEventHandler(OnMediaPlayerPropertyChangedInternal);
          }
          
          OnPropertyChanged("MediaPlayer");
          
          

          // CurrentSource is read through the player, so swapping the player can change it without
          // any "Source" event; bindings need this extra notification.
          OnPropertyChanged("CurrentSource");
        }
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CurrentSource
    /// </summary>
    public object CurrentSource {
      get {
        // With no player, reads give null and writes are dropped without notice.
        if (m_MediaPlayer == null) {
          return null;
        }
        return m_MediaPlayer.Source;
      }
      set {
        if (m_MediaPlayer != null) {
          // No notification is raised here; the change is reported once the player itself raises
          // "Source", which OnMediaPlayerPropertyChanged turns into "CurrentSource".
          m_MediaPlayer.Source = value;
        }
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// View
    /// </summary>
    public FrameworkElement View {
      get {
        return m_View;
      }
      set {
        // Setting View does not place it in a window that is already attached; OnAttachedWindow
        // only puts it into the Content during attachment.
        if (m_View != value) {
          m_View = value;
          OnPropertyChanged("View");
        }
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// TransportControlModel
    /// </summary>
    public TransportControlModel TransportControlModel {
      get {
        return m_TransportControlModel;
      }
      set {
        if (m_TransportControlModel != value) {
          m_TransportControlModel = value;
          OnPropertyChanged("TransportControlModel");
        }
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// AttachedWindow
    /// </summary>
    public Window AttachedWindow {
      get {
        return m_AttachedWindow;
      }
      protected set {
        if (m_AttachedWindow != value) {
          // Runs while the field still holds the outgoing window, so the hook can clear that
          // window's Content. This frees the View, since a WPF element can have only one parent,
          // before the new window tries to host it.
          OnWillAttachWindow();
          if (m_AttachedWindow != null) {
            m_AttachedWindow.Closing -= OnAttachedWindowClosing;
            m_AttachedWindow.Closed -= OnAttachedWindowClosed;
          }
          m_AttachedWindow = value;
          if (m_AttachedWindow != null) {
            // The window takes the context Id as its WPF Name, so the Id must be a valid WPF name
            // or setting Name throws.
            m_AttachedWindow.Name = Id;
            m_AttachedWindow.Closing += OnAttachedWindowClosing;
            m_AttachedWindow.Closed += OnAttachedWindowClosed;
          }
          // Runs after the field holds the new window, so the hook can put View into it; when
          // detaching (null), the base hook does nothing.
          OnAttachedWindow();
          
          OnPropertyChanged("AttachedWindow");
        }
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// Initialize
    /// </summary>
    public virtual void Initialize() {
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// Terminate
    /// </summary>
    public virtual void Terminate() {
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// AttachToWindow
    /// </summary>
    public virtual void AttachToWindow(Window window) {
      // A null window asks the subclass factory. The base CreateWindow returns null, which leaves
      // a plain context unattached; the TV and radio contexts create their own windows.
      if (window == null) {
        window = CreateWindow();
      }
      AttachedWindow = window;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// DetachFromWindow
    /// </summary>
    public virtual void DetachFromWindow() {
      AttachedWindow = null;
    }

    // ------------------------------------------------------------------
    /// <summary>
    /// Activate
    /// </summary>
    public virtual void Activate() {
      Window attachedWindow = AttachedWindow;
      if (attachedWindow != null) {
        // A visible window is restored from minimized and brought to the front; a hidden window is
        // only shown.
        if (attachedWindow.IsVisible) {
          if (attachedWindow.WindowState == WindowState.Minimized) {
            attachedWindow.WindowState = WindowState.Normal;
          }
          attachedWindow.Activate();
        } else {
          attachedWindow.Show();
        }
      }
    }

    // ----------------------------------------------------------------
    private void OnMediaPlayerPropertyChangedInternal(object sender, PropertyChangedEventArgs e) {
      // The player may raise PropertyChanged off the UI thread. The event is then posted to this
      // view model's Dispatcher at Background priority, so overrides run on the UI thread, but
      // later than the change, when the player state may have moved on.
      if (Dispatcher.CheckAccess() == false) {
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new PropertyChangedEventHandler(OnMediaPlayerPropertyChanged), sender, e);
      }
      else {
        OnMediaPlayerPropertyChanged(sender, e);
      }
    }

    // ----------------------------------------------------------------
    protected virtual void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e) {
      // Only "Source" is handled at this level; the subclasses react to the other player
      // properties.
      if (e.PropertyName == "Source") {
        OnPropertyChanged("CurrentSource");
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// OnWillAttachWindow
    /// </summary>
    protected virtual void OnWillAttachWindow() {
      if (AttachedWindow != null) {
        // Clears the outgoing window's content so the View can be hosted elsewhere.
        AttachedWindow.Content = null;
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// OnAttachedWindow
    /// </summary>
    protected virtual void OnAttachedWindow() {
      if (AttachedWindow != null && View != null) {
        // With no View, the window keeps whatever content it was built with.
        AttachedWindow.Content = View;
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// OnAttachedWindowClosing
    /// </summary>
    protected virtual void OnAttachedWindowClosing(object sender, CancelEventArgs e) {
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// OnAttachedWindowClosed
    /// </summary>
    protected virtual void OnAttachedWindowClosed(object sender, EventArgs e) {
      try {
        // Closing the window ends the context: detaching clears the field and unhooks the
        // handlers, then the context is removed from the global master control. Exceptions are
        // logged and swallowed so the close still completes.
        DetachFromWindow();
        MasterControl.Global.RemoveMediaPlayerContext(this);
      }
      catch (Exception ex) {
        PTrace.DERR("Ignore exception on window close!");
        PTrace.DERR(ex);
      }
    }
    
    // ----------------------------------------------------------------
    /// <summary>
    /// CreateMediaPlayer
    /// </summary>
    protected virtual IMediaPlayer CreateMediaPlayer() {
      // The factory hooks all return null by default; Initialize and AttachToWindow accept null
      // results.
      return null;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CreateWindow
    /// </summary>
    protected virtual Window CreateWindow() {
      return null;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CreateView
    /// </summary>
    protected virtual FrameworkElement CreateView() {
      return null;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CreateTransportControlModel
    /// </summary>
    protected virtual TransportControlModel CreateTransportControlModel() {
      return null;
    }
  }

  // ----------------------------------------------------------------
  /// <summary>
  /// ChannelMediaPlayerContext
  /// </summary>
  public class ChannelMediaPlayerContext : MediaPlayerContext {
    /// <summary>
    /// Suffixes added to Id to form per-context settings keys. For example, Id "Tv1" gives
    /// "Tv1_LastChannel" and "Tv1_LastChannelList", so several contexts keep separate values.
    /// </summary>
    private const string c_LastChannel    = "_LastChannel";
    private const string c_LastChannelList = "_LastChannelList";

    private IChannelList m_CurrentChannelList;
    private bool m_HasAttachedDevice;
    /// <summary>
    /// A filtered mirror of TvContext.ChannelLists that holds only lists accepted by
    /// IsValidChannelList. It is kept in step by OnTvContextChannelListChanged and rebuilt by
    /// UpdateChannelLists.
    /// </summary>
    private ObservableChannelListsList m_ChannelLists = new ObservableChannelListsList();

    // ----------------------------------------------------------------
    /// <summary>
    /// ctor()
    /// </summary>
    protected ChannelMediaPlayerContext(string id) : base(id) {
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// ChannelLists
    /// </summary>
    public IList<IChannelList> ChannelLists {
      get {
        // Returns the live collection itself, so observers see every later update from the TV
        // context.
        return m_ChannelLists;
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CurrentChannelList
    /// </summary>
    public IChannelList CurrentChannelList {
      get {
        return m_CurrentChannelList;
      }
      set {
        if (m_CurrentChannelList != value) {
          m_CurrentChannelList = value;
          
          OnPropertyChanged("CurrentChannelList");
        }
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// HasAttachedDevice
    /// </summary>
    public bool HasAttachedDevice {
      get {
        return m_HasAttachedDevice;
      }
      set {
        if (m_HasAttachedDevice != value) {
          m_HasAttachedDevice = value;
          
          OnPropertyChanged("HasAttachedDevice");
        }
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// IsHintVisible
    /// </summary>
    public bool IsHintVisible {
      get {
        // True when no device is attached or there are no channels. For example, with a device
        // attached and a current list of 0 channels, the hint is shown.
        return (HasAttachedDevice == false) || (CurrentChannelList == null) || (CurrentChannelList.Count == 0);
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// Hint
    /// </summary>
    public string Hint {
      get {
        // When both problems apply, the empty-list message wins; an empty string comes back only
        // when IsHintVisible is false.
        if (CurrentChannelList == null || CurrentChannelList.Count == 0) {
          return ((ITranslate)WELTETIX.Translation.Translator.Global).Localize("Error.EmptyChannelList");
        }
        else if (HasAttachedDevice == false) {
          return ((ITranslate)WELTETIX.Translation.Translator.Global).Localize("Error.DeviceNotAvailable");
        }
        return "";
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// Initialize
    /// </summary>
    public override void Initialize() {
      base.Initialize();
      // With no running App, nothing is set up, not even the player, although RestoreSettings is
      // also skipped.
      App app = App.Current;
      if (app == null) {
        return;
      }      
      TvContext tvContext = app.TvContext;
      if (tvContext != null) {
        INotifyCollectionChanged notifyChannelLists = tvContext.ChannelLists as INotifyCollectionChanged;
        if (notifyChannelLists != null) {
          // Subscribed before the first fill, so later changes to the source lists are mirrored.
          notifyChannelLists.CollectionChanged += OnTvContextChannelListChanged;
        }
        // Fills the filtered lists and picks a first current list, which RestoreSettings may
        // replace below.
        UpdateChannelLists();
      }
      try {
        MediaPlayer = CreateMediaPlayer();
        if (MediaPlayer != null) {
          // Casts to PvrMediaPlayer. Any other player type throws here, and the catch leaves
          // TransportControlModel and View unset.
          HasAttachedDevice = ((PvrMediaPlayer) MediaPlayer).HasAssociatedPlayer;
        }
        TransportControlModel transportControlModel = CreateTransportControlModel();
        if (transportControlModel != null) {
          // The transport model is wired to the player before it is published through the
          // property, so bindings never see it without a player.
          transportControlModel.MediaPlayer = MediaPlayer;
        }
        TransportControlModel = transportControlModel;
        View = CreateView();
      }
      catch (Exception ex) {
        // Failures are only logged; initialization still goes on to restore settings.
        PTrace.DERR(ex.ToString());
      }
      // Must run after the lists and the player exist, because it picks the current list and sets
      // the player's Source.
      RestoreSettings();
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// Terminate
    /// </summary>
    public override void Terminate() {
      // Saved first, while the player and the current list are still in place to be recorded.
      SaveSettings();

      App app = App.Current;
      if (app == null) {
        return;
      }
      
      IMediaPlayer mediaPlayer = MediaPlayer;
      if (mediaPlayer != null) {
        // The player is released from the property first, which unsubscribes its events, so
        // nothing raised during stop or dispose reaches this context.
        MediaPlayer = null;
        app.TerminateComponent(mediaPlayer);
        mediaPlayer.Stop();
        mediaPlayer.Dispose();
      }

      TvContext tvContext = App.Current.TvContext;
      if (tvContext != null) {
        INotifyCollectionChanged notifyChannelLists = tvContext.ChannelLists as INotifyCollectionChanged;
        if (notifyChannelLists != null) {
          // Removes the same handler that Initialize added, so the TV context no longer holds this
          // context.
          notifyChannelLists.CollectionChanged -= OnTvContextChannelListChanged;
        }
      }      
      
      base.Terminate();
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CreateTransportControlModel
    /// </summary>
    protected override TransportControlModel CreateTransportControlModel() {
      // Auto-pause while seeking is on for every context type except Radio; reading the type here
      // needs the subclass override.
      return new AppTransportControlModel() {
        ChannelMediaPlayerContext = this,
        IsAutoPauseOnSeekingEnabled = (MediaPlayerContextType != MediaPlayerContextType.Radio)
      };
    }

    // ----------------------------------------------------------------
    protected override void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e) {
      base.OnMediaPlayerPropertyChanged(sender, e);
      if (e.PropertyName == "HasAssociatedPlayer") {
        // Keeps HasAttachedDevice in step with the player, which must be a PvrMediaPlayer for the
        // cast to work.
        HasAttachedDevice = ((PvrMediaPlayer) sender).HasAssociatedPlayer;
      }
    }
    
    // ----------------------------------------------------------------
    protected override void OnPropertyChanged(string propertyName) {
      base.OnPropertyChanged(propertyName);
      // IsHintVisible and Hint depend on these two properties. Their notifications go through the
      // base method, so they don't re-enter this switch.
      switch (propertyName) {
        case "HasAttachedDevice":
        case "CurrentChannelList":
          base.OnPropertyChanged("IsHintVisible");
          base.OnPropertyChanged("Hint");
          break;
      }
    }
    
    // ----------------------------------------------------------------
    /// <summary>
    /// IsValidChannelList
    /// </summary>
    protected virtual bool IsValidChannelList(IChannelList channelList) {
      // The base accepts no list, so a subclass that doesn't override this ends up with empty
      // ChannelLists.
      return false;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// IsValidChannel
    /// </summary>
    protected virtual bool IsValidChannel(IChannelBase channel) {
      return false;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// OnTvContextChannelListChanged
    /// </summary>
    private void OnTvContextChannelListChanged(object sender, NotifyCollectionChangedEventArgs e) {
      // Added lists are inserted near their source position, capped at the end of the list, and
      // duplicates are skipped. For example, with 3 mirrored lists and two valid lists added at
      // index 1, the first goes to 1 and the second to 2. From index 5, both are appended. The
      // index advances only for accepted lists.
      if (e.Action == NotifyCollectionChangedAction.Add) {
        int index = e.NewStartingIndex;
        foreach (IChannelList channelList in e.NewItems) {
          if (IsValidChannelList(channelList) && !m_ChannelLists.Contains(channelList)) {
            if (index >= m_ChannelLists.Count) {
              m_ChannelLists.Add(channelList);
            }
            else {
              m_ChannelLists.Insert(index, channelList);
            }
            index += 1;
          }
        }
      }
      else if (e.Action == NotifyCollectionChangedAction.Remove) {
        // Removes the lists that are mirrored. If the current list is among them, the current list
        // falls back to the first remaining one, or to null when none remain.
        IChannelList originalList = CurrentChannelList;
        foreach (IChannelList channelList in e.OldItems) {
          if (m_ChannelLists.Contains(channelList)) {
            m_ChannelLists.Remove(channelList);
          }
        }
        if (!m_ChannelLists.Contains(originalList)) {
          CurrentChannelList = m_ChannelLists.Count > 0 ? m_ChannelLists[0] : null;
        }
      }
      else if (e.Action == NotifyCollectionChangedAction.Move) {
        // Ignore
      }
      else {
        // Move is ignored, so the mirrored order is kept. Replace, Reset and any other action
        // rebuild the mirror from scratch.
        UpdateChannelLists();
      }
    }
              
    // ----------------------------------------------------------------
    /// <summary>
    /// UpdateChannelLists
    /// </summary>
    protected virtual void UpdateChannelLists() {
      // Rebuilds the mirror from the valid source lists. It then keeps the previous current list
      // by matching its Id, so a new object with the same Id takes its place. Otherwise it uses
      // the first list, or null when the mirror is empty.
      IChannelList originalList = CurrentChannelList;
      m_ChannelLists.Clear();
      TvContext tvContext = App.Current.TvContext;
      if (tvContext != null) {
        foreach (IChannelList channelList in tvContext.ChannelLists) {
          if (IsValidChannelList(channelList)) {
            m_ChannelLists.Add(channelList);
          }
        }
      }
      int index;
      IChannelList channelListCurrent = null;
      if (originalList != null) {
        index = m_ChannelLists.IndexOfChannelList(originalList.Id);
        if (index >= 0) {
          channelListCurrent = m_ChannelLists[index];
        }
      }
      if (channelListCurrent == null && m_ChannelLists.Count > 0) {
        channelListCurrent = m_ChannelLists[0];
      }
      CurrentChannelList = channelListCurrent;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// SaveSettings
    /// </summary>
    private void SaveSettings() {
      // Without an ISettings service, nothing is saved.
      ISettings settingsManager = PublicInterface.Get<ISettings>();
      if (settingsManager == null) {
        return;
      }

      string key;
      if (MediaPlayer != null) {
        key = Id + c_LastChannel;
        // A source that isn't an IChannelBase, or a channel that gives a null or empty string,
        // removes the key instead of storing an empty value.
        string lastChannelSettings = AppChannel.GetSettingsStringFromChannel(MediaPlayer.Source as IChannelBase);
        if (string.IsNullOrEmpty(lastChannelSettings)) {
          settingsManager.Remove(key);
        }
        else {
          settingsManager.Set(key, lastChannelSettings);
        }
      }

      key = Id + c_LastChannelList;
      if (CurrentChannelList != null) {
        // Stores the list Id. RestoreSettings reads it back as an int with default 0, so 0 means
        // no saved list.
        settingsManager.Set(key, CurrentChannelList.Id);
      }
      else {
        settingsManager.Remove(key);
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// RestoreSettings
    /// </summary>
    private void RestoreSettings() {
      ISettings settingsManager = PublicInterface.Get<ISettings>();
      if (settingsManager == null) {
        return;
      }

      IChannelList channelList = null;
      // An Id of 0 counts as no saved list.
      int lastChannelListId = settingsManager.Get(Id + c_LastChannelList, 0);
      if (lastChannelListId != 0) {
        int index = m_ChannelLists.IndexOfChannelList(lastChannelListId);
        // The saved list is used only if it is still mirrored and has channels. Otherwise the
        // first list with channels is used, and null if all are empty. For example, a saved Id
        // found with 0 channels falls through to the loop below.
        if (index >= 0 && m_ChannelLists[index].Count > 0) {
          channelList = m_ChannelLists[index];
        }
      }
      if (channelList == null) {
        foreach (IChannelList candidateChannelList in m_ChannelLists) {
          if (candidateChannelList.Count > 0) {
            channelList = candidateChannelList;
            break;
          }
        }
      }
      CurrentChannelList = channelList;

      if (MediaPlayer != null) {
        // The saved channel string is resolved against the chosen list. A channel of the wrong
        // type for this context is dropped, and the first channel of the list is used instead.
        // With no usable list, Source becomes null.
        IChannelBase channel = AppChannel.GetChannelFromSettingsString(App.Current.TvContext.Configuration, CurrentChannelList, settingsManager.Get(Id + c_LastChannel, ""));
        if (channel != null && IsValidChannel(channel) == false) {
          channel = null;
        }
        if (channel == null && CurrentChannelList != null && CurrentChannelList.Count > 0) {
          channel = CurrentChannelList[0];
        }
        // The player's "Source" notification that follows this assignment refreshes CurrentSource.
        MediaPlayer.Source = channel;
      }
    }
  }


  // ------------------------------------------------------------------
  /// <summary>
  /// MediaPlayerContextTv
  /// </summary>
  public class MediaPlayerContextTv : ChannelMediaPlayerContext {
    // ----------------------------------------------------------------
    /// <summary>
    /// ctor()
    /// </summary>
    public MediaPlayerContextTv(string id) : base(id) {
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// MediaPlayerContextType
    /// </summary>
    public override MediaPlayerContextType MediaPlayerContextType {
      get {
        return MediaPlayerContextType.Tv;
      }
    }

    // ----------------------------------------------------------------
    protected override void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e) {
      base.OnMediaPlayerPropertyChanged(sender, e);
      if (MediaPlayer == null) {
        return;
      }
      // Each video or audio change rebuilds the whole feature list from both current formats. HDTV
      // video maps to HDTV and 4-channel video to MultiProgramming. For example, HDTV video with
      // 5.1 PCM audio gives only {HDTV}. Formats not listed add nothing, and an empty list is
      // still passed to the check.
      if (e.PropertyName == "CurrentVideoInformation" || e.PropertyName == "CurrentAudioInformation") {
        PTrace.D1("Video: {0}, Audio: {1}", MediaPlayer.CurrentVideoInformation.Format, MediaPlayer.CurrentAudioInformation.Format);
        List<Features> featureCheck = new List<Features>();

        switch (MediaPlayer.CurrentVideoInformation.Format) {
          case PreviewFormat.HDTV:
            featureCheck.Add(Features.HDTV);
            break;

          case PreviewFormat.Video4Channel:
            featureCheck.Add(Features.MultiProgramming);
            break;
        }

        // Audio formats are counted only when SPDIF output is not preferred. 5.1 PCM adds HDTV
        // once, PCM stereo adds STEREO, and Dolby Digital adds DOLBY51.
        if (App.Current.SettingsBag.PreferSPDIF == false) {
          switch (MediaPlayer.CurrentAudioInformation.Format) {
            case AudioFormat.Pcm51channel:
              if (!featureCheck.Contains(Features.HDTV)) {
                featureCheck.Add(Features.HDTV);
              }
              break;

            case AudioFormat.Pcm20channel:
              featureCheck.Add(Features.STEREO);
              break;

            case AudioFormat.DolbyDigital:
              featureCheck.Add(Features.DOLBY51);
              break;
          }
        }
        // The license check may show UI, owned by the window that holds the focused element.
        LicenseHandler.Global.CheckForAllFeaturesActivatedWithUI(featureCheck, ControlHelper.GetWindowForFocusedElement());
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// IsValidChannelList
    /// </summary>
    protected override bool IsValidChannelList(IChannelList channelList) {
      // TV mirrors only DVB_T and DVB_S lists; IsValidChannel applies the same test, so a restored
      // channel matches the list types.
      return channelList.Type == ChannelType.DVB_T || channelList.Type == ChannelType.DVB_S;
    }


    // ----------------------------------------------------------------
    /// <summary>
    /// IsValidChannel
    /// </summary>
    protected override bool IsValidChannel(IChannelBase channel) {
      return channel.ChannelType == ChannelType.DVB_T || channel.ChannelType == ChannelType.DVB_S;
    }
    
    // ----------------------------------------------------------------
    /// <summary>
    /// CreateMediaPlayer
    /// </summary>
    protected override IMediaPlayer CreateMediaPlayer() {
      var app = App.Current;
      // Built from the app's TvContext configuration and registered with the app; Terminate calls
      // TerminateComponent on this same instance.
      var mediaPlayer = new PvrMediaPlayer(app.TvContext.Configuration);
      app.InitializeComponent(mediaPlayer);
      mediaPlayer.ChannelMediaPlayerContext = this;

      // App settings are copied once at creation; later changes to them don't reach this player
      // through this code.
      mediaPlayer.PreferDXVA = app.SettingsBag.PreferDXVA;
      mediaPlayer.EpgDecodeFar = app.SettingsBag.EpgDecodeFar;
      mediaPlayer.PreferSPDIF = app.SettingsBag.PreferSPDIF;
      PvrPlayerInformation.SelectPreferredAudioStream(mediaPlayer, app.SettingsBag.PreferredAudioLanguage, app.SettingsBag.PreferredAudioFormat);

      return mediaPlayer;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CreateWindow
    /// </summary>
    protected override Window CreateWindow() {
      // Used when AttachToWindow receives null.
      return new TvWindow();
    }

    // ------------------------------------------------------------------
    /// <summary>
    /// AttachToWindow
    /// </summary>
    public override void AttachToWindow(Window window) {
      // The base attaches first, so AttachedWindow already holds the window when the back link is
      // set; this also covers a TvWindow passed in by the caller.
      base.AttachToWindow(window);
      
      TvWindow tvWindow = AttachedWindow as TvWindow;
      if (tvWindow != null) {
        tvWindow.ChannelMediaPlayerContext = this;
      }
    }

    // ------------------------------------------------------------------
    /// <summary>
    /// DetachFromWindow
    /// </summary>
    public override void DetachFromWindow() {
      // The back link is cleared before the base detach, while AttachedWindow still refers to the
      // window.
      TvWindow tvWindow = AttachedWindow as TvWindow;
      if (tvWindow != null) {
        tvWindow.ChannelMediaPlayerContext = null;
      }
      base.DetachFromWindow();
    }
  }

  // ------------------------------------------------------------------
  /// <summary>
  /// MediaPlayerContextRadio
  /// </summary>
  public class MediaPlayerContextRadio : ChannelMediaPlayerContext {
    // ----------------------------------------------------------------
    /// <summary>
    /// ctor()
    /// </summary>
    public MediaPlayerContextRadio(string id) : base(id) {
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// MediaPlayerContextType
    /// </summary>
    public override MediaPlayerContextType MediaPlayerContextType {
      get {
        return MediaPlayerContextType.Radio;
      }
    }

    // ----------------------------------------------------------------
    protected override void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e) {
      base.OnMediaPlayerPropertyChanged(sender, e);
      if (MediaPlayer == null) {
        return;
      }
      // Radio checks features only on audio changes and only when SPDIF is not preferred; 5.1 PCM
      // maps to the HDTV feature, as in the TV context.
      if (e.PropertyName == "CurrentAudioInformation" && App.Current.SettingsBag.PreferSPDIF == false) {
        PTrace.D1("Audio: {0}", MediaPlayer.CurrentAudioInformation.Format);
        List<Features> featureCheck = new List<Features>();

        switch (MediaPlayer.CurrentAudioInformation.Format) {
          case AudioFormat.Pcm51channel:
            featureCheck.Add(Features.HDTV);
            break;

          case AudioFormat.Pcm20channel:
            featureCheck.Add(Features.STEREO);
            break;

          case AudioFormat.DolbyDigital:
            featureCheck.Add(Features.DOLBY51);
            break;
        }
        LicenseHandler.Global.CheckForAllFeaturesActivatedWithUI(featureCheck, ControlHelper.GetWindowForFocusedElement());
      }
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// IsValidChannelList
    /// </summary>
    protected override bool IsValidChannelList(IChannelList channelList) {
      // Radio mirrors only DVB_C lists, and IsValidChannel applies the same test to restored
      // channels.
      return (channelList.Type == ChannelType.DVB_C);
    }


    // ----------------------------------------------------------------
    /// <summary>
    /// IsValidChannel
    /// </summary>
    protected override bool IsValidChannel(IChannelBase channel) {
      return (channel.ChannelType == ChannelType.DVB_C);
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CreateMediaPlayer
    /// </summary>
    protected override IMediaPlayer CreateMediaPlayer() {
      var app = App.Current;
      // Configured like the TV player, but only the SPDIF preference and the preferred audio
      // stream are applied.
      var mediaPlayer = new PvrMediaPlayer(app.TvContext.Configuration);
      App.Current.InitializeComponent(mediaPlayer);
      mediaPlayer.ChannelMediaPlayerContext = this;

      mediaPlayer.PreferSPDIF = app.SettingsBag.PreferSPDIF;
      PvrPlayerInformation.SelectPreferredAudioStream(mediaPlayer, app.SettingsBag.PreferredAudioLanguage, app.SettingsBag.PreferredAudioFormat);
     
      return mediaPlayer;
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CreateWindow
    /// </summary>
    protected override Window CreateWindow() {
      return new TvApp.Radio.RadioWindow();
    }

    // ----------------------------------------------------------------
    /// <summary>
    /// CreateView
    /// </summary>
    protected override FrameworkElement CreateView() {
      // Unlike the TV context, which keeps the null View from the base, radio provides a view that
      // OnAttachedWindow puts into the window, linked back to this context.
      return new TvApp.Radio.RadioView { ChannelMediaPlayerContext = this };
    }
  }
}
