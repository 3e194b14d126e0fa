/*
 * Bridges a WPF element to a Windows Forms NotifyIcon. Dependency property callbacks push each new
 * icon and tooltip onto the NotifyIcon, and a right mouse-up opens the element's WPF ContextMenu
 * at the cursor. The NotifyIcon is visible only while an icon could be loaded. It is disposed when
 * the application exits so that it leaves the notification area.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Resources;

namespace WELTETIX.WPFCore.TaskbarNotification
{
    /// <summary>An icon in the notification area (a Windows Forms NotifyIcon) with IconSource (an .ico resource or file),
    /// ToolTipText and the ContextMenu opened by a right click; declared as a resource and bound to its DataContext.</summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(TaskbarIcon), new FrameworkPropertyMetadata(null, OnIconSourceChanged));
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(string), typeof(TaskbarIcon), new FrameworkPropertyMetadata(null, OnToolTipTextChanged));

        /// <summary>
        /// Owned by this element and disposed with it, on Application.Exit or on an explicit
        /// Dispose.
        /// </summary>
        private readonly System.Windows.Forms.NotifyIcon m_NotifyIcon = new System.Windows.Forms.NotifyIcon();

        public TaskbarIcon()
        {
            m_NotifyIcon.MouseUp += OnMouseUp;
            // Without a running Application no exit hook is set, and the icon stays until Dispose
            // is called.
            if (System.Windows.Application.Current != null) System.Windows.Application.Current.Exit += delegate { Dispose(); };
        }

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        public void Dispose()
        {
            m_NotifyIcon.Visible = false;
            m_NotifyIcon.Dispose();
        }

        private static void OnIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = (TaskbarIcon)d;
            var source = e.NewValue as ImageSource;
            System.Drawing.Icon old = icon.m_NotifyIcon.Icon;
            // The icon is loaded from the source's string form; a source whose string is neither a
            // loadable resource URI nor an existing file gives no icon.
            icon.m_NotifyIcon.Icon = source != null ? LoadIcon(source.ToString()) : null;
            // A null or unloadable IconSource therefore hides the icon.
            icon.m_NotifyIcon.Visible = icon.m_NotifyIcon.Icon != null;
            // The old icon is disposed only after the NotifyIcon holds its replacement.
            if (old != null) old.Dispose();
        }

        private static void OnToolTipTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string text = (string)e.NewValue ?? "";
            ((TaskbarIcon)d).m_NotifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text; // the shell's limit
        }

        /// <returns>The icon at a pack URI or file path, or null.</returns>
        private static System.Drawing.Icon LoadIcon(string uri)
        {
            try
            {
                // First tries an application or pack resource; if GetResourceStream throws or
                // returns null, the file path below is tried instead.
                StreamResourceInfo info = System.Windows.Application.GetResourceStream(new Uri(uri, UriKind.RelativeOrAbsolute));
                if (info != null) using (Stream s = info.Stream) return new System.Drawing.Icon(s);
            }
            catch (Exception) { }
            // A path to an existing file is read from disk; anything else yields null.
            return File.Exists(uri) ? new System.Drawing.Icon(uri) : null;
        }

        private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right || ContextMenu == null) return;
            // Copied at each opening so that bindings inside the menu resolve against the icon's
            // DataContext.
            ContextMenu.DataContext = DataContext;
            ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
        }
    }
}
