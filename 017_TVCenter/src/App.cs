/*
 * Starts and stops the TV application. Construction sets single-instance and explicit-shutdown
 * modes. OnStartup may show a splash window on its own thread, picks the UI language, then creates
 * the components in a fixed order, registers most of them with PublicInterface, and finally acts
 * on the command line. HandleExit terminates the same components roughly in reverse order, called
 * from OnExit or from OnSessionEnding. A second instance forwards its command line through
 * SystemHelper to the running one, which replays it through HandleCommandLine, and every window
 * closing asks the lifetime manager whether the process should end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Threading;

using System.Reflection;

using Microsoft.Win32;

using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;
using WELTETIX.QUASL;
using WELTETIX.Translation;
using WELTETIX.TV;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.DistanTv;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Licensing;
using WELTETIX.TV.MemoryStick;
using WELTETIX.TV.ParentalControl;
using WELTETIX.TV.Record;
using WELTETIX.TV.RemoteTv;
using WELTETIX.TV.Remoting;
using WELTETIX.TV.Tasks;
using WELTETIX.WPFCore;
using static WELTETIX.Misc.Windows.User32;

using TvApp.SetupWizard;

using Window = System.Windows.Window;
using MessageBox = WELTETIX.WPFCore.MessageBox;
using KeyGesture = WELTETIX.WPFCore.KeyGesture;
using RegPath = WELTETIX.Misc.IO.RegPath;

namespace TvApp {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : WELTETIX.WPFCore.Application, ILifeTimeManagerClient {
		/// <summary>
		/// Settings key for the UI language. OnCultureChanged writes the two-letter language name
		/// here and SetupLanguage reads it on the next start.
		/// </summary>
		const string c_AppLanguage = "AppLanguage";

		static App() {
			// Runs once, before any App instance exists. After this, every Window that finishes
			// loading gets OnWinClosed attached, so closing any window other than a message box
			// triggers a shutdown check.
			EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnWindowLoaded));
			
		}

		/// <summary>
		/// Exceptions collected by OnDispatcherUnhandledException since the last exception dialog.
		/// CleanupExceptionList trims repeats, and the list is emptied after the dialog closes.
		/// </summary>
		private List<Exception> m_ExceptionList = new List<Exception>();

		public App() {
			// make sure single instance mode is enabled
			this.SingleInstanceMode = SingleInstanceMode.Permissive;
			// The application does not end when its last window closes. Shutdown is decided by the
			// lifetime manager through QueryShutdown and CheckForShutdown, or forced through
			// ForceShutdown.
			this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

			// fire up one window to ensure SystemParameters events are hooked up correctly
			var w = new Window() {
				ShowInTaskbar = false, WindowStyle = WindowStyle.None, Width = 0, Height = 0
			};
			// The window is zero-sized, borderless and kept out of the taskbar, so this brief show
			// and close is not visible to the user.
			w.Show();
			w.Close();
		}

		public static App Current {
			// Returns null if the running application object is not an App.
			get { return System.Windows.Application.Current as App; }
		}

		public TvContext TvContext {
			get { return m_TvContext; }
		}

		public SettingsBag SettingsBag {
			get { return m_SettingsBag; }
		}

		public ILicensing Licensing {
			get { return LicensingManager.Global; }
		}

		/// <summary>
		/// Target for the messages caught by MyWndProc. While it is null, those messages are not
		/// forwarded at all.
		/// </summary>
		public UIElement LastActiveUIEmement { get; set; }

		public static string Version {
			get { 
                // Reads InstallBuild from the registry and appends ReleaseType after a space, e.g.
                // "1234" and "beta" give "1234 beta". A missing key gives the localized "Unknown",
                // while a missing InstallBuild with a ReleaseType present yields " beta", because
                // null concatenates as an empty string.
                string buildNumber = null;

			    RegistryKey localMachine = Registry.LocalMachine;
			    RegistryKey key = localMachine.OpenSubKey(RegPath.TVCV6);

				if (key != null) {
					buildNumber = key.GetValue("InstallBuild") as string;

					string type = key.GetValue("ReleaseType") as string;
					if (!String.IsNullOrEmpty(type)) {
						buildNumber += " " + type;
					}
				}

				if (buildNumber == null) {
					buildNumber = Translator.Global.Localize("Unknown");
				}

				return buildNumber;
			}
		}

		/// <summary>
		/// True only when ReleaseType matches "beta" in any letter case. A missing key or an empty
		/// value gives false.
		/// </summary>
		public static bool IsBetaVersion {
			get {
				RegistryKey localMachine = Registry.LocalMachine;
				RegistryKey key = localMachine.OpenSubKey(RegPath.TVCV6);
				if (key != null) {
					string type = key.GetValue("ReleaseType") as string;
					if (!String.IsNullOrEmpty(type)) {
						return type.Equals("beta", StringComparison.InvariantCultureIgnoreCase);
					}
				}
				return false;   
			}
		}

		public void CheckSystemTimeSettings() {
				// Only the first call creates and connects a client. Later calls do nothing until
				// HandleExit disposes the client and clears the field. The result arrives in
				// OnNtpTimeReceived.
				if (m_Ntp == null) {
					m_Ntp = new AsyncNtpClient();
					m_Ntp.Connect("time.nist.gov", 5000, OnNtpTimeReceived);
				}
			}

		private void OnNtpTimeReceived(object sender, EventArgs e) {
			NTPClient client = sender as NTPClient;
			PTrace.D1("LocalClockOffset: {0:F0} ms", client.LocalClockOffset);

			// The offset is in milliseconds, so the threshold is one minute: an offset of -90000
			// is reported, while -30000 is only traced. The sender is passed along so that
			// NtpSetTime reads the same client.
			if (Math.Abs(client.LocalClockOffset) > 60000.0) {
					// done on the main thread
					this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new EventHandler(NtpSetTime), sender, e);
			}
			
		}

		public void NtpSetTime(object sender, EventArgs e) {
			var client = sender as NTPClient;
			// Duration drops the sign, so an offset of -90000 ms is shown as 1 minute 30 seconds.
			// The sign itself picks the message key: a negative offset selects TV.TimeBehind,
			// otherwise TV.TimeAdvance. The difference is reported in an information box.
			var ts = TimeSpan.FromMilliseconds(client.LocalClockOffset).Duration();

			var message = client.LocalClockOffset < 0.0 ? "TV.TimeBehind" : "TV.TimeAdvance"; 

			string str = string.Format(Translator.Global.Localize(message), 
				                 TranslatorHelper.Duration2String(ts));

			MessageBox.Show("CheckTime", null, str, 
			                Translator.Global.Localize("App.Caption"),
			                MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// Channel name used both for the SystemHelper listener and for command-line messages
		/// between instances, so every instance must use the same value.
		/// </summary>
		protected override string UniqueAppId {
			get { return "WELTETIX.TV.App"; }
		}

		protected override void OnExitForSingleInstance(Process singleInstance) {
			// Runs in the second instance and sends its full argument array. Index 0 is the
			// executable path, which HandleCommandLine relies on: it reads args[1] as a file name
			// and uses args[0] in the usage text.
			SystemHelper.SendMessage(UniqueAppId, "CommandLineArgs", Environment.GetCommandLineArgs());
		}

		/// <summary>
		/// Runs on the UI thread, posted by MyWndProc. It focuses the last active element and, if
		/// that element has its own window handle, sends the message there instead of to the
		/// original hWnd. Focus is set again afterwards because handling the message may move it.
		/// The return value never reaches the original caller, since MyWndProc has already returned
		/// 1.
		/// </summary>
		public IntPtr MyWndProcInvoked(IntPtr hWnd, int msg, int wParam, int lParam) {
			PTrace.D1("AppWndProc( hWnd=0x{0}, msg={1}, wParam=0x{2}, lParam=0x{3} ) - Receive RC-Input", 
				hWnd.ToString("X"), msg, wParam.ToString("X"), lParam.ToString("X"));
			if (LastActiveUIEmement == null) return IntPtr.Zero;
			Keyboard.Focus(LastActiveUIEmement);

			var hwndSource = PresentationSource.FromVisual(LastActiveUIEmement) as System.Windows.Interop.HwndSource;
			if (hwndSource != null && hwndSource.Handle != IntPtr.Zero) hWnd = hwndSource.Handle;
			
			var retval = WELTETIX.WPFCore.Window.SendMessage(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);
			Keyboard.Focus(LastActiveUIEmement);
			return (IntPtr)retval;			
		}

		/// <summary>
		/// Hook for the six message codes listed in OnStartup. With a target element it returns 1
		/// at once and defers the real work to MyWndProcInvoked. Without one it returns zero and
		/// forwards nothing.
		/// </summary>
		public IntPtr MyWndProc(IntPtr hWnd, int msg, int wParam, int lParam) {
			if (LastActiveUIEmement != null) {
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new WindowProcHandler(MyWndProcInvoked), hWnd, msg, wParam, lParam);
				return new IntPtr(1);
			}
			return IntPtr.Zero;
		}

		protected override void OnStartup(StartupEventArgs e) {
			// Attached before anything else so that exceptions raised on the dispatcher during the
			// rest of startup already reach the handler.
			this.DispatcherUnhandledException += OnDispatcherUnhandledException;
			base.OnStartup(e);

			PTrace.Level = System.Diagnostics.TraceLevel.Verbose;
			PTrace.ShowCaller = true;

			// The listener must be registered before a second instance can deliver its command
			// line to OnMessageReceived.
			SystemHelper.Global.RegisterListener(UniqueAppId);
			SystemHelper.Global.MessageReceived += OnMessageReceived;

			var accptedMessages = new [] { 0x100, 0x102, 0x101, 0x104, 0x106, 0x105 }; 
			
			SystemHelper.Global.AddWndProc(MyWndProc, accptedMessages);
			ThemeManager.IsEnabled = true;

			// Runs outside the try so the splash can appear while the language and components
			// load. The finally block closes the splash whether startup succeeds or fails.
			PreHandleCommandLine(Environment.GetCommandLineArgs());
			try 
			{
				SetupLanguage();
				SetupComponents();

				var memoryStickManager = PublicInterface.Get<IMemoryStickManager>();
				// When the memory stick manager reports Has280eWithIncompatibleSoftware, the error
				// is shown and the app exits, skipping both the registration reminder and
				// command-line handling.
				if (memoryStickManager != null && memoryStickManager.Has280eWithIncompatibleSoftware)
				{
					Handle280e();
				}
				else
				{
					CheckForRegistration(); // e.g. first start

					if (!HandleCommandLine(Environment.GetCommandLineArgs()))
					{
						// HandleCommandLine returns false for "exit" and for unknown options.
						// Because ShutdownMode is explicit, the process would otherwise stay
						// alive.
						ForceShutdown();
					}
				}
			} 
			catch (Exception ex)
			{
				PTrace.DERR("Start-up failed: " + ex);
				// If the failure came before SetupComponents registered the lifetime manager,
				// ForceShutdown finds no manager and does nothing.
				ForceShutdown();
			} 
			finally 
			{
				if (m_SplashWindow != null) {
					// The splash runs its own dispatcher on a separate thread, so shutting that
					// dispatcher down ends its Dispatcher.Run and lets the thread finish.
					m_SplashWindow.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
					m_SplashWindow = null;
				}
			}
		}

		private void ForceShutdown()
		{
			var manager = PublicInterface.Get<ILifeTimeManager>();
			if (manager != null) {
				manager.ForceShutdown();
			}
		}

		protected override void OnSessionEnding(SessionEndingCancelEventArgs e) {
			// The session end is vetoed while TaskManager.Global.CanShutdown is false. Otherwise
			// cleanup runs here, while the process is still intact.
			e.Cancel = !TaskManager.Global.CanShutdown;
			PTrace.D1("Cancel = {0} ", e.Cancel);
			if (!e.Cancel) {
				// Stops OnExit from running HandleExit a second time.
				m_SkipOnExit = true;

				// set synchronous state
				var exitResult = BeginExit(null, null);

				// BeginExit's worker completes after 2000 ms. Meanwhile HandleExit and
				// FlushSettings run on this thread, and WaitOne then blocks until the worker
				// finishes, so this path takes at least two seconds.
				HandleExit();
				FlushSettings();

				exitResult.AsyncWaitHandle.WaitOne();
			}
			base.OnSessionEnding(e); 
		}

		protected override void OnExit(ExitEventArgs e) {
			if (!m_SkipOnExit) {
				HandleExit();
			}
			base.OnExit(e);
		}

		/// <summary>
		/// Services taken from PublicInterface are unregistered before they are terminated. A
		/// single try covers every step, so an exception stops all remaining cleanup, including
		/// removing the SystemHelper hooks, and is only traced.
		/// </summary>
		private void HandleExit() {
			try {
				if (m_TaskbarManager != null) {
					TerminateComponent(m_TaskbarManager);
					m_TaskbarManager = null;
				}

				if (m_Ntp != null) {
					m_Ntp.Dispose();
					m_Ntp = null;
				}

				var pc = (IParentalControlProvider)PublicInterface.Get<IParentalControlProvider>();
				if (pc != null) {
					PublicInterface.Unregister<IParentalControlProvider>();
					TerminateComponent(pc);
				}

				if (m_RemoteTvManager != null) {
					TerminateComponent(m_RemoteTvManager);
					m_RemoteTvManager = null;
				}

				var distantTv = PublicInterface.Get<IDistanTvManager>();
				if (distantTv != null) {
					PublicInterface.Unregister<IDistanTvManager>();
					TerminateComponent(distantTv);
				}

				if (m_TvContext != null) {
					TerminateComponent(m_TvContext);
					m_TvContext = null;
				}

				var epg = PublicInterface.Get<IEpgManager>();
				if (epg != null) {
					PublicInterface.Unregister<IEpgManager>();
					TerminateComponent(epg);

					// Iterates from the end so that, if Unregister removes entries from
					// EpgProviders, the indices still to be visited stay valid.
					for (int i = epg.EpgProviders.Count - 1; i >= 0; i--) {
						epg.Unregister(epg.EpgProviders[i]);
					}
					epg = null;
				}

				TerminateComponent(TaskManager.Global);
				TerminateComponent(ConfigurationManager.Global);

				// The resolver is only removed from PublicInterface. No Terminate is called on it
				// here.
				if (m_RecordingPathResolver != null) {
					PublicInterface.Unregister<IRecordingPathResolver>();
					m_RecordingPathResolver = null;
				}

				var memoryStickManager = PublicInterface.Get<IMemoryStickManager>();
				if (memoryStickManager != null) {
					// The handler is detached before Terminate so that property changes during
					// termination cannot post Handle280e.
					memoryStickManager.PropertyChanged -= OnMemoryStickManagerPropertyChanged;
					PublicInterface.Unregister<IMemoryStickManager>();
					TerminateComponent(memoryStickManager);
				}

				TerminateComponent(LicensingManager.Global);

				var da = PublicInterface.Get<IDeviceManager>();
				if (da != null) {
					PublicInterface.Unregister<IDeviceManager>();
					TerminateComponent(da);
					da = null;
				}

				if (m_SettingsBag != null) {
					TerminateComponent(m_SettingsBag);
					m_SettingsBag = null;
				}

				// Unregistering this App as a client first means QueryShutdown is no longer called
				// on it while the manager terminates.
				if (m_LifeTimeManager != null) {
					m_LifeTimeManager.UnregisterClient(this);
					PublicInterface.Unregister<ILifeTimeManager>();
					TerminateComponent(m_LifeTimeManager);
					m_LifeTimeManager = null;
				}

				// Undoes the registrations made in OnStartup, so forwarded key messages and
				// command-line messages stop arriving.
				SystemHelper.Global.RemoveWndProc(MyWndProc);
				SystemHelper.Global.MessageReceived -= OnMessageReceived;
				SystemHelper.Global.UnregisterListener(UniqueAppId);
			} catch (Exception ex) {
				PTrace.DERR(ex.ToString());
			}
		}

		/// <summary>
		/// Adds function-key shortcuts to each element passed in: F1 help, F5 TV, F7 radio, F8 EPG,
		/// F9 gallery, F10 settings. F11 also passes the element itself as the command parameter. A
		/// null sender only gets the base bindings.
		/// </summary>
		public override void AttachCommandAndInputBindings(UIElement sender) {
			base.AttachCommandAndInputBindings(sender);

			if (sender != null) {
            var bindings = sender.InputBindings;

            bindings.Add(new InputBinding(MasterControl.CmdShowHelp,
                                          new KeyGesture(Key.F1)));

            bindings.Add(new InputBinding(MasterControl.CmdShowTv,
                                          new KeyGesture(Key.F5)));
            bindings.Add(new InputBinding(MasterControl.CmdShowRadio,
                                          new KeyGesture(Key.F7)));
            bindings.Add(new InputBinding(MasterControl.CmdShowEpg, new KeyGesture(Key.F8)));
            bindings.Add(new InputBinding(MasterControl.CmdShowGallery,
                                          new KeyGesture(Key.F9)));
            bindings.Add(new InputBinding(MasterControl.CmdShowSettings,
                                          new KeyGesture(Key.F10)));

			var inputBinding = new InputBinding(MasterControl.CmdShowRecordingTasks, new KeyGesture(Key.F11));
			inputBinding.CommandParameter = sender;

			bindings.Add(inputBinding);
			}
		}

        private void OnDispatcherUnhandledException(
            object sender, DispatcherUnhandledExceptionEventArgs e) {
            try {
                PTrace.D1(e.Exception.ToString());

                // Decided from the exception text alone. See IsOurException.
                var isOurEx = IsOurException(e.Exception);

                PTrace.D1("Is our exception : {0}", isOurEx ? "yes" : "no");

                // Only exceptions classified as the application's own end the process after the
                // dialog. Others are shown and then ignored.
                var die = isOurEx;

                e.Handled = true;

                // The new exception is added first. CleanupExceptionList may then remove it again
                // if it repeats the stack trace before it, so repeats do not raise the count.
                m_ExceptionList.Add(e.Exception);
                CleanupExceptionList(m_ExceptionList);

                // if not ours, we only handle it after 12 exceptions
                if (!isOurEx && m_ExceptionList.Count < 12) {
                    PTrace.D1(String.Format("Exception ignored! count={0}", m_ExceptionList.Count));
                    return;
                }

                // For foreign exceptions the count is checked after cleanup. With eleven distinct
                // stacks nothing is shown, and the twelfth opens the dialog listing all of them.
                var dlg = new ExceptionDialog(m_ExceptionList) {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner, 
                    Owner = ControlHelper.GetWindowForFocusedElement()
                };

                dlg.ShowDialog();

                e.Handled = true;
                m_ExceptionList.Clear();

                // Own exceptions end the process with Kill after the dialog. Kill first ends the
                // first process named VideoControl, then this process, so OnExit and HandleExit
                // never run.
                if (die) {
                    // as we already catched it and we might be in a unknown/undefined state
					var processes = Process.GetProcessesByName("VideoControl");
					if (processes.Length > 0) {
						// should be terminated already, but let's make sure
						processes[0].Kill();
					}

                    // .. kill, no exit
                    Process.GetCurrentProcess().Kill();
                }
            } catch (Exception) {
                // Failures inside the handler are only traced. e.Handled was already set to true,
                // so the original exception stays handled.
                PTrace.DERR("OnDispatcherUnhandledException() FAILED!");
            }
        }

        /// <summary>
        /// Scans every line of ToString, message and stack frames alike, after trimming leading
        /// spaces. It looks for " TvApp." or " WELTETIX.", which matches frames like "at
        /// TvApp.X.Y()". Exception text that contains these strings matches too.
        /// </summary>
        private bool IsOurException(Exception e) {
            var lines = e.ToString().Split(new[] { '\n' });
            foreach (var line in lines) {
                var s = line.TrimStart();

                if (s.Contains(" TvApp.")) // class in namespace TvApp
                {
                    return true;
                }

                if (s.Contains(" WELTETIX.")) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the list from growing with repeats. With fewer than two entries nothing happens.
        /// If the newest stack equals the one before, the newest is dropped. Otherwise the loop
        /// searches back for two earlier entries with the newest stack and, if the entries
        /// following each match, removes the repeated tail. Example with stacks B,A,B,A,B: the
        /// first match is at index 2 and the second at index 0, and list[1] equals list[3], so
        /// entries 3 and 4 are removed, leaving B,A,B.
        /// </summary>
        private void CleanupExceptionList(List<Exception> list) {
            if (list.Count < 2) {
                return;
            }

            var lastIndex = list.Count - 1;
            PTrace.D1(String.Format("CleanupExceptions count={0}", list.Count));

            var last = list[lastIndex].StackTrace.ToString();
            if (last == list[lastIndex - 1].StackTrace.ToString()) {
                list.RemoveAt(lastIndex);
                return;
            }

            var equalIdx = -1;
            for (int i = lastIndex - 1; i >= 0; i--) {
                var stackTrace = list[i].StackTrace.ToString();

                if (stackTrace == last) {
                    if (equalIdx < 0) {
                        equalIdx = i;
                    } else {
                        for (int j = 1; j < equalIdx - i; j++) {
                            if (list[i + j].StackTrace.ToString() != list[equalIdx + j].StackTrace.ToString()) {
                                // A mismatch discards this candidate. The search continues, and
                                // the next match becomes the new first match.
                                equalIdx = -1;
                                break;
                            }
                        }
                        if (equalIdx >= 0) {
                            list.RemoveRange(equalIdx + 1, list.Count - equalIdx - 1);
                            break;
                        }
                    }
                }
            }
            PTrace.D1(String.Format("CleanupExceptions done count={0}", list.Count));
        }

        // used to remember selected language
        private void SetupLanguage() {
            // Read language from settings..
            var settings = PublicInterface.Get<ISettings>();
            var translator = Translator.Global;
            string lang = null;

            // The settings value wins when present, with "en" as its default. Only when the key is
            // missing is the registry "Language" value used.
            if (!settings.ContainsKey(c_AppLanguage)) {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey key = localMachine.OpenSubKey(RegPath.TVCV6);

				if (key != null) {
					lang = key.GetValue("Language") as string;
				}
            } else {
                lang = settings.Get(c_AppLanguage, "en");
            }

            CultureInfo cultureInfo = null;
            if (!string.IsNullOrEmpty(lang)) {
                // A name that CultureInfo does not know throws here, and the exception is caught
                // by the try in OnStartup.
                cultureInfo = new CultureInfo(lang);
            }
            // A specific culture is replaced by its parent, e.g. "de-DE" becomes "de". Neutral
            // cultures stay as they are, and with no language at all "en" is used.
            if (cultureInfo != null && !cultureInfo.IsNeutralCulture) {
                cultureInfo = cultureInfo.Parent;
            }
            if (cultureInfo == null) {
                cultureInfo = new CultureInfo("en");
            }
            translator.Add(new XmlTranslatorProvider(WELTETIX.WPFCore.Application.StartupPath, "TVCenterSettings"), false);
            translator.CurrentCulture = cultureInfo;
            translator.CultureChanged += OnCultureChanged;
        }

        /// <summary>
        /// Order matters. m_ComponentConfig must exist before any InitializeComponent call, since
        /// every component receives it. The lifetime manager comes first and takes this App as a
        /// client. The settings bag precedes the recording path resolver that takes it, and
        /// TvContext must be initialized before its Configuration is read below.
        /// </summary>
        private void SetupComponents() {
            m_ComponentConfig = new ComponentConfig(
                AppDataPath, LocalUserDataPath, PublicInterface.Get<ISettings>());

            m_LifeTimeManager = new LifeTimeManager();
            InitializeComponent(m_LifeTimeManager);
            PublicInterface.Register<ILifeTimeManager>(m_LifeTimeManager);
            m_LifeTimeManager.RegisterClient(this);

            m_SettingsBag = new SettingsBag();
            InitializeComponent(m_SettingsBag);

            InitializeComponent(ConfigurationManager.Global);

            m_TvContext = new TvContext();
            InitializeComponent(m_TvContext);

            var memoryStickManager = new MemoryStickManager();
            InitializeComponent(memoryStickManager);
			memoryStickManager.PropertyChanged += OnMemoryStickManagerPropertyChanged;
			PublicInterface.Register<IMemoryStickManager>(memoryStickManager);

            var licensing = LicensingManager.Global;
            InitializeComponent(licensing);

            // Read through App.Current, which returns this same TvContext only while this App is
            // the running application.
            var cfg = Current.TvContext.Configuration;

            var da = new DeviceManager(ConfigurationManager.Global);
            InitializeComponent(da);
            PublicInterface.Register<IDeviceManager>(da);

            m_RecordingPathResolver = new RecordingPathResolver(this.SettingsBag);
            PublicInterface.Register<IRecordingPathResolver>(m_RecordingPathResolver);

            TaskManager.CreateGlobal(cfg);
            var taskMgr = TaskManager.Global;
			// The scheduler is pointed at this executable with "-tasks", which HandleCommandLine
			// answers with a shutdown check without UI.
			taskMgr.SchedulerExecutorObject = Assembly.GetEntryAssembly().Location;
            taskMgr.SchedulerExecutorArgs = new object[] { "-tasks" };
            InitializeComponent(taskMgr);

            var epg = new EpgManager(cfg);
			InitializeComponent(epg);

			var prov = new EpgProviderBroadcast(cfg);
			epg.Register(prov);
			PublicInterface.Register<IEpgManager>(epg);

            ServiceHost.CreateGlobal(cfg);
            var serviceHost = ServiceHost.Global;
            serviceHost.Register();

            var pc = new ParentalControlManager();
            InitializeComponent(pc);
            PublicInterface.Register<IParentalControlProvider>(pc);
            PublicInterface.Register<IParentalControlConfig>(pc);

            m_RemoteTvManager = new RemoteTvManager(cfg);
            InitializeComponent(m_RemoteTvManager);

            var tm = new DistanTvManager(cfg);
            InitializeComponent(tm);
            PublicInterface.Register<IDistanTvManager>(tm);

            m_TaskbarManager = new TaskbarManager();
            InitializeComponent(m_TaskbarManager);
        }

        /// <summary>
        /// Objects that do not implement IInitializable are skipped silently. The same holds for
        /// TerminateComponent.
        /// </summary>
        internal void InitializeComponent(object instance) {
            var init = instance as IInitializable;
            if (init != null) {
                init.Initialize(m_ComponentConfig);
            }
        }

        internal void TerminateComponent(object instance) {
            var term = instance as IInitializable;
            if (term != null) {
                term.Terminate(m_ComponentConfig);
            }
        }

        /// <summary>
        /// The splash is shown for no options, or for settings, s or tv, the options that open a
        /// main window. It gets its own STA thread with its own dispatcher so it keeps drawing
        /// while the UI thread loads components.
        /// </summary>
        private void PreHandleCommandLine(string[] args) {
            var cmdLine = new CommandLineParser(args);
            var parameter = new List<string>(cmdLine.GetOptionNames());
            var createSplashWindow = false;

            // check for  parameters that will show the main window
            if (parameter.Count == 0 ||
                parameter.Contains("settings") || parameter.Contains("s") ||
                parameter.Contains("tv")) {
                createSplashWindow = true;
            }

            if (createSplashWindow) {
                var threadStart = new ThreadStart(() => {
                    m_SplashWindow = new SplashWindow();
                    m_SplashWindow.Show();
                    Dispatcher.Run();
                });
                var splashWindowThread = new Thread(threadStart);
                splashWindowThread.SetApartmentState(ApartmentState.STA);
                splashWindowThread.Start();
            }
        }

        private delegate bool HandleCommandLineDelegate(string[] args);

        private bool HandleCommandLine(string[] args) {
            // args[0] is the executable path, so args[1] is the first real argument. A file ending
            // exactly in ".tvpi" or ".tvvi" is handed to TitanTV.AddRecordingTasks. The check is
            // case-sensitive, so ".TVPI" falls through to option parsing.
            var filename = (args.Length > 1 ? args[1] : string.Empty);

            if (filename.EndsWith(".tvpi") || filename.EndsWith(".tvvi")) {
                TitanTV.AddRecordingTasks(filename);
                CheckForShutdown(false);
                return true;
            }

            var cmdLine = new CommandLineParser(args);
            var parameter = new List<string>(cmdLine.GetOptionNames());
            // With no options, the setup wizard opens if the initial run is not done or a
            // ComponentChanged value other than None was stored. That value is removed once read,
            // so it forces the wizard only once.
            if (parameter.Count == 0) {
                var initialRun = !SetupWizard.SetupWizard.InitialRunDone;

                var settings = PublicInterface.Get<ISettings>();
                if (settings.ContainsKey("ComponentChanged")) {
					var componentChanged = (ComponentChanged) settings.Get("ComponentChanged", (int)ComponentChanged.None);
					initialRun |= (componentChanged != ComponentChanged.None);
                    settings.Remove("ComponentChanged");
                }

                if (initialRun) {
                    MasterControl.CmdShowSetupWizard.Execute(null);
                } else {
                    ShowDefaultWindow();
                }
            } else if (parameter.Contains("gallery") || parameter.Contains("g")) {
                MasterControl.CmdShowGallery.Execute(null);
            } else if (parameter.Contains("remote")) {
                // ignore this parameter
            } else if (parameter.Contains("settings") || parameter.Contains("s")) {
                SetupWizard.SetupWizard.SetInitialRunDone();
                MasterControl.CmdShowSettings.Execute(null);
            } else if (parameter.Contains("tasks")) {
                // No window is opened. The lifetime manager decides without UI whether the process
                // stays alive.
                CheckForShutdown(false);
            } else if (parameter.Contains("server")) {
                CheckForShutdown(false);
            } else if (parameter.Contains("tv")) {
                if (MasterControl.CmdShowTv.CanExecute(null)) {
                    MasterControl.CmdShowTv.Execute(null);
                } else {
                    ShowDefaultWindow();
                }
            } else if (parameter.Contains("radio") || parameter.Contains("r")) {
                if (MasterControl.CmdShowRadio.CanExecute(null)) {
                    MasterControl.CmdShowRadio.Execute(null);
                } else {
                    ShowDefaultWindow();
                }
            } else if (parameter.Contains("wizard") || parameter.Contains("w")) {
                MasterControl.CmdShowSetupWizard.Execute(null);
            } else if (parameter.Contains("exit")) {
                MasterControl.CmdExitAppAll.Execute(null);
                // False makes OnStartup call ForceShutdown. When replayed from OnMessageReceived,
                // the return value is discarded.
                return false;
            } else {
                var text = string.Format("Usage: {0} -<parameter>\n", Path.GetFileName(args[0])) +
                "\nSupported parameters are:\n" +
                "\n\t exit \t- force app to exit"
                + "\n\t gallery \t- start recordings gallery" +
                "\n\t radio \t- start listening radio" +
                "\n\t remote \t- internal used for remoting" +
                "\n\t settings\t- start settings pages" +
                "\n\t tasks \t- check for pending task, quit if no tasks found" +
                "\n\t tv \t- start viewing TV" +
                "\n\t wizard \t- start setup wizard";
                MessageBox.Show(text);
                return false;
            }
            return true;
        }

        private void Handle280e() {
            MessageBox.Show(Translator.Global.Localize("Error.280eWithIncompatibleSoftware"));
            MasterControl.CmdExitAppAll.Execute(null);
        }

        /// <summary>
        /// Preference order: TV if HasTv(0), radio if HasRadio(0), then whichever show command can
        /// execute. As a last resort, CmdShowTv runs unconditionally.
        /// </summary>
        private void ShowDefaultWindow() {
            var mc = MasterControl.Global;
            if (mc.HasTv(0)) {
                MasterControl.CmdShowTv.Execute(null);
            } else if (mc.HasRadio(0)) {
                MasterControl.CmdShowRadio.Execute(null);
            } else if (MasterControl.CmdShowTv.CanExecute(null)) {
                MasterControl.CmdShowTv.Execute(null);
            } else if (MasterControl.CmdShowRadio.CanExecute(null)) {
                MasterControl.CmdShowRadio.Execute(null);
            } else {
                MasterControl.CmdShowTv.Execute(null);
            }
        }

        /// <summary>
        /// For an unregistered copy, the first start stores a reminder 7 days ahead and an end 30
        /// days ahead. Each later start at or past the reminder, while the reminder is not past the
        /// end, opens the registration page and moves the reminder on 7 days. For example, a start
        /// on day 29 shows the page and sets the reminder to day 36, after which no more reminders
        /// appear.
        /// </summary>
        private void CheckForRegistration() {
            if (LicensingManager.Global.IsRegistered) {
                return;
            }

            var settings = SettingsBag.Settings;
            const SettingsType userSetting = SettingsType.User;

            if (!settings.ContainsKey("RegisterReminder")) {
                settings.Set("RegisterReminder", DateTime.UtcNow.AddDays(7), userSetting);
                settings.Set("RegisterReminderEnd", DateTime.UtcNow.AddDays(30), userSetting);
            }

            var next = settings.Get("RegisterReminder", DateTime.UtcNow);
            var end = settings.Get("RegisterReminderEnd", DateTime.UtcNow);

            if (DateTime.UtcNow >= next && next <= end) {
                // show only once per week ((-: - during the first month
                settings.Set("RegisterReminder", DateTime.UtcNow.AddDays(7), userSetting);
                SettingsPageInformation.Register();
            }
        }

        /// <summary>
        /// Created in SetupComponents and cleared in HandleExit after each component is terminated.
        /// </summary>
        private TvContext m_TvContext;
        private SettingsBag m_SettingsBag;
        private SplashWindow m_SplashWindow;
        private LifeTimeManager m_LifeTimeManager;
        private ComponentConfig m_ComponentConfig;
        private RecordingPathResolver m_RecordingPathResolver;

        public void QueryShutdown(ILifeTimeManager manager, QueryShutdownArgs args) {
            // Keeps the process alive while any window of this application is open. The last
            // window closing leads here through OnWinClosed.
            args.WantsToKeepAlive = (Windows.Count > 0);
        }

        private static void OnWindowLoaded(object sender, RoutedEventArgs e) {
            var win = (Window)sender;
            win.Closed += OnWinClosed;
        }

        private static void OnWinClosed(object sender, EventArgs e) {
            var win = (Window)sender;
            win.Closed -= OnWinClosed;
			// Closing a message box never triggers a shutdown check, e.g. when the usage text is
			// dismissed.
			if (win is MessageBox) return;
            // Posted rather than run inside the Closed event, so the check happens after the close
            // has finished and QueryShutdown counts the remaining windows.
            Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT(() => {
                var manager = (ILifeTimeManager)PublicInterface.Get<ILifeTimeManager>();
                if (manager != null) {
                    manager.CheckForShutdown(true);
                }
            }));
        }

        internal void CheckForShutdown(bool allowUI) {
            var manager = (ILifeTimeManager)PublicInterface.Get<ILifeTimeManager>();
            if (manager != null) {
                manager.CheckForShutdown(allowUI);
            }
        }

        private void OnCultureChanged(CultureInfo culture) {
            // Stored as a system setting, e.g. "de", for SetupLanguage to read on the next start.
            PublicInterface.Get<ISettings>().Set(c_AppLanguage, culture.TwoLetterISOLanguageName, SettingsType.System);
        }

        private void OnMessageReceived(string channelName, string messageName, object messageData) {
            // process message
            if (channelName == UniqueAppId) {
                // Only CommandLineArgs on this application's own channel are handled. They are
                // replayed on the UI thread at Background priority.
                if (messageName == "CommandLineArgs") {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new HandleCommandLineDelegate(HandleCommandLine), (string[])messageData);
                }
            }
        }

        #region AsnycResult of exit operation

        /// <summary>
        /// Starts ExitOperationWorker on the thread pool and returns at once. OnSessionEnding waits
        /// on the result's AsyncWaitHandle.
        /// </summary>
        public  IAsyncResult BeginExit(AsyncCallback callback, object state) {
            var asyncResult = new AsyncResult<int>(callback, state);
            ThreadPool.QueueUserWorkItem(this.ExitOperationWorker, asyncResult);

            return asyncResult;
        }


        public int EndExit(IAsyncResult asyncResult) {
            var result = (AsyncResult<int>)asyncResult;
            return result.EndInvoke();
        }

        /// <summary>
        /// Completes the result with 0 after sleeping 2000 ms. If that throws, the exception is
        /// stored in the result instead.
        /// </summary>
        void ExitOperationWorker(object asyncResult) {
            AsyncResult<int> result = (AsyncResult<int>)asyncResult;

            try
            {
                // simulate long running function 
                Thread.Sleep(2000);

                // once we have finished, set the result.
                result.SetAsCompleted(0, false);
            }
            catch (Exception ex)
            {
                result.SetAsCompleted(ex, false);
            }
        }
        #endregion

        /// <summary>
        /// m_Ntp is created lazily by CheckSystemTimeSettings. m_SkipOnExit is set by
        /// OnSessionEnding once it has already run HandleExit.
        /// </summary>
        private AsyncNtpClient m_Ntp;
        private TaskbarManager m_TaskbarManager;
        private RemoteTvManager m_RemoteTvManager;
        private bool m_SkipOnExit;

		/// <summary>
		/// Registered in SetupComponents and removed in HandleExit. When the flag turns true while
		/// running, Handle280e is posted at ApplicationIdle, which shows the error and exits the
		/// application.
		/// </summary>
		private void OnMemoryStickManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Has280eWithIncompatibleSoftware")
			{
				if (((IMemoryStickManager)sender).Has280eWithIncompatibleSoftware)
				{
					Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new EventHandlerT(() => { Handle280e(); }));
				}
			}
		}
	}
}
