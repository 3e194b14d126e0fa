using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Represents a window caption (title bar) which can be customized. To actually use it, add the control 
    /// without any style to the content of an instance of the <see cref="Window"/> class.
    /// </summary>
    [TemplatePart(Name = "PART_WindowControlBox", Type = typeof(WindowControlBox))]
    public class WindowCaption : ContentControl
    {
        public static readonly DependencyProperty ApplicationIconProperty;

        /// <summary>
        /// Identifies the CornerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius",
            typeof(CornerRadius), typeof(WindowCaption), new FrameworkPropertyMetadata(new CornerRadius(0)));

        private static ImageSource s_AppIcon;

        private WindowControlBox m_WindowControlBox;

        static WindowCaption()
        {
            // Tell the runtime that we want to take on the task of styling ourselves...
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCaption),
                new FrameworkPropertyMetadata(typeof(WindowCaption)));

            // We don't want to receive focus...
            UIElement.FocusableProperty.OverrideMetadata(typeof(WindowCaption), new FrameworkPropertyMetadata(false));

            // We want to be a focus scope...
            FocusManager.IsFocusScopeProperty.OverrideMetadata(typeof(WindowCaption),
                new FrameworkPropertyMetadata(true));

            // Loading the icon can fail, for example when the application has no App.ico resource.
            // Catching every exception keeps the static constructor from throwing, which would
            // make the type unusable; s_AppIcon then stays null.
            try
            {
                s_AppIcon = BitmapFrame.Create(new Uri("pack://application:,,,/App.ico", UriKind.RelativeOrAbsolute));
            }
            catch { }
        }

        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets the application icon.
        /// </summary>
        public ImageSource ApplicationIcon
        {
            // Shared by all instances and null when the icon could not be loaded. It is a plain
            // property, so bindings get no change notification.
            get { return s_AppIcon; }
        }

        /// <summary>
        /// Gets the window control box.
        /// </summary>
        public WindowControlBox WindowControlBox
        {
            get { return m_WindowControlBox; }
        }

        /// <summary>
        /// Is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Null when the template has no such part or it is of another type, so every use must
            // check for null.
            m_WindowControlBox = GetTemplateChild("PART_WindowControlBox") as WindowControlBox;
        }

        /// <summary>
        /// Occurs when the left mouse button has been pressed.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            var window = Window.GetWindow(this) as Window;
            // DragMove is only called when DragResize returns false. DragMove needs the left
            // button to be down, which holds inside this handler.
            if(window != null && !window.DragResize())
            {
                window.DragMove();
            }
        }

        /// <summary>
        /// Occurs when the left mouse button or the right mouse button is pressed and released twice.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // A double click only maximizes when the maximize button is shown, so it follows the
            // same ResizeMode rules as the control box.
            if(m_WindowControlBox != null && m_WindowControlBox.IsMaximizeVisible)
            {
                m_WindowControlBox.ToggleMaximize();
            }

            e.Handled = true; // Eat up to make the parent window doesn't maximize twice
        }
    }
}
