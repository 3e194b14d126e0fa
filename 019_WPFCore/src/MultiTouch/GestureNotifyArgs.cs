using System;
using System.Windows;
using System.Windows.Controls;

namespace WELTETIX.WPFCore.MultiTouch
{
    /// <summary>
    /// Event args for GestureNotify event
    /// </summary>
    public class GestureNotifyEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Created with the args, so GestureConfigs is never null. Handlers add their configs to
        /// it.
        /// </summary>
        private GestureConfigCollection m_Configs = new GestureConfigCollection();
        private Point m_ScreenLocation;

        /// <summary>
        /// Event args for GestureNotify event
        /// </summary>
        /// <param name="screenLocation">Screen location of the event</param>
        public GestureNotifyEventArgs(RoutedEvent routedEvent, Point screenLocation)
        {
            RoutedEvent = routedEvent;
            m_ScreenLocation = screenLocation;
        }

        /// <summary>
        /// Gets the position of the event relativeTo a other point
        /// </summary>
        public Point GetPosition(UIElement relativTo)
        {
            // PointFromScreen throws when relativTo is not connected to a presentation source.
            return relativTo.PointFromScreen(m_ScreenLocation);
        }

        /// <summary>
        /// Gets the collection of gesture configs
        /// </summary>
        public GestureConfigCollection GestureConfigs
        {
            get
            {
                return m_Configs;
            }
        }

        /// <summary>
        /// Invoke event handler
        /// </summary>
        protected override void InvokeEventHandler(
            Delegate genericHandler, object genericTarget)
        {
            // Casts to the exact delegate type so handlers receive typed args. A handler of
            // another delegate type throws InvalidCastException here.
            GestureNotifyEventHandler handler = (GestureNotifyEventHandler)genericHandler;
            handler(genericTarget, this);
        }

    }
}
