/*
 * Channel selector window with a fixed 260-pixel width whose placement depends on the AutoClose
 * property. The constructor reads AutoClose for each window name from ISettings, and the
 * property's change callback writes it back and switches WindowRestoreMode. With AutoClose the
 * window is centered on the element holding keyboard focus and its position is discarded;
 * otherwise it is placed manually and restored at its last settings. Once loaded, the caption
 * hides its maximize and minimize buttons and may take styled content. Escape closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;

namespace TvApp
{
    //*************************************************************
    public class ChannelSelectorWindow : WELTETIX.WPFCore.Window
    {
        #region Properies
        /// <summary>
        /// Suffix appended to the window Name, so windows with different names keep separate
        /// AutoClose settings.
        /// </summary>
        private const string c_ChannelSelectorWindowAutoClose = "ChannelSelectorWindowAutoClose";

        //*************************************************************
        /// <summary>AutoClose Dependency Property</summary>
        public static readonly DependencyProperty AutoCloseProperty;
        public bool AutoClose
        {
            get { return (bool)GetValue(AutoCloseProperty); }
            set { SetValue(AutoCloseProperty, value); }
        }
        /// <summary>
        /// WPF calls this only when the value actually changes. For that reason the constructor
        /// also sets the restore modes itself, covering the case where the stored value equals the
        /// default true and no callback runs.
        /// </summary>
        private static void OnAutoCloseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelSelectorWindow window = d as ChannelSelectorWindow;
            if (window != null)
            {
                ISettings settings = PublicInterface.Get<ISettings>();
                if (settings != null)
                {
                    // Each change is persisted at once under Name plus the suffix, with
                    // SettingsType.LocalizeName.
                    settings.Set(window.Name + c_ChannelSelectorWindowAutoClose, (bool)e.NewValue, SettingsType.LocalizeName);
                }
                if (window.AutoClose)
                {
                    window.WindowRestoreMode = WindowRestoreMode.Discard;
                }
                else
                {
                    window.WindowRestoreMode = WindowRestoreMode.AtLastSettings;
                }
            }
        }
        #endregion //end of properties

        #region Constructors
        //*************************************************************
        static ChannelSelectorWindow()
        {
            // The default true matches the fallback the constructor uses when reading the setting,
            // so a window with no stored value starts with AutoClose.
            AutoCloseProperty = DependencyProperty.Register("AutoClose", typeof(bool), typeof(ChannelSelectorWindow), new UIPropertyMetadata(true, OnAutoCloseChanged));
        }
        //*************************************************************
        public ChannelSelectorWindow() : this("ChannelSelectorWindow")
        {
        }
        //*************************************************************
        public ChannelSelectorWindow(string name)
        {
            // Set first because the settings key read below, and the one written by
            // OnAutoCloseChanged, are built from Name.
            Name = name;
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                // When the stored value is false, this assignment runs OnAutoCloseChanged, which
                // writes false back and sets AtLastSettings before the branch below does the same.
                AutoClose = settings.Get(Name + c_ChannelSelectorWindowAutoClose, true);
            }
            // MinWidth, MaxWidth and Width are all 260, so the width is fixed while the height
            // starts at 300 and cannot go below it.
            MinWidth = 260;
            MaxWidth = 260;
            Width = 260;
            MinHeight = 300;
            Height = 300;
            Title = Translator.Global.Localize("TV.ChannelSelector");
            ShowInTaskbar = false;
            CornerRadius = new CornerRadius(0); // Override default value.
            WindowStyle = WindowStyle.None; // Override default value.
            if (AutoClose)
            {
                Placement = PlacementMode.Center;
                // The target is taken when the window is constructed, from whatever element holds
                // keyboard focus at that moment. It is null when that element is not a UIElement.
                PlacementTarget = Keyboard.FocusedElement as UIElement;
                WindowRestoreMode = WindowRestoreMode.Discard;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                WindowRestoreMode = WindowRestoreMode.AtLastSettings;
            }
            Loaded += new RoutedEventHandler(OnLoaded);
        }
        #endregion

        #region Methods
        //*************************************************************
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        //*************************************************************
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Records this window on the application as its last active UI element whenever it is
            // activated.
            App.Current.LastActiveUIEmement = this;
        }
        //*************************************************************
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowControlBox wndControlBox = WindowCaption.WindowControlBox;
            wndControlBox.IgnoreResizeMode = true; // Ignore resize mode specified by window and never display maximize button.
            wndControlBox.IsMaximizeVisible = false; // Never display maximize button.
            wndControlBox.IsMinimizeVisible = false; // Never display minimize button.
            // If the resource is not found, the caption keeps its default content.
            Style StyleChannelSelectorWindowCaption = TryFindResource("StyleContentChannelSelectorWindowCaption") as Style;
            if (StyleChannelSelectorWindowCaption != null)
            {
                System.Windows.Controls.ContentControl contentControl = new System.Windows.Controls.ContentControl();
                contentControl.Style = StyleChannelSelectorWindowCaption;
                WindowCaption.Content = contentControl;
            }
        }
        //*************************************************************
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape)
            {
                // Marked handled before closing so that no later handler processes the Escape key.
                e.Handled = true;
                Close();
            }
        }
        #endregion //end of methods
    }
}
