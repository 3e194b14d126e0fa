using System.Windows;
using System.Windows.Controls;

namespace WELTETIX.WPFCore.MultiTouch
{
	/// <summary>
	/// Event args for the gesture event
	/// </summary>
	public class RoutedGestureEventArgs : RoutedEventArgs
	{
        private GESTUREINFO m_GestureInfo;
        private Point m_ScreenLocation;

        /// <summary>
        /// Event args constructor
        /// </summary>
        /// <param name="screenLocation">Screen location</param>
        /// <param name="gestureInfo">GestureInfo</param>
        internal RoutedGestureEventArgs(Point screenLocation, GESTUREINFO gestureInfo)
        {
            // These go through the setters, so OnPropertyChanged overrides run during
            // construction. ScreenLocation is set first so it is already valid when the
            // GestureInfo change is handled.
            ScreenLocation = screenLocation;
            GestureInfo = gestureInfo;
        }

        /// <summary>
        /// Check if event begins
        /// </summary>
        public bool IsBegin
        {
            get
            {
                // True whenever the Begin bit is set, even if End or Inertia is set too.
                return (GestureInfo.GestureFlags & GestureFlags.Begin) == GestureFlags.Begin;
            }
        }

        /// <summary>
        /// Check if event end
        /// </summary>
        public bool IsEnd
        {
            get
            {
                return (GestureInfo.GestureFlags & GestureFlags.End) == GestureFlags.End;
            }
        }

        /// <summary>
        /// Check if event is an inertia event
        /// </summary>
        public bool IsInertia
        {
            get
            {
                return (GestureInfo.GestureFlags & GestureFlags.Inertia) == GestureFlags.Inertia;
            }
        }

        /// <summary>
        /// Gets the position of the event relativeTo a other point
        /// </summary>
        public Point GetPosition(UIElement relativTo)
        {
            // PointFromScreen throws when relativTo is not connected to a presentation source.
            return relativTo.PointFromScreen(ScreenLocation);
        }

		/// <summary>
		/// Get or sets GestureInfo
		/// </summary>
        internal GESTUREINFO GestureInfo
        {
            get
            {
                return m_GestureInfo;
            }
            set
			{
				m_GestureInfo = value;
				// Lets derived classes recompute values from the new gesture data. They may be
				// called before their own constructor body has run.
				OnPropertyChanged("GestureInfo");
			}
        }

        /// <summary>
        /// Get or sets the ScreenLocation
        /// </summary>
        internal Point ScreenLocation
        {
            get
            {
                return m_ScreenLocation;
            }
            set
			{
				m_ScreenLocation = value;
				// Raised on every assignment, even when the value is unchanged.
				OnPropertyChanged("ScreenLocation");
			}
        }

		/// <summary>
		/// OnPropertyChanged event
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
		}
    }
}
