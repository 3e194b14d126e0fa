/*
 * Opens and tracks the TV application's media player contexts (Tv and Radio) and its
 * single-instance tool windows through one lazily created instance, reached via Global and driven
 * from the UI by the static TargetCommand fields at the end. Each CanShow method limits new
 * players by the device counts in MaxTvCount, MaxRadioCount and MaxPvrPlayerCount.
 * UpdatePvrResources refreshes these counts whenever the antenna configuration or the device list
 * changes. Adding or removing a Tv context starts or stops OnGuide through the collection-changed
 * handler. Removing a context, or exiting, asks the ILifeTimeManager whether the process should
 * shut down, and QueryShutdown keeps the process alive while any context exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Events;

using WELTETIX.Misc.Windows;

using WELTETIX.Translation;

using WELTETIX.WPFCore;

using WELTETIX.Misc.Util;

using WELTETIX.QUASL;

using TvApp.SetupWizard;
using TvApp.Radio;
using TvApp.Gallery;

using Window = System.Windows.Window;

namespace TvApp
{
  public class MasterControl : DispatcherObject, INotifyPropertyChanged, ILifeTimeManagerClient
  {
    #region Members
    /// <summary>
    /// Backing field for Global; it stays null until the first access, so nothing below is
    /// subscribed or registered before then.
    /// </summary>
    private static MasterControl s_Global;

    /// <summary>
    /// Every open Tv and Radio context, in insertion order; lookups with index 0 return the first
    /// match of a type, so this order decides which context counts as "the" Tv or Radio.
    /// </summary>
    private ObservableCollection<MediaPlayerContext> m_MediaPlayerContexts;

    /// <summary>
    /// The help viewer launched by ShowHelpDispatched; it stays non-null while that process runs,
    /// so a second request brings the window forward instead of starting another viewer.
    /// </summary>
    private Process m_HelpProcess;
    /// <summary>
    /// The three limits are filled by UpdatePvrResources from the channel checker's per-type and
    /// total device counts, and the CanShow methods test against them.
    /// </summary>
    private int m_MaxTvCount;
    private int m_MaxRadioCount;
    private int m_MaxPvrPlayerCount;

    /// <summary>
    /// Holds at most one open window per window type; entries are added by ShowTypedWindow and
    /// removed in OnTypedWindowClosed, so a closed window is never handed out again.
    /// </summary>
    private Dictionary<Type, Window> m_TypeWindowDictionary = new Dictionary<Type, Window>();
    #endregion Members
    #region Events
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion Events

    #region Constructors
    private MasterControl()
    {
      m_MediaPlayerContexts = new ObservableCollection<MediaPlayerContext>();
      // Subscribed before any context can be added, so even the first Tv context triggers the
      // OnGuide start check.
      m_MediaPlayerContexts.CollectionChanged += OnMediaPlayerContextsCollectionChanged;

      // Take care of PvrResources
      App app = App.Current;
      if (app != null)
      {
        if (app.TvContext != null)
        {
          if (app.TvContext.Configuration != null)
          {
            // Each step of the chain is null-checked because the constructor can run before the
            // app or its TV context exists; in that case only the device-change subscription below
            // is made.
            app.TvContext.Configuration.AntennaConfigManager.AntennaConfigChanged += OnUpdatePvrResources;
          }
        }
      }
      ConfigurationManager.Global.DevicesChanged += OnUpdatePvrResources;
      // Fills the limits once right away; later refreshes come through OnUpdatePvrResources.
      UpdatePvrResources();

      // Registration lets the lifetime manager call QueryShutdown on this instance; if no manager
      // is published, shutdown queries never reach this class.
      ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();
      if (lifeTimeManager != null)
      {
        lifeTimeManager.RegisterClient(this);
      }
    }

    /// <summary>
    /// Creates the instance on first access, which also runs the subscriptions and the first
    /// resource update in the constructor; every command goes through this property.
    /// </summary>
    public static MasterControl Global
    {
      get
      {
        if (s_Global == null)
        {
          s_Global = new MasterControl();
        }
        return s_Global;
      }
    }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// Each limit setter raises PropertyChanged only when the value actually differs, so repeated
    /// updates with the same device count stay silent.
    /// </summary>
    public int MaxTvCount
    {
      get { return m_MaxTvCount; }
      set
      {
        if (m_MaxTvCount != value)
        {
          m_MaxTvCount = value;
          OnPropertyChanged("MaxTvCount");
        }
      }
    }

    public int MaxRadioCount
    {
      get { return m_MaxRadioCount; }
      set
      {
        if (m_MaxRadioCount != value)
        {
          m_MaxRadioCount = value;
          OnPropertyChanged("MaxRadioCount");
        }
      }
    }

    public int MaxPvrPlayerCount
    {
      get { return m_MaxPvrPlayerCount; }
      set
      {
        if (m_MaxPvrPlayerCount != value)
        {
          m_MaxPvrPlayerCount = value;
          OnPropertyChanged("MaxPvrPlayerCount");
        }
      }
    }
    #endregion Properties

    #region Properties (Windows)
    /// <summary>
    /// Returns the open gallery window or null; the Has properties below only test for presence and
    /// never open anything.
    /// </summary>
    public GalleryWindow GalleryWindow
    {
      get { return GetTypedWindow(typeof(GalleryWindow)) as GalleryWindow; }
    }

    public bool HasGalleryWindow
    {
      get { return GalleryWindow != null; }
    }

    public GalleryPlayerWindow GalleryPlayerWindow
    {
      get { return GetTypedWindow(typeof(GalleryPlayerWindow)) as GalleryPlayerWindow; }
    }

    public bool HasGalleryPlayerWindow
    {
      get { return GalleryPlayerWindow != null; }
    }

    // Settings
    public SettingsWindow SettingsWindow
    {
      get { return GetTypedWindow(typeof(SettingsWindow)) as SettingsWindow; }
    }

    public bool HasSettingsWindow
    {
      get { return SettingsWindow != null; }
    }

    // SetupWizard
    public SetupWizardWindow SetupWizardWindow
    {
      get { return GetTypedWindow(typeof(SetupWizardWindow)) as SetupWizardWindow; }
    }

    public bool HasSetupWizardWindow
    {
      get { return SetupWizardWindow != null; }
    }
    #endregion Properties (Windows)

    #region Methods
    /// <summary>
    /// Builds the Id used to find a context by slot, for example type Tv with index 2 gives "Tv2";
    /// index 0 or below throws, because 0 means "any context of this type" in the lookups.
    /// </summary>
    public static string CreateID(MediaPlayerContextType type, int index)
    {
      if (index <= 0)
      {
        throw (new ArgumentException("index must be 1 or bigger"));
      }
      return string.Format("{0}{1}", type.ToString(), index.ToString());
    }

    /// <summary>
    /// The Id check comes first, so a duplicate throws before Initialize runs; Initialize runs
    /// before Add, so the collection-changed handler only ever sees initialized contexts.
    /// </summary>
    public void AddMediaPlayerContext(MediaPlayerContext mpc)
    {
      if (GetMediaPlayerContext(mpc.Id) != null)
      {
        throw (new ArgumentException("MediaPlayerContext with this Id already exists."));
      }
      mpc.Initialize();
      m_MediaPlayerContexts.Add(mpc);
    }

    /// <summary>
    /// The public overload is never silent, so the lifetime manager is always asked whether the app
    /// can now shut down.
    /// </summary>
    public void RemoveMediaPlayerContext(MediaPlayerContext mpc)
    {
      RemoveMediaPlayerContext(mpc, false);
    }

    // Methods (Tv)
    public bool HasTv(int index)
    {
      return (GetTv(index) != null);
    }

    /// <summary>
    /// An index of 0 or below returns the first Tv context of any slot rather than a specific one.
    /// </summary>
    public MediaPlayerContextTv GetTv(int index)
    {
      return (MediaPlayerContextTv)GetMediaPlayerContext(MediaPlayerContextType.Tv, index);
    }

    // Methods (Radio)
    public bool HasRadio(int index)
    {
      return (GetRadio(index) != null);
    }

    public MediaPlayerContextRadio GetRadio(int index)
    {
      return (MediaPlayerContextRadio)GetMediaPlayerContext(MediaPlayerContextType.Radio, index);
    }

    // Methods (Help / About...)
    private void ShowHelp()
    {
      App app = App.Current;
      if (app != null)
      {
        // Queued on the app dispatcher at Send priority, so the help window is handled on the UI
        // thread ahead of normal work.
        app.Dispatcher.BeginInvoke(DispatcherPriority.Send, new MethodNoParam(
          () =>
          {
            ShowHelpDispatched();
          }));
      }
    }

    private void ShowHelpDispatched()
    {
      // A still-running viewer is restored and brought to the front; any failure while doing so is
      // swallowed, and no new viewer is started.
      if (m_HelpProcess != null)
      {
        try
        {
          IntPtr hWnd = m_HelpProcess.MainWindowHandle;
          if (hWnd != IntPtr.Zero)
          {
            User32.SetForegroundWindow(hWnd);
            User32.ShowWindow(hWnd, User32.SW_RESTORE);
          }
        }
        catch { }
      }
      else
      {
        try
        {
          // The help file is chosen by the UI language, for example "de" looks for TVCenter_de.chm
          // in the startup folder; if that file is missing, TVCenter_en.chm is tried, and if
          // neither exists nothing happens.
          string language = Translator.Global.CurrentCulture.TwoLetterISOLanguageName;
          string helpFile = Path.Combine(WELTETIX.WPFCore.Application.StartupPath, string.Format("TVCenter_{0}.chm", language));
          if (File.Exists(helpFile) == false)
          {
            helpFile = Path.Combine(WELTETIX.WPFCore.Application.StartupPath, string.Format("TVCenter_{0}.chm", "en"));
          }

          if (File.Exists(helpFile) == true)
          {
            try
            {
              m_HelpProcess = Process.Start(helpFile);
              // EnableRaisingEvents must be set for Exited to fire; without it m_HelpProcess would
              // never be cleared and a closed viewer would block every later help request.
              m_HelpProcess.EnableRaisingEvents = true;
              m_HelpProcess.Exited += OnHelpProcessExited;
            }
            catch { }
          }
        }
        catch (Exception ex)
        {
          PTrace.DERR(ex.ToString());
        }
      }
    }

    /// <summary>
    /// Clears the reference so the next help request starts a fresh viewer.
    /// </summary>
    private void OnHelpProcessExited(object sender, EventArgs e)
    {
      m_HelpProcess.Exited -= OnHelpProcessExited;
      m_HelpProcess = null;
    }

    /// <summary>
    /// Shows the splash window modally, centered on the currently active application window.
    /// </summary>
    private void ShowAbout()
    {
      SplashWindow window = new SplashWindow();

      window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      window.Owner = WELTETIX.WPFCore.ControlHelper.GetActiveApplicationWindow();

      window.ShowDialog();
    }

    // Methods (ExitApp...)
    private bool CanExitAppUI
    {
      get
      {
        App app = App.Current;
        // Exiting the UI is offered only while the application has at least one window open.
        return ((app != null) && (app.Windows.Count > 0));
      }
    }

    /// <summary>
    /// Both exit paths defer the teardown to Background priority; this one then only asks the
    /// lifetime manager to check for shutdown, while ExitAppAll below forces it.
    /// </summary>
    private void ExitAppUI()
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT(
        () =>
        {
          Teardown();
          ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();
          if (lifeTimeManager != null)
          {
            lifeTimeManager.CheckForShutdown(true);
          }
        }));
    }

    private void ExitAppAll()
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT(
        () =>
        {
          Teardown();
          ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();
          if (lifeTimeManager != null)
          {
            lifeTimeManager.ForceShutdown();
          }
        }));
    }

    // Methods (Tear down)
    private void Teardown()
    {
      // Close existing windows
      int count = m_TypeWindowDictionary.Values.Count;
      // The windows are copied into an array first because each Close raises Closed, and
      // OnTypedWindowClosed removes the entry from the dictionary being read.
      Window[] windows = new Window[count];
      m_TypeWindowDictionary.Values.CopyTo(windows, 0);
      for (int i = 0; i < count; ++i)
      {
        windows[i].Close();
      }

      // Tear down mediaplayers
      while (m_MediaPlayerContexts.Count > 0)
      {
        // Always takes the element at index 0 because each teardown removes that context, so the
        // loop ends once the collection is empty; the silent removal skips a shutdown check for
        // every context.
        TearDownMediaPlayerContext(m_MediaPlayerContexts[0]);
      }
    }

    // Methods (Tv)
    private bool CanShowTv(object index)
    {
      // A non-numeric or missing parameter gives index 0, which passes the limit check and then
      // asks HasTv whether any Tv context exists.
      int idx = GetIndexFromParam(index);
      if (idx > this.MaxTvCount)
      {
        return false;
      }

      // A context that already exists for this slot can always be shown again, since showing it
      // only reactivates it.
      if (HasTv(idx))
      {
        return true;
      }

      // Example: with MaxTvCount 2 and Tv1 and Tv2 open, a request for slot 3 already failed
      // above, and any other new slot fails here.
      int tvCount = GetMediaPlayerContextCount(MediaPlayerContextType.Tv);
      if (tvCount == this.MaxTvCount)
      {
        return false;
      }

      int radioCount = GetMediaPlayerContextCount(MediaPlayerContextType.Radio);
      // When Tv and Radio together use every device, for example MaxPvrPlayerCount 2 with Tv1 and
      // Radio1 open, a new Tv is allowed only if some context plays through a PvrMediaPlayer
      // without an associated recorder, because such a context can be torn down to free its
      // device.
      if ((tvCount + radioCount) >= this.MaxPvrPlayerCount)
      {
        return this.HasMediaPlayerContextWhichAllowsTearDown;
      }

      // The last word on a new player comes from the channel checker's availability for the Tv
      // channel type.
      IConfiguration configuration = App.Current.TvContext.Configuration;
      if (configuration == null)
      {
        return false;
      }
      return configuration.ChannelChecker.IsPlayerAvailable(ChannelType.Tv);
    }

    private void ShowTv(object index)
    {
      MediaPlayerContext tv = null;

      // A positive index selects an exact slot; otherwise the first existing Tv is reused, and if
      // none exists slot 1 is created.
      int idx = GetIndexFromParam(index);
      if (idx > 0)
      {
        tv = GetMediaPlayerContext(MediaPlayerContextType.Tv, idx);
      }
      else
      {
        idx = 1;
        tv = GetMediaPlayerContext(MediaPlayerContextType.Tv, 0);
      }

      if (tv == null)
      {
        // No more PvrPlayer against the tuner available remove a PreviewPlayer instead
        if (this.m_MediaPlayerContexts.Count == this.MaxPvrPlayerCount)
        {
          // Only a Radio context without an associated recorder is torn down here; if none
          // qualifies, nothing is freed and the new Tv context is still created.
          TearDownPreviewMediaPlayerContext(MediaPlayerContextType.Radio);
        }

        tv = new MediaPlayerContextTv(CreateID(MediaPlayerContextType.Tv, idx));
        AddMediaPlayerContext(tv);
        // Passes null to AttachToWindow after the context has been added, so the
        // collection-changed handler has already run for it.
        tv.AttachToWindow(null);

        App app = App.Current;
        if (app != null)
        {
          // The system time check runs only when a new Tv context is created, not when an existing
          // one is reactivated.
          app.CheckSystemTimeSettings();
        }
      }

      if (tv != null)
      {
        tv.Activate();
      }
    }

    private void ShowTvAsync(object index)
    {
      // Queues ShowTv at Background priority with the command parameter passed as the argument, so
      // the caller returns before the player is created.
      App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT<object>(
        (idx) =>
        {
          ShowTv(idx);
        }), index);
    }

    // Methods (Radio)
    private bool CanShowRadio(object index)
    {
      // Mirrors CanShowTv with the Radio limit and the Radio channel type; the shared total
      // MaxPvrPlayerCount still counts Tv and Radio together.
      int idx = GetIndexFromParam(index);
      if (idx > this.MaxRadioCount)
      {
        return false;
      }
      if (HasRadio(idx))
      {
        return true;
      }

      // For example, with MaxRadioCount 1 and Radio1 open, a request for any new slot fails here
      // while Radio1 itself stays showable.
      int radioCount = GetMediaPlayerContextCount(MediaPlayerContextType.Radio);
      if (radioCount == this.MaxRadioCount)
      {
        return false;
      }

      int tvCount = GetMediaPlayerContextCount(MediaPlayerContextType.Tv);
      // When the shared total is used up, a new Radio is allowed only if some context could be
      // torn down.
      if ((tvCount + radioCount) >= this.MaxPvrPlayerCount)
      {
        return this.HasMediaPlayerContextWhichAllowsTearDown;
      }

      IConfiguration configuration = App.Current.TvContext.Configuration;
      if (configuration == null)
      {
        return false;
      }
      return configuration.ChannelChecker.IsPlayerAvailable(ChannelType.Radio);
    }

    private void ShowRadio(object index)
    {
      MediaPlayerContext radio = null;

      // Same slot rules as ShowTv: index 0 or below reuses the first Radio, or creates Radio1 if
      // there is none.
      int idx = GetIndexFromParam(index);
      if (idx > 0)
      {
        radio = GetMediaPlayerContext(MediaPlayerContextType.Radio, idx);
      }
      else
      {
        idx = 1;
        radio = GetMediaPlayerContext(MediaPlayerContextType.Radio, 0);
      }

      if (radio == null)
      {
        // No more PvrPlayer against the tuner available remove a PreviewPlayer instead
        if (this.m_MediaPlayerContexts.Count == this.MaxPvrPlayerCount)
        {
          // In the Radio path, a Tv context without an associated recorder is the one freed.
          TearDownPreviewMediaPlayerContext(MediaPlayerContextType.Tv);
        }

        // The Id comes from the slot, for example index 2 gives "Radio2", which GetRadio(2) later
        // finds again.
        radio = new MediaPlayerContextRadio(CreateID(MediaPlayerContextType.Radio, idx));
        AddMediaPlayerContext(radio);
        radio.AttachToWindow(null);
      }

      if (radio != null)
      {
        radio.Activate();
      }
    }

    public void ShowRadioAsync(object index)
    {
      // Public counterpart of ShowTvAsync for Radio, deferred to Background priority on the app
      // dispatcher.
      App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT<object>(
        (idx) =>
        {
          ShowRadio(idx);
        }), index);
    }

    // Methods (Channel)
    private void ShowChannel(IChannelBase channel)
    {
      // A null channel, for example from a null command parameter, is ignored.
      if (channel == null)
      {
        return;
      }

      MediaPlayerContext tv = GetMediaPlayerContext(MediaPlayerContextType.Tv, 0);
      if (tv == null)
      {
        // ShowTv(null) reuses or creates a Tv context, so the lookup after it normally finds one.
        ShowTv(null);
        tv = GetMediaPlayerContext(MediaPlayerContextType.Tv, 0);
      }

      if (tv != null)
      {
        TvWindow tvWindow = tv.AttachedWindow as TvWindow;
        if (tvWindow != null)
        {
          // The channel is applied only when the context's attached window is a TvWindow;
          // otherwise the call has no visible effect.
          tvWindow.MainMediaPlayerSource = channel;
        }
      }
    }

    // Methods (Gallery)
    private void ShowGallery()
    {
      ShowTypedWindow(typeof(GalleryWindow));
    }

    private void ShowGalleryPlayer(GalleryItem item)
    {
      GalleryPlayerWindow window = GetTypedWindow(typeof(GalleryPlayerWindow)) as GalleryPlayerWindow;
      if (window == null)
      {
        // The screen-saver binding to the settings bag is set only when this call creates the
        // window, so an existing player window is never bound a second time.
        window = ShowTypedWindow(typeof(GalleryPlayerWindow)) as GalleryPlayerWindow;

        // Make it one time only if the TypeWindow was opened for this item
        ControlHelper.SetBinding(App.Current.SettingsBag, "DisableScreenSaver", window, WELTETIX.WPFCore.Window.DisableScreenSaverProperty);
      }
      else
      {
        // For an existing window, ShowTypedWindow restores it from minimized and activates it.
        window = ShowTypedWindow(typeof(GalleryPlayerWindow)) as GalleryPlayerWindow;
      }

      if ((item != null) && (window != null))
      {
        window.GalleryItem = item;
      }
    }

    // Methods (Settings)
    private void ShowSettings(object param)
    {
      // Without a parameter, an open setup wizard takes priority over opening settings; a non-null
      // parameter always opens settings.
      if ((param == null) && (HasSetupWizardWindow == true))
      {
        ShowSetupWizard();
        return;
      }
      ShowTypedWindow(typeof(SettingsWindow));
    }

    private void ShowSetupWizard()
    {
      // The reverse rule: an open settings window is shown instead of starting the wizard, so the
      // two windows are never opened from each other's command.
      if (HasSettingsWindow == true)
      {
        ShowTypedWindow(typeof(SettingsWindow));
        return;
      }
      ShowTypedWindow(typeof(SetupWizardWindow));
    }

    private void ShowRecordingTasks(object param)
    {
      ShowTypedWindow(typeof(RecordingTasksWindow));

      if (param != null)
      {
        MediaPlayerContext mpc = null;
        // The parameter is expected to be the calling player window; for a RadioWindow the context
        // is read from the RadioView found in its visual tree.
        if (param is TvWindow)
        {
          mpc = (param as TvWindow).ChannelMediaPlayerContext;
        }
        else if (param is RadioWindow)
        {
          RadioView view = VisualTree.FindChild<RadioView>(param as RadioWindow);
          if (view != null)
          {
            mpc = view.ChannelMediaPlayerContext;
          }
        }

        if (mpc != null)
        {
          RecordingTasksWindow window = GetTypedWindow(typeof(RecordingTasksWindow)) as RecordingTasksWindow;
          if (window != null)
          {
            // The window is shown before the context is assigned, so an already open tasks window
            // switches to the calling player's context.
            window.MediaPlayerContext = mpc;
          }
        }
      }
    }

    private void ShowChannelInfo(object param)
    {
      ShowTypedWindow(typeof(ChannelInfoWindow));

      if (param != null)
      {
        MediaPlayerContext mpc = null;
        if (param is TvWindow)
        {
          mpc = (param as TvWindow).ChannelMediaPlayerContext;
        }
        else if (param is RadioWindow)
        {
          RadioView view = VisualTree.FindChild<RadioView>(param as RadioWindow);
          if (view != null)
          {
            mpc = view.ChannelMediaPlayerContext;
          }
        }

        if (mpc != null)
        {
          ChannelInfoWindow window = GetTypedWindow(typeof(ChannelInfoWindow)) as ChannelInfoWindow;
          if (window != null)
          {
            // Owning the info window by the caller keeps it above that player window; the owner
            // stays null when the parameter is not a Window.
            window.Owner = param as Window;
            ChannelInfoView view = VisualTree.FindChild<ChannelInfoView>(window);
            if (view != null)
            {
              // The view receives the player itself rather than the context; if the view is not
              // found, the window stays open without a player.
              view.MediaPlayer = mpc.MediaPlayer;
            }
          }
        }
      }
    }

    // Methods (Epg)
    private bool CanShowEpg
    {
      // Electronic program guide support depends only on OnGuide reporting that it is installed.
      get { return OnGuide.IsInstalled; }
    }

    private void ShowEpg()
    {
      OnGuide.Activate();
    }

    // Methods (ILifeTimeManagerClient)
    public void QueryShutdown(ILifeTimeManager manager, QueryShutdownArgs args)
    {
      // On a forced shutdown all windows and contexts are torn down and no keep-alive vote is
      // given.
      if (args.IsForceShutdown == true)
      {
        Teardown();
        return;
      }
      // Otherwise the app is kept alive while any Tv or Radio context is still open.
      args.WantsToKeepAlive = this.m_MediaPlayerContexts.Count > 0;
    }

    // Methods (Helpers)
    private void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    private void OnMediaPlayerContextsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // Replace and Move changes are ignored; only Add, Remove and Reset affect OnGuide.
      switch (e.Action)
      {
        case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
          // Start OnGuide if required
          foreach (var item in e.NewItems)
          {
            MediaPlayerContext mpc = item as MediaPlayerContext;
            if (mpc.MediaPlayerContextType == MediaPlayerContextType.Tv)
            {
              CheckOnGuideStart();
            }
          }
          break;

        case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
          // Shutdown OnGuide if required
          foreach (var item in e.OldItems)
          {
            MediaPlayerContext mpc = item as MediaPlayerContext;
            if (mpc.MediaPlayerContextType == MediaPlayerContextType.Tv)
            {
              // OnGuide is shut down only when the last Tv context is gone, because the index-0
              // lookup returns any remaining Tv.
              if (GetMediaPlayerContext(MediaPlayerContextType.Tv, 0) == null)
              {
                CheckOnGuideShutdown();
              }
            }
          }
          break;

        case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
          // A Reset reports no old items, so OnGuide is stopped unconditionally.
          CheckOnGuideShutdown();
          break;
      }
    }

    private void CheckOnGuideStart()
    {
      if (OnGuide.IsRunning == false)
      {
        PTrace.D1("Preload OnGuide...");
        OnGuide.Startup();
      }
    }

    private void CheckOnGuideShutdown()
    {
      if (OnGuide.IsRunning == true)
      {
        PTrace.D1("Shutdown OnGuide...");
        OnGuide.Shutdown();
      }
    }

    private int GetIndexFromParam(object param)
    {
      int index = 0;
      // Accepts a boxed int or a numeric string, for example "3" gives 3; null, "abc" or any other
      // type gives 0, and negative numbers pass through unchanged.
      if (param is int)
      {
        index = (int)param;
      }
      else if (param is string)
      {
        int number;
        if (int.TryParse((string)param, out number))
        {
          index = number;
        }
      }
      return index;
    }

    private int GetMediaPlayerContextCount(MediaPlayerContextType type)
    {
      int ret = 0;
      // Counts by type with a linear scan; the collection holds at most a few contexts, bounded by
      // the device limits.
      foreach (var item in m_MediaPlayerContexts)
      {
        if (item.MediaPlayerContextType == type)
        {
          ret++;
        }
      }
      return ret;
    }

    private MediaPlayerContext GetMediaPlayerContext(MediaPlayerContextType type, int index)
    {
      // A positive index is turned into an Id, for example Tv with 2 gives "Tv2", and matched
      // exactly; there is no fallback to another slot.
      if (index > 0)
      {
        return GetMediaPlayerContext(CreateID(type, index));
      }
      // For index 0 or below, the first context of the type in insertion order is returned.
      foreach (var item in m_MediaPlayerContexts)
      {
        if (item.MediaPlayerContextType == type)
        {
          return item;
        }
      }
      return null;
    }

    private MediaPlayerContext GetMediaPlayerContext(string id)
    {
      foreach (var mpc in m_MediaPlayerContexts)
      {
        if (mpc.Id == id)
        {
          return mpc;
        }
      }
      return null;
    }

    private bool HasMediaPlayerContextWhichAllowsTearDown
    {
      get
      {
        foreach (var mpc in m_MediaPlayerContexts)
        {
          // Any type qualifies here, Tv or Radio: a context counts as freeable when it plays
          // through a PvrMediaPlayer with no associated recorder.
          PvrMediaPlayer pvrMp = mpc.MediaPlayer as PvrMediaPlayer;
          if ((pvrMp != null) && (pvrMp.HasAssociatedRecorder == false))
          {
            return true;
          }
        }
        return false;
      }
    }

    private void TearDownMediaPlayerContext(MediaPlayerContext mpc)
    {
      Window window = mpc.AttachedWindow;
      if (window != null)
      {
        // The context is detached before its window is closed, so the window closes without a
        // player attached.
        mpc.DetachFromWindow();
        window.Close();
      }
      // Silent, because callers such as Teardown and the preview eviction handle the shutdown
      // decision themselves.
      RemoveMediaPlayerContext(mpc, true);
    }

    private bool TearDownPreviewMediaPlayerContext(MediaPlayerContextType type)
    {
      foreach (var mpc in m_MediaPlayerContexts)
      {
        if (mpc.MediaPlayerContextType == type)
        {
          PvrMediaPlayer pvrMp = mpc.MediaPlayer as PvrMediaPlayer;
          // Contexts whose player has an associated recorder are skipped, so a running recording
          // is never torn down to make room.
          if ((pvrMp != null) && (pvrMp.HasAssociatedRecorder == false))
          {
            TearDownMediaPlayerContext(mpc);
            // Returns immediately after the removal, so the foreach does not continue over the
            // collection it has just changed.
            return true;
          }
        }
      }
      return false;
    }

    private void RemoveMediaPlayerContext(MediaPlayerContext mpc, bool silent)
    {
      if (m_MediaPlayerContexts.Contains(mpc) == true)
      {
        // Removing first lets the collection-changed handler stop OnGuide before the context is
        // terminated.
        m_MediaPlayerContexts.Remove(mpc);
        mpc.Terminate();

        // The shutdown check passes true, the same argument ExitAppUI uses.
        if (silent == false)
        {
          ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();
          if (lifeTimeManager != null)
          {
            lifeTimeManager.CheckForShutdown(true);
          }
        }
      }
    }

    private Window ShowTypedWindow(Type type)
    {
      Window window = null;
      // The window type is the key, so each type has at most one open instance.
      if (m_TypeWindowDictionary.TryGetValue(type, out window) == false)
      {
        // The type needs a public parameterless constructor; a type that is not a Window gives
        // null, and nothing is stored or shown.
        window = Activator.CreateInstance(type) as Window;
        if (window != null)
        {
          m_TypeWindowDictionary.Add(type, window);
          window.Closed += OnTypedWindowClosed;
          window.Show();
        }
      }
      else
      {
        // A minimized window is restored first, since Activate alone would leave it minimized.
        if (window.WindowState == WindowState.Minimized)
        {
          window.WindowState = WindowState.Normal;
        }
        window.Activate();
      }
      return window;
    }

    private Window GetTypedWindow(Type type)
    {
      Window ret = null;
      // Returns null when no window of that type is open; it never creates one.
      m_TypeWindowDictionary.TryGetValue(type, out ret);
      return ret;
    }

    private void OnTypedWindowClosed(object sender, EventArgs e)
    {
      Window window = sender as Window;
      // The entry is found by the window's runtime type, which matches the key used in
      // ShowTypedWindow for every window created there.
      if (m_TypeWindowDictionary.ContainsKey(window.GetType()) == true)
      {
        m_TypeWindowDictionary.Remove(window.GetType());
        window.Closed -= OnTypedWindowClosed;
      }
    }

    private void OnUpdatePvrResources(object sender, DataChangedEventArgs e)
    {
      // Configuration and device events are handled later, at Background priority on this object's
      // dispatcher, instead of inside the event.
      Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT(
        () =>
        {
          UpdatePvrResources();
        }));
    }

    private void UpdatePvrResources()
    {
      App app = App.Current;
      if (app == null)
      {
        return;
      }

      if (App.Current.TvContext == null)
      {
        return;
      }

      IConfiguration configuration = App.Current.TvContext.Configuration;
      if (configuration == null)
      {
        return;
      }

      int tvDevices, radioDevices, totalDevices;
      // For example, two tuners each able to carry Tv and Radio might give 2, 2 and 2, capping Tv
      // and Radio at two each and both together at two.
      configuration.ChannelChecker.GetAvailableDevices(out tvDevices, out radioDevices, out totalDevices);

      MaxTvCount = tvDevices;
      MaxRadioCount = radioDevices;
      // After the limits change, InvalidateRequerySuggested makes WPF re-query CanExecute, so
      // command-bound buttons enable or disable according to the new counts.
      MaxPvrPlayerCount = totalDevices;

      // Reevaluate 
      CommandManager.InvalidateRequerySuggested();
    }
    #endregion Methods

    #region Commands
    // Commands (Tv)
    public static TargetCommand CmdShowTv = new TargetCommand(
      (param) =>
      {
        // Every command resolves Global on each call, so the first command used creates the
        // instance and its subscriptions.
        return Global.CanShowTv(param);
      },
      (param) =>
      {
        Global.ShowTv(param);
      });

    public static TargetCommand CmdShowTvAsync = new TargetCommand(
      (param) =>
      {
        return Global.CanShowTv(param);
      },
      (param) =>
      {
        // Uses the same availability check as CmdShowTv; only the execution is deferred.
        Global.ShowTvAsync(param);
      });

    // Commands (Radio)
    public static TargetCommand CmdShowRadio = new TargetCommand(
      (param) =>
      {
        return Global.CanShowRadio(param);
      },
      (param) =>
      {
        Global.ShowRadio(param);
      });

    public static TargetCommand CmdShowRadioAsync = new TargetCommand(
      (param) =>
      {
        return Global.CanShowRadio(param);
      },
      (param) =>
      {
        Global.ShowRadioAsync(param);
      });

    // Commands (Channel)
    public static TargetCommand CmdShowChannel = new TargetCommand(
      (param) =>
      {
        // The cast throws for a parameter of another type, while a null parameter reaches
        // ShowChannel and is ignored.
        Global.ShowChannel((IChannelBase)param);
      });

    // Commands (Gallery)
    public static TargetCommand CmdShowGalleryPlayer = new TargetCommand(
      (param) =>
      {
        // A null item still opens or activates the player window; only the item assignment is
        // skipped.
        Global.ShowGalleryPlayer((GalleryItem)param);
      });

    public static TargetCommand CmdShowGallery = new TargetCommand(
      (param) =>
      {
        Global.ShowGallery();
      });

    // Commands (Settings)
    public static TargetCommand CmdShowSettings = new TargetCommand(
      (param) =>
      {
        Global.ShowSettings(param);
      });

    public static TargetCommand CmdShowSetupWizard = new TargetCommand(
      (param) =>
      {
        Global.ShowSetupWizard();
      });

    public static TargetCommand CmdShowEpg = new TargetCommand(
      (param) =>
      {
        // Enabled only while OnGuide is installed.
        return Global.CanShowEpg;
      },
      (param) =>
      {
        Global.ShowEpg();
      });

    public static TargetCommand CmdShowRecordingTasks = new TargetCommand(
      (param) =>
      {
        Global.ShowRecordingTasks(param);
      });

    public static TargetCommand CmdShowChannelInfo = new TargetCommand(
      (param) =>
      {
        Global.ShowChannelInfo(param);
      });

    // Commands (Misc)
    public static TargetCommand CmdShowAbout = new TargetCommand(
      (param) =>
      {
        Global.ShowAbout();
      });

    public static TargetCommand CmdShowHelp = new TargetCommand(
      (param) =>
      {
        Global.ShowHelp();
      });

    public static TargetCommand CmdExitAppUI = new TargetCommand(
      (param) =>
      {
        // Available only while at least one window is open.
        return Global.CanExitAppUI;
      },
      (param) =>
      {
        Global.ExitAppUI();
      });

    public static TargetCommand CmdExitAppAll = new TargetCommand(
      (param) =>
      {
        // Forces shutdown after the teardown, with no availability check supplied.
        Global.ExitAppAll();
      });
    #endregion Commands
  }
}
