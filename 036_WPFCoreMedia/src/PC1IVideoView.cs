/*
 * Describes a view that shows a player's video. It links the player and the window, exposes the
 * aspect ratio and the display and renderer modes, computes the final video size for a requested
 * width or height, and signals size changes.
 */
using System;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using System.Drawing;
using System.Windows.Interop;
using WELTETIX.WPFCore;

namespace WELTETIX.WPFCoreMedia
{
    public interface IVideoView
    {
	    IMediaPlayer MediaPlayer { get; set; }
	    object PlayerVideoWindow { get; set; }
	    Fraction ViewAspectRatio { get; }
	    DisplayMode DisplayMode { get; set; }
	    VideoRendererMode VideoRendererMode { get; set; }
	    Boolean EnableUpdateTimer { get; set; }

	    Size GetFinalVideoSize(Int32 width, Int32 height);

	    event EventHandler FinalVideoSizeChanged;
    }
}
