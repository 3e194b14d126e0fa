/*
 * Static helpers for WPF code: a cached design-mode check, a default-value test for dependency
 * properties, one-call creation of a Binding, dispatcher queuing from an argument array, and
 * lookups of the focused or active window. The only state kept is the cached design-mode flag,
 * which is filled on its first read.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Help class for common control stuff.
    /// </summary>
    public static class ControlHelper
    {
        /// <summary>
        /// Null until IsInDesignMode is first read, then holds that result for the rest of the
        /// process, so later changes are not seen.
        /// </summary>
        private static Nullable<Boolean> s_IsInDesignMode;

        // Helper methods

        /// <summary>
        /// Gets if we are in design mode.
        /// </summary>
        public static Boolean IsInDesignMode
        {
            get
            {
                if (s_IsInDesignMode == null)
                {
                    // Reads the default value that the IsInDesignMode metadata carries for
                    // FrameworkElement, so no element instance is needed to answer.
                    DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement));

                    s_IsInDesignMode = (Boolean)dpd.Metadata.DefaultValue;
                }
                return s_IsInDesignMode.Value;
            }
        }

        /// <summary>
        /// Determines if the property used the default value.
        /// </summary>
        public static Boolean HasDefaultValue(DependencyProperty dp, DependencyObject d, FrameworkElement fe, FrameworkContentElement fce)
        {
            // Metadata is looked up for the concrete type of d, so a default overridden by a
            // subclass is the one compared.
            PropertyMetadata pm1 = dp.GetMetadata(d);
            return d.GetValue(dp) == pm1.DefaultValue;
        }

        public static BindingExpressionBase SetBinding(Object source, String sourceProperty, DependencyObject target, DependencyProperty targetProperty)
        {
            // BindingMode.Default lets the target property's metadata decide the binding
            // direction.
            return SetBinding(source, sourceProperty, target, targetProperty, BindingMode.Default);
        }
        public static BindingExpressionBase SetBinding(Object source, String sourceProperty, DependencyObject target, DependencyProperty targetProperty, BindingMode mode)
        {
            Binding b = new Binding();
            b.Source = source;
            b.Path = new PropertyPath(sourceProperty);
            b.Mode = mode;

            // Replaces any binding already on the target property and returns the new expression.
            return BindingOperations.SetBinding(target, targetProperty, b);
        }

        /// <summary>
        /// Little help method to quickly write DispatcherObject.BeginInvokeMethods with multiple arguments.
        /// Avoids ambigouos calls.
        /// </summary>
        public static void DispatchForV30(Dispatcher dispatcher, DispatcherPriority priority, Delegate method, Object[] args)
        {
            // BeginInvoke takes the first argument on its own and the rest as an array, so the
            // array is split: for example {a, b, c} is queued as a plus {b, c}. A null or empty
            // array queues the delegate with no arguments.
            if (args == null || args.Length == 0)
            {
                dispatcher.BeginInvoke(priority, method);
                return;
            }
            if (args.Length == 1)
            {
                dispatcher.BeginInvoke(priority, method, args[0]);
                return;
            }
            Object[] args2 = new Object[args.Length - 1];
            for (Int32 i = 1; i < args.Length; i++)
            {
                args2[i - 1] = args[i]; 
            }
            dispatcher.BeginInvoke(priority, method, args[0], args2);
        }

        public static System.Windows.Window GetWindowForFocusedElement()
        {
            DependencyObject d = Keyboard.FocusedElement as DependencyObject;
            // No focused element, or one that is not a DependencyObject, gives null.
            if (d != null)
            {
                return Window.GetWindow(d);
            }
            return null;
        }

        /// <summary>
        /// Gets any active window from the current application.
        /// </summary>
        public static System.Windows.Window GetActiveApplicationWindow()
        {
            System.Windows.Application application = Application.Current;
            if (application != null)
            {
                foreach (System.Windows.Window window in application.Windows)
                {
                    // Returns the first active window in the application's window list; null when
                    // there is no Application object or no window is active.
                    if (window.IsActive) return window;
                }
            }
            return null;
        }
    }
}
