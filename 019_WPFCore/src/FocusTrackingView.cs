/*
 * Shows which element has logical focus, which element is its focus scope and which element has
 * keyboard focus, across all windows of the application. Each one is named by its type name in a
 * template text block and outlined with a FocusAdorner. Class handlers on Window feed focus events
 * into the FocusedElement, FocusScopeElement and KeyboardFocusedElement properties. Each
 * property's change callback moves its adorner from the old element to the new one and refreshes
 * its text. A keyboard focus change also refreshes the scope and the logical focus from
 * FocusManager. Setting IsFocusTrackingEnabled to false removes the adorners, blanks the texts and
 * stops new focus from being recorded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace WELTETIX.WPFCore
{
    public class FocusTrackingView : Control
    {
        #region private variables

        /// <summary>
        /// These hold the adorner currently placed on each tracked element, or null when none is
        /// attached. The change callbacks pass them by ref so attach and detach can replace them.
        /// </summary>
        private FocusAdorner m_FocusAdorner;
        private FocusAdorner m_FocusScopeAdorner;
        private FocusAdorner m_KeyboardFocusAdorner;

        /// <summary>
        /// Found in OnApplyTemplate. The template must supply all three before any Update text
        /// method runs, because those methods use these fields without a null check.
        /// </summary>
        private TextBlock m_TextFocus;
        private TextBlock m_TextFocusScope;
        private TextBlock m_TextKeyboardFocus;

        #endregion

        #region dependency properties

        public static readonly DependencyProperty IsFocusTrackingEnabledProperty;
        public static readonly DependencyProperty FocusedElementProperty;
        public static readonly DependencyProperty FocusScopeElementProperty;
        public static readonly DependencyProperty KeyboardFocusedElementProperty;

        #endregion

        static FocusTrackingView ()
        {
            // Tracking is on by default.
            IsFocusTrackingEnabledProperty = DependencyProperty.Register("IsFocusTrackingEnabled", typeof(bool), typeof(FocusTrackingView),
            new FrameworkPropertyMetadata(true, OnIsFocusTrackingEnabledChanged));

            FocusedElementProperty = DependencyProperty.Register("FocusedElement", typeof(DependencyObject), typeof(FocusTrackingView),
            new FrameworkPropertyMetadata(null, OnFocusedElementChanged));

            FocusScopeElementProperty = DependencyProperty.Register("FocusScopeElement", typeof(DependencyObject), typeof(FocusTrackingView),
            new UIPropertyMetadata(null, OnFocusScopeElementChanged));

            KeyboardFocusedElementProperty = DependencyProperty.Register("KeyboardFocusedElement", typeof(DependencyObject), typeof(FocusTrackingView),
            new FrameworkPropertyMetadata(null, OnKeyboardFocusedElementChanged));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FocusTrackingView),
            new FrameworkPropertyMetadata(typeof(FocusTrackingView)));
        }

        /// <summary>
        /// Builds a topmost, non-resizable window that sizes itself to a new view, then shows it
        /// and returns it. Nothing here closes it.
        /// </summary>
        public static Window CreateFocusTrackingWindow()
        {
            var focusTrackingWindow = new Window();
            focusTrackingWindow.Name = "FocusTrackingWindow";
            focusTrackingWindow.Title = "Focus Tracking";
            focusTrackingWindow.ResizeMode = ResizeMode.NoResize;
            focusTrackingWindow.WindowRestoreMode = WindowRestoreMode.Location;
            focusTrackingWindow.SizeToContent = SizeToContent.WidthAndHeight;
            focusTrackingWindow.Topmost = true;
            focusTrackingWindow.Content = new FocusTrackingView();
            focusTrackingWindow.Show();
            return focusTrackingWindow;
        }

        public FocusTrackingView()
        {
            // Class handlers run for focus events routed through any Window, including windows
            // created later, not only the window that holds this view.
            EventManager.RegisterClassHandler(typeof(Window), FocusManager.GotFocusEvent, new RoutedEventHandler(OnFocusManagerGotFocus));
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.GotKeyboardFocusEvent, new RoutedEventHandler(OnKeyboardGotKeyboardFocus));
        }

        public bool IsFocusTrackingEnabled
        {
            get { return (bool)GetValue(IsFocusTrackingEnabledProperty); }
            set { SetValue(IsFocusTrackingEnabledProperty, value); }
        }

        public DependencyObject FocusedElement
        {
            get { return (DependencyObject)GetValue(FocusedElementProperty); }
            set { SetValue(FocusedElementProperty, value); }
        }

        public DependencyObject FocusScopeElement
        {
            get { return (DependencyObject)GetValue(FocusScopeElementProperty); }
            set { SetValue(FocusScopeElementProperty, value); }
        }

        public DependencyObject KeyboardFocusedElement
        {
            get { return (DependencyObject)GetValue(KeyboardFocusedElementProperty); }
            set { SetValue(KeyboardFocusedElementProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_TextFocus = GetTemplateChild("PART_TextFocus") as TextBlock;
            m_TextFocusScope = GetTemplateChild("PART_TextFocusScope") as TextBlock;
            m_TextKeyboardFocus = GetTemplateChild("PART_TextKeyboardFocus") as TextBlock;
        }

        #region private methods

        private void OnFocusManagerGotFocus(object sender, RoutedEventArgs e)
        {
            var element = e.OriginalSource as DependencyObject;
            // Focus that moves into the tracking view itself is not recorded, so clicking the view
            // does not replace what it shows. FindParent is used to detect elements inside the
            // view.
            if ((element != null) && ((element == this) || (VisualTree.FindParent<FocusTrackingView>(element) != null)))
                return; // Ignore if element is this View or our view is its parent

            if (IsFocusTrackingEnabled)
            {
                FocusedElement = element;

                if (element != null)
                {
                    FocusScopeElement = FocusManager.GetFocusScope(element);
                }
                else
                {
                    // A null source, or one that is not a DependencyObject, clears both the
                    // focused element and its scope.
                    FocusScopeElement = null;
                }
            }
        }
        private void OnKeyboardGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // This reads Keyboard.FocusedElement rather than the event source, so it records
            // whatever holds keyboard focus when the handler runs.
            var element = Keyboard.FocusedElement as DependencyObject;
            if ((element != null) && ((element == this) || (VisualTree.FindParent<FocusTrackingView>(element) != null)))
                return; // Ignore if element is this View or our view is its parent

            if (IsFocusTrackingEnabled)
            {
                KeyboardFocusedElement = element;
            }
        }

        private static void OnIsFocusTrackingEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var focusTrackingView = (FocusTrackingView)d;

            if ((bool)e.NewValue)
            {
                // Re-enabling adorns the elements that were last recorded, because the properties
                // keep their values while tracking is off.
                focusTrackingView.FocusAdornerAttach(focusTrackingView.FocusedElement as UIElement, ref focusTrackingView.m_FocusAdorner, FocusAdornerType.Focus);
                focusTrackingView.FocusAdornerAttach(focusTrackingView.FocusScopeElement as UIElement, ref focusTrackingView.m_FocusScopeAdorner, FocusAdornerType.FocusScope);
                focusTrackingView.FocusAdornerAttach(focusTrackingView.KeyboardFocusedElement as UIElement, ref focusTrackingView.m_KeyboardFocusAdorner, FocusAdornerType.KeyboardFocus);
            }
            else
            {
                // Disabling removes the adorners but leaves the element properties as they are.
                focusTrackingView.FocusAdornerDetach(focusTrackingView.FocusedElement as UIElement, ref focusTrackingView.m_FocusAdorner);
                focusTrackingView.FocusAdornerDetach(focusTrackingView.FocusScopeElement as UIElement, ref focusTrackingView.m_FocusScopeAdorner);
                focusTrackingView.FocusAdornerDetach(focusTrackingView.KeyboardFocusedElement as UIElement, ref focusTrackingView.m_KeyboardFocusAdorner);
            }

            // The texts are refreshed in both cases; when tracking is disabled they become empty.
            focusTrackingView.UpdateFocusText();
            focusTrackingView.UpdateFocusScopeText();
            focusTrackingView.UpdateKeyboardFocusText();
        }

        private static void OnFocusedElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var focusTrackingView = (FocusTrackingView)d;

            if (focusTrackingView.IsFocusTrackingEnabled)
            {
                // Detach must run before attach. Attach overwrites m_FocusAdorner, so the other
                // order would lose the old adorner and leave it on its layer. The two callbacks
                // below follow the same order.
                focusTrackingView.FocusAdornerDetach(e.OldValue as UIElement, ref focusTrackingView.m_FocusAdorner);
                focusTrackingView.FocusAdornerAttach(e.NewValue as UIElement, ref focusTrackingView.m_FocusAdorner, FocusAdornerType.Focus);
                focusTrackingView.UpdateFocusText();
            }
        }

        private static void OnFocusScopeElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var focusTrackingView = (FocusTrackingView)d;

            if (focusTrackingView.IsFocusTrackingEnabled)
            {
                focusTrackingView.FocusAdornerDetach(e.OldValue as UIElement, ref focusTrackingView.m_FocusScopeAdorner);
                focusTrackingView.FocusAdornerAttach(e.NewValue as UIElement, ref focusTrackingView.m_FocusScopeAdorner, FocusAdornerType.FocusScope);
                focusTrackingView.UpdateFocusScopeText();
            }
        }

        private static void OnKeyboardFocusedElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var focusTrackingView = (FocusTrackingView)d;

            if (focusTrackingView.IsFocusTrackingEnabled)
            {
                focusTrackingView.FocusAdornerDetach(e.OldValue as UIElement,  ref focusTrackingView.m_KeyboardFocusAdorner);
                focusTrackingView.FocusAdornerAttach(e.NewValue as UIElement, ref focusTrackingView.m_KeyboardFocusAdorner, FocusAdornerType.KeyboardFocus);
                focusTrackingView.UpdateKeyboardFocusText();

                // Keyboard focus also refreshes logical focus. The new element's focus scope is
                // recorded, and that scope's focused element becomes FocusedElement. Each
                // assignment runs its own change callback when the value differs, and that
                // callback moves the matching adorner.
                var element = e.NewValue as DependencyObject;
                if (element != null)
                {
                    var focusScope = FocusManager.GetFocusScope(element);
                    focusTrackingView.FocusScopeElement = focusScope;
                    if (focusScope != null)
                    {
                        // If the scope has no focused element, or that element is not a
                        // DependencyObject, FocusedElement becomes null.
                        focusTrackingView.FocusedElement = FocusManager.GetFocusedElement(focusScope) as DependencyObject;
                    }
                }
            }
        }

        private void UpdateFocusText()
        {
            if (IsFocusTrackingEnabled)
            {
                var focusedElement = FocusedElement;
                // Shows the runtime type name, e.g. "TextBox", or "<Null>" when nothing is
                // recorded.
                m_TextFocus.Text = (focusedElement != null) ? string.Format("{0}", focusedElement.GetType().Name) : "<Null>";
            }
            else
            {
                m_TextFocus.Text = "";
            }
        }

        private void UpdateFocusScopeText()
        {
            if (IsFocusTrackingEnabled)
            {
                var focusScopeElement = FocusScopeElement;
                m_TextFocusScope.Text = (focusScopeElement != null) ? string.Format("{0}", focusScopeElement.GetType().Name) : "<Null>";
            }
            else
            {
                m_TextFocusScope.Text = "";
            }
        }

        private void UpdateKeyboardFocusText()
        {
            if (IsFocusTrackingEnabled)
            {
                var focusedElement = KeyboardFocusedElement;
                m_TextKeyboardFocus.Text = (focusedElement != null) ? string.Format("{0}", focusedElement.GetType().Name) : "<Null>";
            }
            else
            {
                m_TextKeyboardFocus.Text = "";
            }
        }

        /// <summary>
        /// A new adorner is created and stored in the ref field only when the element has an
        /// adorner layer. Otherwise the field keeps its value, which the change callbacks have just
        /// cleared through detach.
        /// </summary>
        private void FocusAdornerAttach(UIElement element, ref FocusAdorner adorner, FocusAdornerType  type)
        {
            if (element != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(element);
                if (layer != null)
                {
                    adorner = new FocusAdorner(element, type);
                    layer.Add(adorner);
                }
            }
        }

        private void FocusAdornerDetach(UIElement element, ref FocusAdorner adorner)
        {
            // Does nothing when no adorner is stored.
            if (adorner != null)
            {
                // When the element is null or has no layer, the adorner is not removed from any
                // layer, but the field is still cleared below.
                if (element != null)
                {
                    var layer = AdornerLayer.GetAdornerLayer(element);
                    if (layer != null)
                    {
                        layer.Remove(adorner);
                    }
                }

                adorner = null;
            }
        }

        #endregion
    }
}
