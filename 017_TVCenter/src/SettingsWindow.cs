/*
 * Hosts the settings window. It builds the ordered list of settings pages, restores the last
 * selected page on load, and saves that page again when the window closes. Finish, Apply and
 * Cancel in the settings view only close the window; OnClosing does the real work. It may veto
 * closing, stores the active page, completes the view with Finish if no result exists yet, and
 * publishes the result. When a memory stick manager is available, it is watched so the memory
 * stick page is added or removed on the UI thread as the stick appears or goes, and the
 * constructor's event subscriptions are removed in OnClosed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WELTETIX.Misc.Util;
using WELTETIX.WPFCore;
using WELTETIX.TV.MemoryStick;
using WELTETIX.TV.DistanTv;
using Translation = WELTETIX.Translation;

namespace TvApp
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : WELTETIX.WPFCore.Window
    {
        /// <summary>
        /// Settings key under which the full type name of the last active page is stored.
        /// </summary>
        private const string c_SettingsWindowSelectedPage = "SettingsWindowSelectedPage";
        /// <summary>
        /// Set while OnClosing runs, so a close request raised from inside it, for example through
        /// Finish, does not call Close again.
        /// </summary>
        private bool m_IsInClosing;
        private IMemoryStickManager m_MemoryStickManager;

        public SettingsWindow()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(OnLoaded);

            // The manager is optional; when it is absent, there is no memory stick page and no
            // change handling.
            m_MemoryStickManager = PublicInterface.Get<IMemoryStickManager>();
            if (m_MemoryStickManager != null)
                m_MemoryStickManager.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnMemoryStickManagerPropertyChanged);

            // Setup pages
            SettingsPageItemCollection pageCollection = m_SettingsView.PageCollection;

            // The order of these Add calls is the page order. Information is added last, and
            // AddMemoryStickSettings inserts before the last entry, which puts the memory stick
            // page just ahead of it.
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageGeneral)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageHardware)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageRemote)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageChannelScan)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageChannelsTv)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageChannelsRadio)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageRecording)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageTv)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageParental)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageClosedCaption)));
            if (DistanTvManager.IsInstalled)
            {
                pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageDistanTv)));
            }
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageRemoteTv)));
            pageCollection.Add(SettingsPageItem.CreateFromType(typeof(SettingsPageInformation)));
            if (m_MemoryStickManager != null && m_MemoryStickManager.HasWELTETIXMemoryStick)
                AddMemoryStickSettings();

            m_SettingsView.HasApply = false;

            // All three view actions route to the same handler, which only closes the window; the
            // result is handled in OnClosing.
            m_SettingsView.ExecuteFinish += new EventHandler(OnShouldCloseWindow);
            m_SettingsView.ExecuteApply += new EventHandler(OnShouldCloseWindow);
            m_SettingsView.ExecuteCancel += new EventHandler(OnShouldCloseWindow);

            Translation.Translator.Global.CultureChanged += new Translation.CultureChangedEventHandler(OnLocalize);

            // Called once directly so the title is set before any culture change happens.
            OnLocalize(Translation.Translator.Global.CurrentCulture);
        }

        private void OnMemoryStickManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property change may arrive on another thread. In that case the handler re-posts
            // itself through the dispatcher and returns, so the rest only ever runs on the UI
            // thread.
            if (!this.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.ComponentModel.PropertyChangedEventHandler(this.OnMemoryStickManagerPropertyChanged), sender, e);
                return;
            }

            if (e.PropertyName == "HasWELTETIXMemoryStick")
            {
                if (m_MemoryStickManager.HasWELTETIXMemoryStick)
                    AddMemoryStickSettings();
                else
                    RemoveMemoryStickSettings();
            }
        }

        private void OnShouldCloseWindow(object sender, EventArgs e)
        {
            if (m_IsInClosing == false)
                this.Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            App app = App.Current;

            // Without a running App, the command bindings and page restore are skipped.
            if (app == null)
                return;

            app.AttachCommandAndInputBindings(this);

            // Restore last selected page
            string settingsWindowSelectedPage = PublicInterface.Get<ISettings>().Get(c_SettingsWindowSelectedPage, null);
            if (!string.IsNullOrEmpty(settingsWindowSelectedPage))
            {
                // Type.GetType with a name that carries no assembly resolves only types in the
                // calling assembly or the core library. When nothing ends up active, the check
                // below falls back to the general page.
                m_SettingsView.ActivePageType = Type.GetType(settingsWindowSelectedPage);
            }

            // Pick one
            if (m_SettingsView.ActivePage == null)
            {
                m_SettingsView.ActivePageType = typeof(SettingsPageGeneral);
            }

            // Basic size
            this.MinWidth = this.ActualWidth;
            this.MinHeight = this.ActualHeight;
            // The size computed from content at load becomes the minimum. Switching SizeToContent
            // to Manual then lets the user resize beyond it without the window following the
            // content size.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Records this window as the app's LastActiveUIEmement each time it is activated.
            App.Current.LastActiveUIEmement = this;
        }

        private void OnLocalize(System.Globalization.CultureInfo culture)
        {
            // Title shape: settings caption, two spaces, a dash and two spaces, the app caption,
            // four spaces, then "V" and the version.
            this.Title = string.Format("{0}  -  {1}    V {2}", Translation.Translator.Global.Localize("Settings.Caption"), Translation.Translator.Global.Localize("App.Caption"), App.Version);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // If the view disallows either finishing or cancelling, the close is cancelled before
            // anything is saved.
            if (m_SettingsView.AllowFinish == false || m_SettingsView.AllowCancel == false)
            {
                // Cannot close as requested
                e.Cancel = true;
                return;
            }

            m_IsInClosing = true;

            // Remember last selected page
            if (m_SettingsView.ActivePage != null)
            {
                Type type = m_SettingsView.ActivePage.Type;
                if (type != null)
                {
                    PublicInterface.Get<ISettings>().Set(c_SettingsWindowSelectedPage, type.FullName);
                }
            }

            // A close with no explicit action, such as Escape or the title bar, runs Finish first
            // so the view can produce a result before it is passed to SetSettingsResult.
            if (m_SettingsView.Result.HasValue == false)
            {
                m_SettingsView.Finish();
            }
            SettingsControlBase.SetSettingsResult(this, m_SettingsView.Result);

            base.OnClosing(e);
            // Cleared after base handling, so the guard only covers this one call.
            m_IsInClosing = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Removing a newly created delegate works because delegates compare equal by target
            // and method. This detaches the window from the manager and the global translator.
            if (m_MemoryStickManager != null)
                m_MemoryStickManager.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnMemoryStickManagerPropertyChanged);

            Translation.Translator.Global.CultureChanged -= new Translation.CultureChangedEventHandler(OnLocalize);

            base.OnClosed(e);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Escape goes through Close, so the checks and page saving in OnClosing still apply.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        }

        private void AddMemoryStickSettings()
        {
            // Check if it's already there
            if (m_SettingsView.PageCollection.FindSettingsPageItemIndexForName("Settings.MemoryStick") >= 0)
                return;

            // Inserts before the last page; with 13 pages the index is 12. Math.Max keeps the
            // index at 0 for an empty collection. The new page is then made active.
            m_SettingsView.PageCollection.Insert(Math.Max(0, m_SettingsView.PageCollection.Count - 1), SettingsPageItem.CreateFromType(typeof(SettingsPageMemoryStick)));

            m_SettingsView.ActivePageType = typeof(SettingsPageMemoryStick);
        }
        private void RemoveMemoryStickSettings()
        {
            int index = m_SettingsView.PageCollection.FindSettingsPageItemIndexForName("Settings.MemoryStick");
            if (index >= 0)
            {
                // If the page being removed is the one showing, the view switches to the general
                // page first, so the active page never points at a removed entry.
                if (m_SettingsView.ActivePage != null)
                {
                    if (m_SettingsView.ActivePage.Type == typeof(SettingsPageMemoryStick))
                        m_SettingsView.ActivePageType = typeof(SettingsPageGeneral);
                }

                m_SettingsView.PageCollection.RemoveAt(index);
            }
        }
    }
}
