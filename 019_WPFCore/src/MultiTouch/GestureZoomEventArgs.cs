using System;
using System.Windows;

namespace WELTETIX.WPFCore.MultiTouch
{
	/// <summary>
	/// Event args for the zoom event
	/// </summary>
	public class GestureZoomEventArgs : RoutedGestureEventArgs
	{
        private double m_InitialFingerDistance;
        private Point m_InitialScreenLocation;

        /// <summary>
        /// Initializes a new instance of the GestureZoomEventArgs type
        /// </summary>
        /// <param name="routedEvent">Routed event</param>
        /// <param name="screenLocation">Screen location</param>
        /// <param name="gestureInfo">GestureInfo</param>
        internal GestureZoomEventArgs(
            RoutedEvent routedEvent,
            Point screenLocation,
            GESTUREINFO gestureInfo) : base(screenLocation, gestureInfo)
        {
            RoutedEvent = routedEvent;
            // Kept as the zoom start, and Offset measures from it.
            m_InitialScreenLocation = screenLocation;
            // GestureInfo is already set by the base constructor, so this captures the starting
            // finger distance.
            m_InitialFingerDistance = FingerDistance;
        }

        /// <summary>
        /// Gets offset from start to current point
        /// </summary>
        public Vector Offset
        {
            get
            {
                Point location = ScreenLocation;
                return new Vector(location.X - m_InitialScreenLocation.X, ScreenLocation.Y - m_InitialScreenLocation.Y);
            }
        }

        /// <summary>
        /// Gets the distance between the fingers
        /// </summary>
        public double FingerDistance
        {
            get
            {
                return GestureInfo.Arguments.GetLoPart();
            }
        }

        /// <summary>
        /// Gets the distance between the fingers from a other event
        /// </summary>
        public double FingerDistanceDelta
        {
            get
            {
                // Example: starting distance 200 and current 260 give a delta of 60.
                return FingerDistance - m_InitialFingerDistance;
            }
        }

        /// <summary>
        /// Gets the zoom factor between the current and the last position
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                // A starting distance of zero or less would divide badly, so the factor falls back
                // to 1.
                if (m_InitialFingerDistance > 0)
                {
                    // Example: 260 / 200 gives 1.3, and 150 / 200 gives 0.75.
                    return FingerDistance / m_InitialFingerDistance;
                }
                return 1;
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
            GestureZoomEventHandler handler = (GestureZoomEventHandler)genericHandler;
            handler(genericTarget, this);
        }
    }
}
