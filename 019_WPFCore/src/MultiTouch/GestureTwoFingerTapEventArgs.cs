/*
 * Routed event args for a two-finger tap that add nothing to the base gesture data. They only set
 * the routed event and call handlers through the typed delegate.
 */
using System;
using System.Windows;

namespace WELTETIX.WPFCore.MultiTouch
{
	/// <summary>
	/// Event args for the two finger tap event
	/// </summary>
	public class GestureTwoFingerTapEventArgs : RoutedGestureEventArgs
	{
        internal GestureTwoFingerTapEventArgs(
            RoutedEvent routedEvent,
            Point screenLocation,
            GESTUREINFO gestureInfo) : base(screenLocation, gestureInfo)
        {
            // RoutedEventArgs needs its RoutedEvent set before the args can be raised.
            RoutedEvent = routedEvent;
        }

        /// <summary>
        /// InvokeEventHandler
        /// </summary>
        protected override void InvokeEventHandler(
            Delegate genericHandler, object genericTarget)
        {
            // A direct typed call instead of the base class's general invocation. A handler of any
            // other delegate type throws InvalidCastException here.
            GestureTwoFingerTapEventHandler handler = (GestureTwoFingerTapEventHandler)genericHandler;
            handler(genericTarget, this);
        }
    }
}
