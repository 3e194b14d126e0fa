/*
 * A templated caption control whose close, maximize-toggle and minimize commands act on the window
 * hosting it. The static constructor gives the control its own default style, makes it unfocusable
 * and binds the three routed commands at class level. A template element that raises one of these
 * commands therefore reaches the static handler with this control as sender. OnApplyTemplate reads
 * the window once to set IsMaximized and the visibility flags. It also subscribes to StateChanged
 * so IsMaximized keeps following the window afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WELTETIX.WPFCore
{
    public class WindowControlBox : Control
    {
        static WindowControlBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowControlBox), new FrameworkPropertyMetadata(typeof(WindowControlBox)));
            // Unfocusable, so the box itself never takes keyboard focus.
            UIElement.FocusableProperty.OverrideMetadata(typeof(WindowControlBox), new FrameworkPropertyMetadata(false));
            // Class bindings apply to every instance. A command routed up to this control runs the
            // handler, which finds the window through Window.GetWindow.
            CommandManager.RegisterClassCommandBinding(typeof(WindowControlBox), new CommandBinding(CmdCloseWindow, CloseWindow));
            CommandManager.RegisterClassCommandBinding(typeof(WindowControlBox), new CommandBinding(CmdToggleMaximizeWindow, ToggleMaximizeWindow));
            CommandManager.RegisterClassCommandBinding(typeof(WindowControlBox), new CommandBinding(CmdMinimizeWindow, MinimizeWindow));
        }


        public static readonly RoutedCommand CmdCloseWindow = new RoutedCommand("CloseWindow", typeof(WindowControlBox));
        public static readonly RoutedCommand CmdToggleMaximizeWindow = new RoutedCommand("ToggleMaximizeWindow", typeof(WindowControlBox));
        public static readonly RoutedCommand CmdMinimizeWindow = new RoutedCommand("MinimizeWindow", typeof(WindowControlBox));

        /// <summary>Identifies the IsMinimizeVisibleProperty read/write property.</summary>
        public static readonly DependencyProperty IsMinimizeVisibleProperty = DependencyProperty.Register("IsMinimizeVisible", typeof(Boolean), typeof(WindowControlBox), new FrameworkPropertyMetadata(true));

        /// <summary>Identifies the IsMaximizeVisibleProperty read/write property.</summary>
        public static readonly DependencyProperty IsMaximizeVisibleProperty = DependencyProperty.Register("IsMaximizeVisible", typeof(Boolean), typeof(WindowControlBox), new FrameworkPropertyMetadata(true));

        /// <summary>Identifies the IsMaximizedProperty read/write property.</summary>
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register("IsMaximized", typeof(Boolean), typeof(WindowControlBox), new FrameworkPropertyMetadata(false));

        /// <summary>Identifies the IgnoreResizeModeProperty read/write property.</summary>
        public static readonly DependencyProperty IgnoreResizeModeProperty = DependencyProperty.Register("IgnoreResizeMode", typeof(Boolean), typeof(WindowControlBox), new FrameworkPropertyMetadata(false));

        public Boolean IsMinimizeVisible
        {
            get { return (Boolean)GetValue(IsMinimizeVisibleProperty); }
            set { SetValue(IsMinimizeVisibleProperty, value); }
        }
        public Boolean IsMaximizeVisible
        {
            get { return (Boolean)GetValue(IsMaximizeVisibleProperty); }
            set { SetValue(IsMaximizeVisibleProperty, value); }
        }
        /// <summary>
        /// Follows the window's state rather than driving it; writing it does not maximize the
        /// window.
        /// </summary>
        public Boolean IsMaximized
        {
            get { return (Boolean)GetValue(IsMaximizedProperty); }
            set { SetValue(IsMaximizedProperty, value); }
        }
        /// <summary>
        /// Read only inside OnApplyTemplate, so it must be set before the template is applied for
        /// the visibility flags to keep their given values.
        /// </summary>
        public Boolean IgnoreResizeMode
        {
            get { return (Boolean)GetValue(IgnoreResizeModeProperty); }
            set { SetValue(IgnoreResizeModeProperty, value); }
        }

        /// <summary>
        /// Switches only between Maximized and Normal. A minimized window is left unchanged, and
        /// nothing happens outside a window.
        /// </summary>
        public void ToggleMaximize()
        {
            System.Windows.Window window = Window.GetWindow(this);
            if (window != null) {
                if (window.WindowState == WindowState.Maximized) {
                    window.WindowState = WindowState.Normal;
                } else if (window.WindowState == WindowState.Normal) {
                    window.WindowState = WindowState.Maximized;
                }
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // GetWindow returns null when the control is not yet in a window's tree, and then
            // nothing is synced or subscribed.
            System.Windows.Window window = Window.GetWindow(this);
            if (window != null) {
                IsMaximized = (window.WindowState == WindowState.Maximized);
                window.StateChanged += OnStateChanged;
                // Unless ignored, the window's ResizeMode decides: NoResize hides both buttons,
                // CanMinimize shows only minimize, and CanResize and CanResizeWithGrip show both.
                if (!IgnoreResizeMode) {
                    IsMinimizeVisible = (window.ResizeMode != ResizeMode.NoResize);
                    IsMaximizeVisible = (window.ResizeMode == ResizeMode.CanResize) || (window.ResizeMode == ResizeMode.CanResizeWithGrip);
                }
            }
        }

        /// <summary>
        /// Keeps IsMaximized in step with every maximize, restore and minimize, whatever triggered
        /// them.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            System.Windows.Window window = sender as System.Windows.Window;
            if (window != null) {
                IsMaximized = (window.WindowState == WindowState.Maximized);
            }
        }
        /// <summary>
        /// The sender is the WindowControlBox because the binding is registered for that class.
        /// </summary>
        public static void CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            WindowControlBox windowControl = (WindowControlBox) sender;
            System.Windows.Window window = Window.GetWindow(windowControl);
            if (window != null) {
                window.Close();
            }
        }

        public static void MinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            WindowControlBox windowControl = (WindowControlBox)sender;
            System.Windows.Window window = Window.GetWindow(windowControl);
            if (window != null) {
                window.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Delegates to ToggleMaximize so the command and direct calls behave alike.
        /// </summary>
        public static void ToggleMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            ((WindowControlBox)sender).ToggleMaximize();
        }
    }
}
