using System;
using System.Windows;

namespace WELTETIX.WPFCore.MultiTouch
{
	/// <summary>
	/// Event args for the pan event
	/// </summary>
	public class GesturePanEventArgs : RoutedGestureEventArgs
	{
        private double m_FingerDistance;
        private Point m_InitialScreenLocation;

        /// <summary>
        /// Initializes a new instance of the GesturePanEventArgs type
        /// </summary>
        /// <param name="routedEvent">Routed event</param>
        /// <param name="screenLocation">Screen location</param>
        /// <param name="gestureInfo">GestureInfo</param>
        internal GesturePanEventArgs(
            RoutedEvent routedEvent,
            Point screenLocation,
            GESTUREINFO gestureInfo) : base(screenLocation, gestureInfo)
        {
            RoutedEvent = routedEvent;
            // The location at construction is kept as the pan start, and Offset measures from it.
            m_InitialScreenLocation = screenLocation;
        }

        /// <summary>
        /// Gets the distance between the fingers
        /// </summary>
        public double FingerDistance
        {
            get
            {
                // Taken from GetLoPart of the gesture arguments.
                return GestureInfo.Arguments.GetLoPart();
            }
        }

        /// <summary>
        /// Gets offset from start to current position
        /// </summary>
        public Vector Offset
        {
            get
            {
                Point location = ScreenLocation;
                // Example: start (100,50) and current (130,40) give an offset of (30,-10).
                return new Vector(location.X - m_InitialScreenLocation.X, ScreenLocation.Y - m_InitialScreenLocation.Y);
            }
        }

        /// <summary>
        /// Gets the velocity of the pan gesture
        /// </summary>
        public Vector Velocity
        {
            get
            {
                // Velocity is packed in GetHiPart of the arguments. Its GetLoPart and GetHiPart
                // become X and Y.
                int velocityValue = (int)GestureInfo.Arguments.GetHiPart();
                return new Vector(velocityValue.GetLoPart(), velocityValue.GetHiPart());
            }
        }

        /// <summary>
        /// InvokeEventHandler
        /// </summary>
        protected override void InvokeEventHandler(
            Delegate genericHandler, object genericTarget)
        {
            // Casts to the exact delegate type; a handler of another type throws
            // InvalidCastException.
            GesturePanEventHandler handler = (GesturePanEventHandler)genericHandler;
            handler(genericTarget, this);
        }
    }
}
