/*
 * Input event arguments carrying the flick data and the screen point where the flick happened;
 * GetPosition maps that point into any element's coordinates.
 */
using System.Windows;
using System.Windows.Input;

namespace WELTETIX.WPFCore.MultiTouch
{
    public class FlickEventArgs : InputEventArgs
    {
        public FlickEventArgs(InputDevice inputDevice, int timestamp, Point screenLocation, FlickData flickData)
            : base(inputDevice, timestamp)
        {
            ScreenLocation = screenLocation;
            FlickData = flickData;
        }
        public FlickData FlickData { get; set; }
        public Point GetPosition(UIElement relativTo)
        {
            // relativTo must be connected to a presentation source, or PointFromScreen throws.
            return relativTo.PointFromScreen(ScreenLocation);
        }
        private Point ScreenLocation { get; set; }
    }
}
