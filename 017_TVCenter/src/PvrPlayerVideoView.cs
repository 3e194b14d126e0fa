/*
 * Adds the video window parts to the timeshift player: a native ActiveX host made once in the
 * constructor, plus destination and zoom rectangles. The rectangles are stored in fields and
 * passed to the player when one exists. A change notification is raised only when a rectangle
 * really changes.
 */
using System.Windows;
using WELTETIX.QUASL;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.PvrManager;
using WELTETIX.WPFCoreMedia;
using WELTETIX.WPFCore;
using WELTETIX.Misc.ActiveX;
using WELTETIX.TV.DistanTv;
using WELTETIX.TV.Configuration;

using WELTETIX.Misc.Windows;

namespace TvApp
{
	public class PvrPlayerVideoView : PvrPlayerTimeshift, IPvrVideoWindow
    {
        public PvrPlayerVideoView(IConfiguration configuration) : base(configuration)
        {
            // The host is made once per instance, and AxHost returns the same object every time.
            m_AxHost = new NativeAxHost("GalrozaPvrControl.PvrControl3");
        }

        public override void Dispose()
        {
            // VideoView is cleared before the base is disposed.
            VideoView = null;
            base.Dispose();
        }

        public System.Drawing.Rectangle DestRect
        {
            get
            {
                return m_DestRect;
            }
            set
            {
                // Setting the same rectangle again does nothing: the player is not called and no
                // notification is raised.
                if(m_DestRect != value)
                {
                    m_DestRect = value;
                    if(Player != null)
                    {
                        Player.DestRect = m_DestRect;
                    }
                    OnPropertyChanged("DestRect");
                }
            }
        }

        public System.Drawing.Rectangle ZoomRect
        {
            get
            {
                return m_ZoomRect;
            }
            set
            {
                if(m_ZoomRect != value)
                {
                    m_ZoomRect = value;
                    if(Player != null)
                    {
                        Player.ZoomRect = m_ZoomRect;
                    }
                    OnPropertyChanged("ZoomRect");
                }
            }
        }

		#region IMediaPlayer

		public override WELTETIX.Misc.ActiveX.NativeAxHost AxHost
		{
			get
			{
				return m_AxHost;
			}
		}

		#endregion

		#region PvrPlayer members

		/// <summary>
		/// Both start as Rectangle.Empty until they are set.
		/// </summary>
		private System.Drawing.Rectangle m_DestRect = System.Drawing.Rectangle.Empty;
        private System.Drawing.Rectangle m_ZoomRect = System.Drawing.Rectangle.Empty;
		private NativeAxHost m_AxHost;
		#endregion
    }
}
