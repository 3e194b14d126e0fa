using System;
using System.Windows;

namespace WELTETIX.WPFCore.MultiTouch
{
	/// <summary>
	/// Event args for the press and tap event
	/// </summary>
	public class GesturePressAndTapEventArgs : RoutedGestureEventArgs
	{
        /// <summary>
        /// Set only when GestureInfo changes on a Begin message. Otherwise it keeps its last value,
        /// which starts as a zero vector.
        /// </summary>
        private Vector m_TwoFingerVector;

        /// <summary>
        /// Initializes a new instance of the GesturePressAndTapEventArgs type
        /// </summary>
        /// <param name="routedEvent">Routed event</param>
        /// <param name="screenLocation">Screen location</param>
        /// <param name="gestureInfo">GestureInfo</param>
        internal GesturePressAndTapEventArgs(
            RoutedEvent routedEvent,
            Point screenLocation,
            GESTUREINFO gestureInfo) : base (screenLocation, gestureInfo)
        {
            RoutedEvent = routedEvent;
        }

        /// <summary>
        /// Distance between one finger to the other
        /// </summary>
        public Vector TwoFingerVector
        {
            get
            {
                return m_TwoFingerVector;
            }
        }

        /// <summary>
        /// InvokeEventHandler
        /// </summary>
        protected override void InvokeEventHandler(
            Delegate genericHandler, object genericTarget)
        {
            GesturePressAndTapEventHandler handler = (GesturePressAndTapEventHandler)genericHandler;
            handler(genericTarget, this);
        }

        #region Overrides

        /// <summary>
        /// OnPropertyChanged event
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base handling runs first.
            base.OnPropertyChanged(propertyName);

            // Also runs from the base constructor, before this class's constructor body. It must
            // not rely on anything set there.
            if (propertyName == "GestureInfo")
            {
                if (IsBegin)
                {
                    // GetLoPart of the arguments holds a packed pair. Its own GetLoPart and
                    // GetHiPart become X and Y.
                    int parameters = (int)GestureInfo.Arguments.GetLoPart();
                    m_TwoFingerVector = new Vector(parameters.GetLoPart(), parameters.GetHiPart());
                }
            }
        }

        #endregion //Overrides
    }
}
