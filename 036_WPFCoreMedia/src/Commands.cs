using System.Windows;
using System.Windows.Input;

namespace WELTETIX.WPFCoreMedia
{
    /// <summary>
    /// Basic commands, e.g. for opening files, changing fullscreen mode, etc.
    /// </summary>
    public abstract class Commands
    {
        /// <summary>
        /// The command for toggling fullscreen mode.
        /// </summary>
        /// <remarks>
        /// In order to use this command, the CommandBinding has to be initialized for the window:
        /// 
        /// myWindow.CommandBindings.Add(new CommandBinding(CmdToggleFullscreen, ExecuteToggleFullscreen, CanExecuteFullscreen));
        /// </remarks>
        public static RoutedCommand CmdToggleFullscreen = new RoutedCommand();

        /// <summary>
        /// Applies to all frameworks.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void CanExecuteFullscreen(object sender, CanExecuteRoutedEventArgs e)
        {
            // The window is found from the element the binding is on, so one handler serves every
            // window.
            Window guiParameter = Window.GetWindow(sender as DependencyObject);
            // The command is disabled when the sender has no host window or the window is
            // minimized.
            e.CanExecute = guiParameter != null && guiParameter.WindowState != WindowState.Minimized;
        }

        /// <summary>
        /// Applies to all frameworks.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ExecuteToggleFullscreen(object sender, ExecutedRoutedEventArgs e)
        {
            Window guiParameter = Window.GetWindow(sender as DependencyObject);
            if (guiParameter != null)
            {
                // Only Maximized and Normal swap with each other. A minimized window is left
                // alone, which matches the CanExecute rule.
                if (guiParameter.WindowState == WindowState.Maximized)
                {
                    guiParameter.WindowState = WindowState.Normal;
                }
                else if (guiParameter.WindowState == WindowState.Normal)
                {
                    guiParameter.WindowState = WindowState.Maximized;
                }
            }
        }

        /// <summary>
        /// The command for setting fullscreen mode.
        /// </summary>
        public static RoutedCommand CmdSetFullscreen = new RoutedCommand();

        /// <summary>
        /// Applies to all frameworks.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ExecuteSetFullscreen(object sender, ExecutedRoutedEventArgs e)
        {
            Window guiParameter = Window.GetWindow(sender as DependencyObject);
            if (guiParameter != null && e.Parameter != null)
            {
                // The parameter must be a boxed bool: true maximizes and false restores to Normal,
                // whatever the current state. A null parameter leaves the window unchanged.
                guiParameter.WindowState = (bool)e.Parameter ? WindowState.Maximized : WindowState.Normal;
            }
        }
    }
}
