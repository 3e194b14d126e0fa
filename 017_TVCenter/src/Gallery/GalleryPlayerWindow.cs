/*
 * Hosts a gallery player view in a player window, wires app settings and commands once loaded, and
 * exposes the view's item and media player to the base window.
 */
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using System.Windows;
using System.Windows.Input;

namespace TvApp.Gallery
{
    /// <summary>
    /// Window that hosts GalleryPlayerView.
    /// </summary>
    public partial class GalleryPlayerWindow : WPFPlayerWindow
    {


        public GalleryPlayerWindow()
        {
            InitializeComponent();
        }


        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            App app = App.Current;
            if (app == null)
                return;
            // Keeps the window's screen-saver suppression in sync with the app setting; without an
            // App instance none of these bindings is made.
            ControlHelper.SetBinding(app.SettingsBag, "DisableScreenSaver", this, WELTETIX.WPFCore.Window.DisableScreenSaverProperty);

            app.AttachCommandAndInputBindings(this);
            CommandBindingCollection commandBindings = CommandBindings;
            commandBindings.Add(new CommandBinding(WPFPlayerWindow.CmdSetNativeVideoSize, ExecuteCmdSetNativeVideoSize));

            ContextMenuHelper.AddBindings(commandBindings);

            // Focus goes to the player view so keyboard input reaches it rather than the window.
            System.Windows.Input.Keyboard.Focus(m_GalleryPlayerView);

        }

        public GalleryItem GalleryItem
        {
            get { return m_GalleryPlayerView.GalleryItem; }
            set
            {
                m_GalleryPlayerView.GalleryItem = value;
                // A null item leaves the previous title in place.
                if (value != null)
                    Title = value.DisplayName;
            }
        }

        protected override IMediaPlayer MediaPlayer
        {
            get
            {
                GalleryPlayerView view = m_GalleryPlayerView;
                // Null until the view exists, and VideoView below passes that null on.
                return (view == null) ? null : view.MediaPlayer;
            }
        }

        protected override IVideoView VideoView
        {
            get
            {
                IMediaPlayer mp = MediaPlayer;
                return ((mp == null) ? null : mp.VideoView);
            }
        }
    }
}
