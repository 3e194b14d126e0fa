/*
 * Describes a video window by its zoom and destination rectangles and its ActiveX host.
 */
using System.Drawing;
using WELTETIX.Misc.ActiveX;
using WELTETIX.Misc.Media;

namespace WELTETIX.WPFCoreMedia
{
    public interface IPvrVideoWindow
    {
	    Rectangle ZoomRect { get; set; }
	    Rectangle DestRect { get; set; }
	
	    NativeAxHost AxHost { get; set; }
    }
}
