/*
 * Hosts a ChannelInfoView in a window that sizes itself to the view and stays out of the taskbar,
 * and keeps the view's expanded state across sessions. The constructor reads that state from
 * ISettings and OnClosed writes it back, both under c_ChannelInfoWindowAdvanced.
 */
using System;
using System.Windows;
using WELTETIX.WPFCore;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;

namespace TvApp
{
    public class ChannelInfoWindow : WELTETIX.WPFCore.Window
    {
        private const string c_ChannelInfoWindowAdvanced = "ChannelInfoWindowAdvanced";
        ChannelInfoView m_ChannelInfoView;
        
        public ChannelInfoWindow() 
        {
            m_ChannelInfoView = new ChannelInfoView();
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                // Defaults to collapsed when nothing is stored. Without an ISettings service the
                // view keeps its own default and nothing is saved on close.
                m_ChannelInfoView.IsExpanded = settings.Get(c_ChannelInfoWindowAdvanced, false);
            }
            Style = TryFindResource(typeof(WELTETIX.WPFCore.Window)) as Style;
            Title = Translator.Global.Localize("TV.ChannelInfo");
            Name = "ChannelInfoWindow";
            ShowInTaskbar = false;
            WindowRestoreMode = WindowRestoreMode.Position;
            // The window follows the view's size, so expanding or collapsing the view changes the
            // window size, and NoResize keeps the user from changing it.
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Content = m_ChannelInfoView;
        }

        protected override void OnClosed(EventArgs e)
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                settings.Set(c_ChannelInfoWindowAdvanced, m_ChannelInfoView.IsExpanded);
            }
            base.OnClosed(e);
        }
    }
}
