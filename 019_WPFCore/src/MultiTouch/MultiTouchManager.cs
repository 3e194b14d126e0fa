/*
 * Hooks the native window procedure of each Window whose MultiTouchToHandle attached property is
 * set, and turns flick, gesture and gesture-notify messages into command executions and bubbling
 * routed events. Setting the property on a Window records it in a static list of WinMap entries
 * and adds an HwndSource hook once the window is loaded; closing the window removes the hook and
 * the entry. For each message, MessageProc finds the entry by handle, checks the window's current
 * flags, and calls HandleFlick, HandleGestures or HandleGestureNotify, each of which hit-tests the
 * message's screen point in the window. Gesture state lives in static fields across messages, so
 * one gesture sequence is tracked at a time for all windows together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Input;

namespace WELTETIX.WPFCore.MultiTouch
{
    /// <summary>
    ///     This class is used for configuration multi-touch features of .Net4
    ///     Application can set the MultiToucheToHandle with zero or more set flags for the wanted features.
    ///     If the application is interested in specific events like Flicks or specific gesture the class
    ///     provides static method AddGestureXXXHandler / RemoveGestureXXXHandler to add an remove event handler.
    ///     Usage:
    ///     MultiTouchManager.AddGestureZoomHandler(viewBox, BoardDrawPanelZoomHandler);
    ///     MultiTouchManager.AddGesturePanHandler(viewBox, BoardDrawPanelPanHandler);
    /// </summary>
    [Serializable]
    public abstract class MultiTouchManager
    {
        #region DLL import
        [DllImport("User32", EntryPoint = "RegisterTouchWindow")]
        static extern bool RegisterTouchWindow(IntPtr handle, uint flags);

        [DllImport("User32", EntryPoint = "UnregisterTouchWindow")]
        static extern bool UnregisterTouchWindow(IntPtr handle);

        [DllImport("user32")]
        static extern bool GetGestureInfo(IntPtr gestureinfohandle, ref GESTUREINFO gestureinfo);

        [DllImport("user32")]
        static extern bool CloseGestureInfoHandle(IntPtr gestureinfohandle);

        /// <summary>
        /// The last argument is the size of one GestureConfig element, which the native call needs
        /// to step through the array.
        /// </summary>
        [DllImport("user32")]
        static extern bool SetGestureConfig(IntPtr window, int reserved, int gestureConfigCounts, GestureConfig[] configs, int gestureConfig);

        [DllImport("user32")]
        static extern bool SetProp(IntPtr window, string propertyName, IntPtr hData);


        #endregion

        #region private

        #region private types

        /// <summary>
        /// Per-window record: the WPF Window, its HwndSource, the hook delegate added to it, and
        /// the native handle that MessageProc uses to find the record again.
        /// </summary>
        private class WinMap
        {
            public Window           Window;
            public HwndSource       HwndSource;
            public HwndSourceHook   HwndSourceHook;
            /// <summary>
            /// Stays IntPtr.Zero until InstallMessageProc runs and is reset to zero on close, so an
            /// entry without a hook is not matched by a real window handle.
            /// </summary>
            public IntPtr           WindowHandle = IntPtr.Zero;

            public WinMap(Window window)
            {
                Window = window;
            }
        }

        #endregion

        #region private constants

        private const int   WM_TABLET_DEFBASE = 0x02C0;
        /// <summary>
        /// Flick message id: 0x02C0 + 11 = 0x02CB.
        /// </summary>
        private const int   WM_TABLET_FLICK   = (WM_TABLET_DEFBASE + 11);
        private const int   WM_TOUCH          = 0x240;
        private const int   WM_GESTURE        = 0x0119;
        /// <summary>
        /// WM_GESTURENOTIFY arrives before a gesture starts; it is where the window's gesture
        /// configuration is set.
        /// </summary>
        private const int   WM_GESTURENOTIFY  = 0x011A;

        #endregion

        #region private data members

        /// <summary>
        /// Shared by every window that has the attached property; created lazily through WinMaps.
        /// </summary>
        private static List<WinMap>     s_WinMaps;
        /// <summary>
        /// Event args reused across the messages of one gesture sequence, so consecutive Zoom, Pan
        /// or PressAndTap messages raise the same object; cleared when an End message arrives.
        /// </summary>
        private static RoutedGestureEventArgs s_CurrentGestureEventArgs;
        /// <summary>
        /// Element that receives the gesture events; fixed at Begin, or at the first message when
        /// none is set, and cleared at End, so the whole sequence targets one element even if the
        /// touch point moves.
        /// </summary>
        private static UIElement        s_CurrentGestureUIElement;

        #endregion

        #region private methods

        private static IList<WinMap> WinMaps
        {
            // Creates the list on first access; every lookup goes through this property.
            get { if (s_WinMaps == null) s_WinMaps = new List<WinMap>(); return s_WinMaps; }
        }

        /// <summary>
        /// Change callback of MultiTouchToHandleProperty. Only Window targets are tracked; on other
        /// elements the value is stored but no hook is installed. A window is registered once:
        /// later value changes only alter what MessageProc handles, because the flags are read
        /// again for each message.
        /// </summary>
        private static void OnMultiTouchToHandleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window win = d as Window;
            if (win != null)
            {
                if (!IsWindowKnown(win))
                {
                    win.Loaded += new RoutedEventHandler(OnAttachedWindowLoaded);
                    win.Closed += new EventHandler(OnAttachedWindowClosed);
                    WinMaps.Add(new WinMap(win));
                    // An already loaded window has already raised Loaded, so the hook is installed
                    // now; otherwise OnAttachedWindowLoaded installs it.
                    if (win.IsLoaded)
                        InstallMessageProc(win);
                }
 
            }
        }

        /// <summary>
        /// Runs once the window exists natively; WindowInteropHelper.Handle is zero before that.
        /// </summary>
        private static void OnAttachedWindowLoaded(object sender, RoutedEventArgs e)
        {
            Window window = sender as Window;
            if (window != null)
                InstallMessageProc(window);
        }

        private static void OnAttachedWindowClosed(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window != null)
            {
                var winmap = WinMapFromWindow(window);
                if (winmap != null)
                {
                    // The hook is removed before the entry leaves the list, because
                    // DeinstallMessageProc finds the hook through WinMapFromWindow.
                    DeinstallMessageProc(window);
                    WinMaps.Remove(winmap);
                }
            }
        }

        /// <summary>
        /// Linear search by reference; returns null for windows that never had the attached
        /// property set on them.
        /// </summary>
        private static WinMap WinMapFromWindow(Window window)
        {
            foreach (WinMap winmap in WinMaps)
                if (winmap.Window == window)
                    return winmap;
            return null;
        }

        /// <summary>
        /// Used by MessageProc, which only knows the native handle.
        /// </summary>
        private static WinMap WinMapFromWindowHandle(IntPtr windowHandle)
        {
            foreach (WinMap winmap in WinMaps)
                if (winmap.WindowHandle == windowHandle)
                    return winmap;
            return null;
        }

        private static bool IsWindowKnown(Window window)
        {
            return WinMapFromWindow(window) != null;
        }

        /// <summary>
        /// Does nothing for a window without an entry, so OnMultiTouchToHandleChanged adds the
        /// entry before calling this.
        /// </summary>
        private static void InstallMessageProc(Window win)
        {
            WinMap winmap = WinMapFromWindow(win);
            if (winmap != null)
            {
                var interopHelper = new WindowInteropHelper(win);
                // Any exception is swallowed; the entry then keeps whichever fields were set
                // before the failure, and the window gets no hook.
                try
                {
                    winmap.WindowHandle = interopHelper.Handle;
                    // The delegate instance is kept in the entry so the same instance can be
                    // passed to RemoveHook later.
                    winmap.HwndSourceHook = new HwndSourceHook(MessageProc);
                    winmap.HwndSource = HwndSource.FromHwnd(interopHelper.Handle);
                    winmap.HwndSource.AddHook(winmap.HwndSourceHook);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Removes the hook and clears the entry's fields; exceptions, such as when no hook was
        /// installed and HwndSource is null, are swallowed.
        /// </summary>
        private static void DeinstallMessageProc(Window win)
        {
            WinMap winmap = WinMapFromWindow(win);
            if (winmap != null)
            {
                try
                {
                    winmap.HwndSource.RemoveHook(winmap.HwndSourceHook);
                    winmap.HwndSource = null;
                    winmap.HwndSourceHook = null;
                    winmap.WindowHandle = IntPtr.Zero;
                }
                catch
                {
                }
            }
        }

        // The WindowProcedure we subclass the window with.

        static IntPtr MessageProc(IntPtr hwnd, int nMsgID, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            // Each branch looks up the entry by handle and re-reads the window's flags, so a
            // message is processed only when the matching flag (Flicks or Gestures) is currently
            // set; otherwise bHandled keeps the value WPF passed in.
            if (nMsgID == WM_TABLET_FLICK)
            {
                WinMap winmap = WinMapFromWindowHandle(hwnd);
                if (winmap != null)
                {
                    var multiTouchToHandle = GetMultiTouchToHandle(winmap.Window);
                    // For a flick, lParam carries the screen point and wParam the flick data,
                    // which FlickPoint and FlickData unpack.
                    if ((multiTouchToHandle & MultiTouchToHandle.Flicks) == MultiTouchToHandle.Flicks)
                        bHandled = HandleFlick(winmap, new FlickPoint((int)lParam), new FlickData(wParam));
                }
                
            }
            else if (nMsgID == WM_GESTURE)
            {
                WinMap winmap = WinMapFromWindowHandle(hwnd);
                if (winmap != null)
                {
                    MultiTouchToHandle multiTouchToHandle = GetMultiTouchToHandle(winmap.Window);
                    if ((multiTouchToHandle & MultiTouchToHandle.Gestures) == MultiTouchToHandle.Gestures)
                    {
                        GESTUREINFO gestureInfo = new GESTUREINFO();
                        // GetGestureInfo requires the structure size to be filled in before the
                        // call.
                        gestureInfo.Size = Marshal.SizeOf(gestureInfo);
                        if ( GetGestureInfo(lParam, ref gestureInfo) )
                        {
                            bHandled = HandleGestures(winmap, gestureInfo);
                            // The gesture info handle is closed here only when the gesture was
                            // handled; an unhandled message is passed on with its handle still
                            // open.
                            if (bHandled)
                                CloseGestureInfoHandle(lParam);
                        }
                    }
                }
            }
            else if (nMsgID == WM_GESTURENOTIFY)
            {
                WinMap winmap = WinMapFromWindowHandle(hwnd);
                if (winmap != null)
                {
                    MultiTouchToHandle multiTouchToHandle = GetMultiTouchToHandle(winmap.Window);
                    if ((multiTouchToHandle & MultiTouchToHandle.Gestures) == MultiTouchToHandle.Gestures)
                    {
                        // lParam points to a GESTURENOTIFY structure, copied here into a managed
                        // value.
                        GESTURENOTIFY notifyInfo = (GESTURENOTIFY)Marshal.PtrToStructure(lParam, typeof(GESTURENOTIFY));                        
                        bHandled = HandleGestureNotify(winmap, notifyInfo);
                    }
                }
            }
            // Returns 1 when handled and 0 otherwise; with bHandled true WPF does not pass the
            // message on.
            if (!bHandled)
                return IntPtr.Zero;
            else
                return new IntPtr(1);
        }

        /// <summary>
        /// Hit-tests the flick's screen point, then walks up the visual tree from the hit element.
        /// At each level an IFlickHandler gets the first chance, then the element's FlickBindings
        /// are tried in order. The walk ends at the first handler that reports success, or at the
        /// first binding whose gesture matches and whose command can execute. Example: a flick over
        /// a TextBlock inside a Grid that has a matching FlickBinding climbs from the TextBlock to
        /// the Grid and executes the Grid's command.
        /// </summary>
        static bool HandleFlick(WinMap winmap, FlickPoint flickPoint, FlickData flickData)
        {
            bool handled = false;
            var pt= new Point(flickPoint.X, flickPoint.Y);
            // The raw point goes through VisualObjectAlign.ConvertFromDevicePixels before
            // PointFromScreen maps it into window coordinates; the converted screen point is what
            // handlers and FlickEventArgs receive.
            var devPt = VisualObjectAlign.ConvertFromDevicePixels(winmap.HwndSource, pt);
            var relatPt = winmap.Window.PointFromScreen(devPt);
            object hitElement = winmap.Window.InputHitTest(relatPt);
            var hitTestResult = hitElement as DependencyObject;
            // One FlickEventArgs, with timestamp 0 and a VirtualFlickDevice, is shared by every
            // Matches call during the walk.
            var flickEventArgs = new FlickEventArgs(new VirtualFlickDevice(), 0, devPt, flickData);
            while (hitTestResult != null)
            {
                IFlickHandler flickHandler = hitTestResult as IFlickHandler;
                if (flickHandler != null)
                {
                    // Handlers receive the originally hit element, not the ancestor currently
                    // visited.
                    handled = flickHandler.HandleFlick(hitElement, devPt, flickData);
                    if (handled)
                        break;
                }

                var uiElement = hitTestResult as UIElement;
                if (uiElement != null)
                {
                    foreach (InputBinding ib in uiElement.InputBindings)
                    {
                        FlickBinding flickBinding = ib as FlickBinding;
                        // FlickBinding only accepts FlickGesture, so Matches compares the
                        // direction and, when it is set, the command code.
                        if (flickBinding != null &&
                            flickBinding.Gesture.Matches(hitTestResult, flickEventArgs) &&
                            flickBinding.Command.CanExecute(flickBinding.CommandParameter))
                        {
                            flickBinding.Command.Execute(flickBinding.CommandParameter);
                            handled = true;
                            break;
                        }
                    }
                }

                if (handled)
                    break;

                // Moves to the visual parent; the loop ends at the root, where GetParent returns
                // null.
                hitTestResult = VisualTreeHelper.GetParent(hitTestResult);
            }
            return handled;
        }

        /// <summary>
        /// Raises GestureNotify on the element under the point. SetGestureConfig is called only if
        /// a handler marks the event handled. It uses the configurations that handler added or,
        /// when it added none, a single entry enabling all gestures. If nothing handles the event,
        /// the window's gesture configuration is left unchanged and false is returned.
        /// </summary>
        static bool HandleGestureNotify(WinMap winmap, GESTURENOTIFY notify)
        {
            bool handled = false;
            var pt = new Point(notify.Location.X, notify.Location.Y);
            var devPt = VisualObjectAlign.ConvertFromDevicePixels(winmap.HwndSource, pt);
            var relatPt = winmap.Window.PointFromScreen(devPt);
            var hitTestResult = winmap.Window.InputHitTest(relatPt) as UIElement;
            if (hitTestResult != null)
            {
                var gestureArgs = new GestureNotifyEventArgs(MultiTouchManager.GestureNotifyEvent, relatPt);
                hitTestResult.RaiseEvent(gestureArgs);
                handled = gestureArgs.Handled;
                if (handled)
                {
                    GestureConfig[] configs;
                    if (gestureArgs.GestureConfigs.Count > 0)
                        configs = gestureArgs.GestureConfigs.ToArray();
                    else
                        configs  = new[] { new GestureConfig(GestureId.All, GestureConfigFlag.AllGestures) };
                    // The configuration applies to the whole window handle, not just to the hit
                    // element.
                    SetGestureConfig(winmap.WindowHandle, 0, configs.Length, configs, Marshal.SizeOf(typeof (GestureConfig)));
                }

            }
            return handled;
        }

        /// <summary>
        /// Routes WM_GESTURE data to bubbling routed events on the element chosen at the start of
        /// the sequence. Zoom, Pan and PressAndTap reuse the stored args object when it has the
        /// same type, resetting Handled and updating location and info. A different type, or no
        /// stored args, creates new args that replace the stored ones. TwoFingerTap always gets new
        /// args that are not stored. Begin, End and other ids raise nothing and return false.
        /// </summary>
        static bool HandleGestures(WinMap winmap, GESTUREINFO gestureInfo)
        {
            bool handled = false;
            var pt = new Point(gestureInfo.Location.X, gestureInfo.Location.Y);
            var devPt = VisualObjectAlign.ConvertFromDevicePixels(winmap.HwndSource, pt);
            var relatPt = winmap.Window.PointFromScreen(devPt);
            var hitTestResult = winmap.Window.InputHitTest(relatPt) as DependencyObject;
            // the gesture is not directely related to the element identified with the MouseMove at Begin 
            // the inputHittest returns always the same coord, need an accurate update ;<) to manage flicks
            if (gestureInfo.GestureId == GestureId.Begin || s_CurrentGestureUIElement == null)
                s_CurrentGestureUIElement = hitTestResult as UIElement; 
            // Nothing is raised when no UIElement lies under the point at the start of a sequence.
            if (s_CurrentGestureUIElement != null)
            {
                switch (gestureInfo.GestureId)
                {
                    case GestureId.Zoom:
                        {
                            var zoomArgs = s_CurrentGestureEventArgs as GestureZoomEventArgs;
                            if (zoomArgs == null)
                            {
                                zoomArgs = new GestureZoomEventArgs(MultiTouchManager.GestureZoomEvent, devPt, gestureInfo);
                                s_CurrentGestureEventArgs = zoomArgs;
                            }
                            else
                            {
                                // Handled is reset because the same object was raised for an
                                // earlier message of this sequence and may still be marked handled
                                // from it.
                                zoomArgs.Handled = false;
                                zoomArgs.ScreenLocation = devPt;
                                zoomArgs.GestureInfo = gestureInfo;
                            }
                            s_CurrentGestureUIElement.RaiseEvent(zoomArgs);
                            handled = zoomArgs.Handled;
                        }
                        break;

                    case GestureId.Pan:
                        {
                            var panArgs = s_CurrentGestureEventArgs as GesturePanEventArgs;
                            if (panArgs == null)
                            {
                                panArgs = new GesturePanEventArgs(MultiTouchManager.GesturePanEvent, devPt, gestureInfo);
                                s_CurrentGestureEventArgs = panArgs;
                            }
                            else
                            {
                                panArgs.Handled = false;
                                panArgs.ScreenLocation = devPt;
                                panArgs.GestureInfo = gestureInfo;
                            }
                            s_CurrentGestureUIElement.RaiseEvent(panArgs);
                            handled = panArgs.Handled;
                        }
                        break;

                    case GestureId.PressAndTap:
                        {
                            var pressAndTapArgs = s_CurrentGestureEventArgs as GesturePressAndTapEventArgs;
                            if (pressAndTapArgs == null)
                            {
                                pressAndTapArgs = new GesturePressAndTapEventArgs(MultiTouchManager.GesturePressAndTapEvent, devPt, gestureInfo);
                                s_CurrentGestureEventArgs = pressAndTapArgs;
                            }
                            else
                            {
                                pressAndTapArgs.Handled = false;
                                pressAndTapArgs.ScreenLocation = devPt;
                                pressAndTapArgs.GestureInfo = gestureInfo;
                            }
                            s_CurrentGestureUIElement.RaiseEvent(pressAndTapArgs);
                            handled = pressAndTapArgs.Handled;
                        }
                        break;

                    case GestureId.TwoFingerTap:
                        {
                            var twoFingerTapArgs = new GestureTwoFingerTapEventArgs(MultiTouchManager.GestureTwoFingerTapEvent, devPt, gestureInfo);
                            s_CurrentGestureUIElement.RaiseEvent(twoFingerTapArgs);
                            handled = twoFingerTapArgs.Handled;
                        }
                        break;
                }
                // End clears the shared state, so the next Begin picks a new element and creates
                // new args.
                if (gestureInfo.GestureId == GestureId.End)
                {
                    s_CurrentGestureEventArgs = null;
                    s_CurrentGestureUIElement = null;
                }
            }
            return handled;
        }
        #endregion

        #endregion

        #region public methods
        /// <summary>
        /// The Add/Remove pairs below attach handlers for the routed events raised by this class; a
        /// target that is not a UIElement is ignored without error.
        /// </summary>
        static public void AddGestureNotifyHandler(DependencyObject d, GestureNotifyEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.AddHandler(MultiTouchManager.GestureNotifyEvent, handler);
        }
        static public void RemoveGestureNotifyHandler(DependencyObject d, GestureNotifyEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.RemoveHandler(MultiTouchManager.GestureNotifyEvent, handler);
        }
        static public void AddGestureZoomHandler(DependencyObject d, GestureZoomEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.AddHandler(MultiTouchManager.GestureZoomEvent, handler);
        }
        static public void RemoveGestureZoomHandler(DependencyObject d, GestureZoomEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.RemoveHandler(MultiTouchManager.GestureZoomEvent, handler);
        }
        static public void AddGesturePanHandler(DependencyObject d, GesturePanEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.AddHandler(MultiTouchManager.GesturePanEvent, handler);
        }
        static public void RemoveGesturePanHandler(DependencyObject d, GesturePanEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.RemoveHandler(MultiTouchManager.GesturePanEvent, handler);
        }
        static public void AddGesturePressAndTapHandler(DependencyObject d, GesturePressAndTapEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.AddHandler(MultiTouchManager.GesturePressAndTapEvent, handler);
        }
        static public void RemoveGesturePressAndTapHandler(DependencyObject d, GesturePressAndTapEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.RemoveHandler(MultiTouchManager.GesturePressAndTapEvent, handler);
        }
        static public void AddGestureTwoFingerTapHandler(DependencyObject d, GestureTwoFingerTapEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.AddHandler(MultiTouchManager.GestureTwoFingerTapEvent, handler);
        }
        static public void RemoveGestureTwoFingerTapHandler(DependencyObject d, GestureTwoFingerTapEventHandler handler)
        {
            UIElement element = d as UIElement;
            if (element != null)
                element.RemoveHandler(MultiTouchManager.GestureTwoFingerTapEvent, handler);
        }
        /// <summary>
        /// Read by MessageProc for each message, so the value set on the Window decides what is
        /// handled.
        /// </summary>
        static public MultiTouchToHandle GetMultiTouchToHandle(DependencyObject obj)
        {
            return (MultiTouchToHandle)obj.GetValue(MultiTouchToHandleProperty);
        }

        /// <summary>
        /// Setting a value equal to the current one raises no change callback, so setting None on a
        /// new window does not register it.
        /// </summary>
        static public void SetMultiTouchToHandle(DependencyObject obj, MultiTouchToHandle value)
        {
            obj.SetValue(MultiTouchToHandleProperty, value);
        }

        /// <summary>
        /// Sets a named property on the window's native handle with SetProp; the handle is zero
        /// until the window has a native window, so call this after that point.
        /// </summary>
        static public void EnableStylusEvents(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
           SetProp(interopHelper.Handle,"MicrosoftTabletPenServiceProperty", new IntPtr(0x01000000));
        }

        #endregion

        #region public attached properties

        /// <summary>
        /// All gesture events bubble, so a handler on an ancestor also receives events raised on
        /// the hit element, unless an inner handler marks them handled.
        /// </summary>
        static public readonly RoutedEvent GestureNotifyEvent = 
                            EventManager.RegisterRoutedEvent("GestureNotify", RoutingStrategy.Bubble, typeof(GestureNotifyEventHandler), typeof(MultiTouchManager));

        static public readonly RoutedEvent GestureZoomEvent = 
                            EventManager.RegisterRoutedEvent("GestureZoom", RoutingStrategy.Bubble, typeof(GestureZoomEventHandler), typeof(MultiTouchManager));
        
        static public readonly RoutedEvent GesturePanEvent = 
                            EventManager.RegisterRoutedEvent("GesturePan", RoutingStrategy.Bubble, typeof(GesturePanEventHandler), typeof(MultiTouchManager));
        
        static public readonly RoutedEvent GesturePressAndTapEvent = 
                            EventManager.RegisterRoutedEvent("GesturePressAndTap", RoutingStrategy.Bubble, typeof(GesturePressAndTapEventHandler), typeof(MultiTouchManager));
        
        static public readonly RoutedEvent GestureTwoFingerTapEvent = 
                            EventManager.RegisterRoutedEvent("TwoFingerTap", RoutingStrategy.Bubble, typeof(GestureTwoFingerTapEventHandler), typeof(MultiTouchManager));

        /// <summary>
        /// Flags attached property with default None; its change callback is what attaches a Window
        /// to the manager.
        /// </summary>
        public	 static readonly DependencyProperty MultiTouchToHandleProperty =
				DependencyProperty.RegisterAttached("MultiTouchToHandle", typeof (MultiTouchToHandle), typeof (MultiTouchManager),
                                                    new UIPropertyMetadata(MultiTouchToHandle.None, OnMultiTouchToHandleChanged));
        #endregion

    }
}
