namespace TvApp
{
  #region Using directives

  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  using WELTETIX.Misc.IO;
  using WELTETIX.Misc.Util;
  using WELTETIX.WPFCore;
  using WELTETIX.TV.DistanTv;
  using WELTETIX.TV.RemoteTv;
  using WELTETIX.Translation;
  using Window = System.Windows.Window;

  #endregion Using directives

  /// <summary>
  /// Provides the page for handling remote TV support.
  /// </summary>
  [SettingsPageInfo(Name = "Settings.DistanTvMobile", MinWidth = 400, MinHeight = 300, ImagePackURI = @"pack://application:,,,/Images/SettingsDistanTvMobile.png")]
  public partial class SettingsPageRemoteTv : System.Windows.Controls.UserControl
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsPageRemoteTv" /> class.
    /// </summary>
    /// <param name="settingsNavigation">The setting navigation.</param>
    public SettingsPageRemoteTv
      (ISettingsNavigation settingsNavigation)
    {
      InitializeComponent();

      CommandBindings.Add(new CommandBinding(CmdCheckInternetAccess, ExecuteCheckInternetAccess, CanCheckInternetAccess));

      // Bindings in the page's XAML resolve against this page's dependency properties and
      // LocalAddresses.
      DataContext = this;

      // Server and network subscriptions are tied to page navigation. Finish and cancel also run
      // OnLeave, so no handler stays attached after the dialog closes.
      settingsNavigation.ChangedPage += new SettingsNavigationEventHandler(OnChangedPage);
      settingsNavigation.ExecuteFinish += OnExecuteFinishOrCancel;
      settingsNavigation.ExecuteCancel += OnExecuteFinishOrCancel;
    }

    #endregion Constructor

    #region Public properties

    /// <summary>
    /// Gets the remote TV server HTTP interface.
    /// </summary>
    /// <value>The remote TV server HTTP interface.</value>
    public IRemoteTvServerHttp IRemoteTvServerHttp
    {
      // Looked up on every access and may be null when the remote TV server is not available.
      get { return PublicInterface.Get<IRemoteTvServerHttp>(); }
    }

    /// <summary>
    /// Gets the local addresses.
    /// </summary>
    /// <value>The local addresses.</value>
    public IList<string> LocalAddresses
    {
      // The same ObservableCollection instance is always returned. It is cleared and refilled in
      // place, so bound lists see the changes.
      get { return m_LocalAddresses; }
    }

    /// <summary>
    /// Gets the internet address.
    /// </summary>
    /// <value>The internet address.</value>
    public string InternetAddress
    {
      get { return (string)GetValue(InternetAddressProperty); }
      set { SetValue(InternetAddressProperty, value); }
    }

    /// <summary>
    /// Gets the internet IP address.
    /// </summary>
    /// <value>The internet IP address.</value>
    public IPAddress InternetIPAddress
    {
      get { return (IPAddress)GetValue(InternetIPAddressProperty); }
      set { SetValue(InternetIPAddressProperty, value); }
    }

    /// <summary>
    /// Gets a value indicating whether the internet access test failed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the internet access test failed; otherwise, <c>false</c>.
    /// </value>
    public bool IsInternetAccessTestFailed
    {
      get { return (bool)GetValue(IsInternetAccessTestFailedProperty); }
      set { SetValue(IsInternetAccessTestFailedProperty, value); }
    }

    /// <summary>
    /// Gets a value indicating whether the internet access check is active.
    /// </summary>
    public bool IsInternetAccessCheckActive
    {
      get { return (bool)GetValue(IsInternetAccessCheckActiveProperty); }
      set { SetValue(IsInternetAccessCheckActiveProperty, value); }
    }

    public string ServerStateText
    {
      get { return (string)GetValue(ServerStateTextProperty); }
      set { SetValue(ServerStateTextProperty, value); }
    }

    /// <summary>
    /// Defaults to true and is recalculated on each OnEnter.
    /// </summary>
    public bool CanStartServer
    {
      get { return (bool)GetValue(CanStartServerProperty); }
      set { SetValue(CanStartServerProperty, value); }
    }

    #endregion Public properties

    #region Dependency properties

    /// <summary>
    /// The DependencyProperty for the InternetAddress property.
    /// Backer for <see cref="SettingsPageRemoteTv.InternetAddress"/>.
    /// </summary>
    public static readonly DependencyProperty InternetAddressProperty = DependencyProperty.Register("InternetAddress", typeof(string), typeof(SettingsPageRemoteTv), new UIPropertyMetadata(null));

    /// <summary>
    /// The DependencyProperty for the InternetIPAddress property.
    /// Backer for <see cref="SettingsPageRemoteTv.InternetIPAddress"/>.
    /// </summary>
    public static readonly DependencyProperty InternetIPAddressProperty = DependencyProperty.Register("InternetIPAddress", typeof(IPAddress), typeof(SettingsPageRemoteTv), new UIPropertyMetadata(null));

    /// <summary>
    /// The DependencyProperty for the IsInternetAccessTestFailed property.
    /// Backer for <see cref="SettingsPageRemoteTv.IsInternetAccessTestFailed"/>.
    /// </summary>
    public static readonly DependencyProperty IsInternetAccessTestFailedProperty = DependencyProperty.Register("IsInternetAccessTestFailed", typeof(bool), typeof(SettingsPageRemoteTv), new UIPropertyMetadata(false));

    /// <summary>
    /// The DependencyProperty for the IsInternetAccessCheckActive property.
    /// Backer for <see cref="SettingsPageRemoteTv.IsInternetAccessCheckActive"/>.
    /// </summary>
    public static readonly DependencyProperty IsInternetAccessCheckActiveProperty = DependencyProperty.Register("IsInternetAccessCheckActive", typeof(bool), typeof(SettingsPageRemoteTv), new UIPropertyMetadata(false));

    /// <summary>
    /// The DependencyProperty for the ServerStateText property.
    /// Backer for <see cref="SettingsPageRemoteTv.ServerStateText"/>.
    /// </summary>
    public static readonly DependencyProperty ServerStateTextProperty = DependencyProperty.Register("ServerStateText", typeof(string), typeof(SettingsPageRemoteTv), new UIPropertyMetadata(null));

    /// <summary>
    /// The DependencyProperty for the CanStartServer property.
    /// Backer for <see cref="SettingsPageRemoteTv.CanStartServer"/>.
    /// </summary>
    public static readonly DependencyProperty CanStartServerProperty = DependencyProperty.Register("CanStartServer", typeof(bool), typeof(SettingsPageRemoteTv), new UIPropertyMetadata(true));

    #endregion Dependency properties

    #region Event handler

    /// <summary>
    /// Called when a server property changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    void OnServerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // if not called from main UI thread ...
      if (!CheckAccess())
      {
        // ... re-dispatch to UI thread
        Dispatcher.BeginInvoke
              (
                System.Windows.Threading.DispatcherPriority.Normal,
                new PropertyChangedEventHandler(OnServerPropertyChanged),
                sender,
                e
              );

        // The return stops the handler from running a second time on the worker thread; the
        // UI-thread copy does the work.
        return;
      }

      switch (e.PropertyName)
      {
        case "IsRunning":
          UpdateServerStateText();

          break;

        case "IsInternetAccessEnabled":
          // The sender must be the server interface, because it is cast directly. The warning
          // dialog is modal and is closed before the access check starts.
          if (((IRemoteTvServerHttp)sender).IsInternetAccessEnabled &&
              iPhoneUMTSWarning.NeedsDisplay)
          {
            var standardDialog = StandardDialog.CreateForFixedContent
              (
                Translator.Global.Localize("Warning"),
                new iPhoneUMTSWarning(),
                Window.GetWindow(this)
              );

            standardDialog.StandardDialogButtons = StandardDialogButtons.OK;

            standardDialog.ShowDialog();
          }

          // Also runs when access was just disabled; in that case it only resets the display to
          // the disabled text.
          HandleInternetAccessCheck(true);

          break;

        case "IsLanAccessEnabled":
          UpdateLocalIPAddresses();

          break;

        case "Port":
          // Both the LAN list and the internet address include the port, so both are rebuilt.
          UpdateLocalIPAddresses();
          HandleInternetAccessCheck(true);
          break;
      }
    }

    /// <summary>
    /// Called when the settings page switch to a new setting page.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="WELTETIX.WPFCore.SettingsNavigationChangeEventArgs"/> instance containing the event data.</param>
    private void OnChangedPage(object sender, SettingsNavigationChangeEventArgs e)
    {
      // switched to this page?
      if ((e.DestinationPage != null) &&
          (e.DestinationPage.Instance == this))
      {
        // The return keeps a single event from running both OnEnter and OnLeave.
        OnEnter();
        return;
      }

      // switched away from this page?
      if ((e.SourcePage != null) &&
          (e.SourcePage.Instance == this))
      {
        OnLeave();
      }
    }

    /// <summary>
    /// Called when the settings are finished or cancelled.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnExecuteFinishOrCancel(object sender, EventArgs e)
    {
      // Removing handlers that were never added has no effect, so this is harmless if the page was
      // never entered.
      OnLeave();
    }

    #endregion Event handler

    #region Helper methods

    /// <summary>
    /// Call on select.
    /// </summary>
    void OnEnter()
    {
      ITranslator tl = Translator.Global;

      if (tl == null)
      {
        // Without a translator nothing is subscribed, and the page stays static until the next
        // entry.
        return;
      }

      // Texts are localized only once, so a later culture change is not reflected in them.
      if (m_TextUnknown == null)
      {
        m_TextUnknown = tl.Localize("Settings.RemoteTv.Unknown");
      }

      if (m_TextDisabled == null)
      {
        m_TextDisabled = tl.Localize("Settings.RemoteTv.Disabled");
      }
      IDistanTvManager iDistanTvManager = PublicInterface.Get<IDistanTvManager>();
      // Starting is allowed when there is no DistanTv manager or its server is not running.
      CanStartServer = iDistanTvManager == null || (iDistanTvManager != null && !iDistanTvManager.IsServerRunning);

      UpdateLocalIPAddresses();
      HandleInternetAccessCheck(false);
      UpdateServerStateText();

      // register for remote TV server property changes
      IRemoteTvServerHttp si = IRemoteTvServerHttp;
      if (si != null)
      {
        si.PropertyChanged += OnServerPropertyChanged;
      }

      // register for network changes
      NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
    }

    /// <summary>
    /// Call on deselect.
    /// </summary>
    void OnLeave()
    {
      // unregister from remote TV server property changes
      IRemoteTvServerHttp si = IRemoteTvServerHttp;
      if (si != null)
      {
        si.PropertyChanged -= OnServerPropertyChanged;
      }

      // unregister from network changes
      NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
    }

    /// <summary>
    /// Called when a network address changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void OnNetworkAddressChanged(object sender, EventArgs e)
    {
      // if not called from main UI thread ...
      if (!CheckAccess())
      {
        // ... re-dispatch to UI thread
        Dispatcher.BeginInvoke
              (
                System.Windows.Threading.DispatcherPriority.Normal,
                new NetworkAddressChangedEventHandler(OnNetworkAddressChanged),
                sender,
                e
              );

        return;
      }

      UpdateLocalIPAddresses();
      HandleInternetAccessCheck(false);
    }

    /// <summary>
    /// Updates the local IP addresses.
    /// </summary>
    private void UpdateLocalIPAddresses()
    {
      // The list is rebuilt from scratch on every call.
      m_LocalAddresses.Clear();

      IRemoteTvServerHttp si = IRemoteTvServerHttp;

      // if invalid interface or disabled ...
      if (si == null)
      {
        // This may add null if OnEnter returned early before localizing the texts.
        m_LocalAddresses.Add(m_TextUnknown);
      }
      else
      {
        if (si.IsLanAccessEnabled)
        {
          // The format carries the port; for port 8080 it is "{0}:8080".
          IPHelper.LANAddresses(m_LocalAddresses, "{0}:" + si.Port, true);
        }

        // This covers both disabled LAN access and no LAN address being found.
        if (m_LocalAddresses.Count == 0)
        {
          m_LocalAddresses.Add(m_TextDisabled);
        }
      }
    }

    /// <summary>
    /// Updates the state text.
    /// </summary>
    private void UpdateServerStateText()
    {
      ITranslator tl = Translator.Global;

      if (tl == null)
      {
        return;
      }

      IRemoteTvServerHttp si = IRemoteTvServerHttp;

      if (si == null)
      {
        ServerStateText = tl.Localize("Settings.RemoteTv.Disabled");
      }
      else if (si.IsRunning)
      {
        ServerStateText = tl.Localize("Settings.RemoteTv.ServerStateRunning");
      }
      else
      {
        ServerStateText = tl.Localize("Settings.RemoteTv.ServerStateStopped");
      }
    }

    /// <summary>
    /// Handles the internet access check.
    /// </summary>
    /// <param name="showWizard">if set to <c>true</c> [show wizard].</param>
    private void HandleInternetAccessCheck(bool showWizard)
    {
      // get a handle of the remote TV interface and interlock it ...
      IRemoteTvServerHttp si = IRemoteTvServerHttp;

      // Only one check runs at a time. A call made while a check is pending is dropped, including
      // its showWizard value.
      if (si != null && si.IsInternetAccessEnabled)
      {
        // interlock
        lock (this)
        {
          // start only a new request if there is no one pending ...
          if (m_InternetAccessResult == null)
          {
            // Old results are cleared before the new check starts, so stale addresses are never
            // shown during it.
            InternetAddress = m_TextUnknown;
            InternetIPAddress = null;
            IsInternetAccessTestFailed = false;

            IsInternetAccessCheckActive = true;
            m_InternetAccessResult = InternetAccessCheck.BeginGetInternetIpAddressWithPortCheck(si.Port, showWizard, OnHandledInternetAccessCheck);
          }
        }
      }
      else
      {
        // IsInternetAccessCheckActive is not reset here; only the completion callback clears it.
        InternetAddress = m_TextDisabled;
        InternetIPAddress = null;
        IsInternetAccessTestFailed = false;
      }
    }

    /// <summary>
    /// Handles the internet access check response.
    /// </summary>
    /// <param name="ar">The <see cref="System.IAsyncResult" /> instance containing the event data.</param>
    public void OnHandledInternetAccessCheck(IAsyncResult ar)
    {
      // if not called from main UI thread ...
      if (!CheckAccess())
      {
        // ... re-dispatch to UI thread
        Dispatcher.BeginInvoke
          (
            System.Windows.Threading.DispatcherPriority.Normal,
            new EventHandlerT<IAsyncResult>(OnHandledInternetAccessCheck),
            ar
          );

        // The UI-thread copy handles the result; this call stops here.
        return;
      }

      // interlock
      lock (this)
      {
        // reset the request handle
        m_InternetAccessResult = null;
        // The request handle is cleared first, so a new check can start even when the result below
        // is discarded.
        IsInternetAccessCheckActive = false;
      }

      // settings dialog still active and internet access still enabled?
      if (!IsVisible ||
          !IRemoteTvServerHttp.IsInternetAccessEnabled)
      {
        return;
      }

      InternetAccessCheckInfo iaci = InternetAccessCheck.EndGetInternetIpAddressWithPortCheck(ar);
      // "Not possible" counts as a failure just like "failed".
      IsInternetAccessTestFailed = iaci.InternetAccessCheckResult == InternetAccessCheckResult.InternetAccessCheckFailed ||
                                   iaci.InternetAccessCheckResult == InternetAccessCheckResult.InternetAccessCheckNotPossible;

      // get the current IP address of the server
      IRemoteTvServerHttp si = IRemoteTvServerHttp;
      InternetIPAddress = iaci.InternetIPAddress;
      InternetAddress = InternetIPAddress != null ? string.Format("{0}:{1}", InternetIPAddress.ToString(), IRemoteTvServerHttp.Port.ToString()) : m_TextUnknown;

      // if wizard has been requested and the result is not zero reachable (no wizard needed)...
      if ((bool)iaci.StateObject &&
          iaci.InternetAccessCheckResult != InternetAccessCheckResult.InternetAccessCheckSuccess)
      {
        // ... show it
        var standardDialog = StandardDialog.CreateForFixedContent
          (
            Translator.Global.Localize("InternetAccessWizard.Title"),
            new InternetAccessWizardView(iaci.InternetAccessCheckResult),
            Window.GetWindow(this)
          );

        standardDialog.StandardDialogButtons = StandardDialogButtons.OK;

        standardDialog.ShowDialog();
      }

      // Command state depends on IsInternetAccessCheckActive, which just changed, so WPF is told
      // to re-query CanExecute.
      CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Determines whether this instance [can check internet access] the specified sender.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
    private void CanCheckInternetAccess(object sender, CanExecuteRoutedEventArgs e)
    {
      IRemoteTvServerHttp si = IRemoteTvServerHttp;
      // Disabled while a check is running, so only one request is started at a time.
      e.CanExecute = si != null && si.IsInternetAccessEnabled && !IsInternetAccessCheckActive;
    }

    /// <summary>
    /// Executes the check internet access.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
    private void ExecuteCheckInternetAccess(object sender, ExecutedRoutedEventArgs e)
    {
      HandleInternetAccessCheck(true);
    }

    #endregion Helper methods

    #region Routed commands

    public static RoutedCommand CmdCheckInternetAccess = new RoutedCommand();

    #endregion Routed commands

    #region Variables

    /// <summary>
    /// Holds the 'Unknown' text.
    /// </summary>
    string m_TextUnknown;

    /// <summary>
    /// Holds the 'Disabled' text.
    /// </summary>
    string m_TextDisabled;

    /// <summary>
    /// Holds a list with all local IP addresses.
    /// </summary>
    ObservableCollection<string> m_LocalAddresses = new ObservableCollection<string>();

    /// <summary>
    /// Holds the async request handle for the internet access check.
    /// </summary>
    IAsyncResult m_InternetAccessResult;

    #endregion Variables
  }
}
