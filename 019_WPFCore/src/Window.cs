/*
 * Gives WPF windows an optional custom chrome: with a non-system style it replaces the Win32
 * window style, clips the window to a rounded region and does its own edge hit testing, cursor
 * choice and drag-resizing. OnSourceInitialized is the point where the handle becomes known, so
 * restoring saved placement, applying Bounds, hooking WinProc and building the region all start
 * there. The Bounds dependency property is the shared channel for geometry: setting or animating
 * it moves the native window through SetWindowPos, and the storyboard Completed handlers copy the
 * final size back into Width and Height. Placement is saved to an ISettings store on closing and
 * read back before the window is first shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Collections;
using System.Windows.Threading;
using System.Windows.Markup;
using WELTETIX.Misc.Util;
using WELTETIX.WPFCore;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// The caption part is looked up by this name in OnApplyTemplate; a template without it leaves
    /// WindowCaption null.
    /// </summary>
    [TemplatePart(Name="PART_WindowCaption", Type=typeof(WindowCaption))]
    public class Window : System.Windows.Window
    {
        /// <summary>
        /// SWP_NOZORDER | SWP_NOACTIVATE gives 0x0014, the flag value SetBounds passes, so the
        /// window moves and resizes without changing Z order or activation; the WM_ and SC_ codes
        /// are the messages WinProc and DragResize handle.
        /// </summary>
        const int SWP_NOSIZE = 0x0001;
        const int SWP_NOMOVE = 0x0002;
        const int SWP_NOZORDER = 0x0004;
        const int SWP_NOACTIVATE = 0x0010;
        const int WM_EXITSIZEMOVE = 0x0232;
        const int WM_SIZING = 0x0214;
        const int WM_SYSCOMMAND = 0x0112;
        const int WM_LBUTTONUP = 0x0202;
        const int SC_MONITORPOWER = 0xF170;
        const int SC_SCREENSAVE = 0xF140;

        /// <summary>
        /// Default copied into ForceWindowStyleSystem by each constructor, so changing it affects
        /// only windows created afterwards.
        /// </summary>
        static bool s_ForceSystemWindow = false;
        /// <summary>
        /// Sequential layout matches the Win32 RECT so WinProc can marshal the WM_SIZING lParam
        /// into and out of it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
        /// <summary>
        /// Win32 and GDI imports: window-region and path calls serve UpdateWindowRegion,
        /// SendMessage drives DragResize and SetWindowPos drives SetBounds.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);
        [DllImport("User32.DLL")]
        public static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("USER32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hDC);
        [DllImport("User32.dll")]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool redraw);
        [DllImport("GDI32.dll")]
        public static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);
        [DllImport("GDI32.dll")]
        public static extern IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse);
        [DllImport("GDI32.dll")]
        public static extern bool BeginPath(IntPtr hDC);
        [DllImport("GDI32.dll")]
        public static extern bool EndPath(IntPtr hDC);
        [DllImport("GDI32.dll")]
        static extern bool AngleArc(IntPtr hdc, int X, int Y, int dwRadius, float eStartAngle, float eSweepAngle);
        [DllImport("GDI32.dll")]
        static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);
        [DllImport("GDI32.dll")]
        static extern IntPtr PathToRegion(IntPtr hdc);
        [DllImport("user32")]
        static extern int SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        /// <summary>
        /// Read by WinProc on every WM_SYSCOMMAND, so toggling it takes effect without reinstalling
        /// the hook.
        /// </summary>
        public static readonly DependencyProperty DisableScreenSaverProperty =
            DependencyProperty.Register("DisableScreenSaver", typeof(bool), typeof(Window), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets/sets screensaver and monitor shutdown disabling
        /// </summary>
        [Category("Behavior")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DisableScreenSaver 
        { 
            get
            {
                return (bool)GetValue(DisableScreenSaverProperty);
            }
            set
            {
                SetValue(DisableScreenSaverProperty, value);
            }
        }
        /// <summary>
        /// AffectsMeasure and AffectsArrange are needed because MeasureOverride and ArrangeOverride
        /// choose their path from this value.
        /// </summary>
        public static readonly DependencyProperty CustomWindowStyleProperty =
            DependencyProperty.Register("CustomWindowStyle", typeof(CustomWindowStyle), typeof(Window),
            new FrameworkPropertyMetadata(CustomWindowStyle.System, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Only the constructor writes this through the private key, so from outside it is a
        /// snapshot of ForceSystemWindow at creation time.
        /// </summary>
        private static readonly DependencyPropertyKey ForceWindowStyleSystemPropertyKey =
            DependencyProperty.RegisterReadOnly("ForceWindowStyleSystem", typeof(bool), typeof(Window), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ForceWindowStyleSystemProperty = ForceWindowStyleSystemPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets/sets whether windows created afterwards are forced to use the system chrome
		/// </summary>
		/// <remarks>
        /// Set it into true in top level application design to prevent custom windowing appearance in designer.
		/// </remarks>
        public static bool ForceSystemWindow
        {
            get
            {
                return s_ForceSystemWindow;
            }
            set
            {
                s_ForceSystemWindow = value;
            }
        }
        /// <summary>
        /// Outline in logical units, rebuilt by UpdateWindowRegion and hit tested by
        /// GetResizeAction; null until the first region update.
        /// </summary>
        WindowCaption m_WindowCaption;
        WindowRestoreMode m_WindowRestoreMode;
        Geometry m_ResizeGeometry;
        /// <summary>
        /// Handle and source are filled in OnSourceInitialized; SetBounds may also fill the source
        /// earlier through PresentationSource.
        /// </summary>
        IntPtr m_Handle;
        HwndSource m_HwndSource;
        /// <summary>
        /// True while all four corner radii are equal, which lets UpdateWindowRegion use
        /// CreateRoundRectRgn instead of a drawn GDI path; it starts true to match the default
        /// radius of 0.
        /// </summary>
        bool m_UniformCornerRadius = true;
        bool m_NoClipOnMaximized;
        /// <summary>
        /// StrokeContains with an 8-unit pen accepts points about 4 units on either side of the
        /// outline, which sets the grab band for resizing.
        /// </summary>
        Pen m_ResizePen = new Pen(Brushes.Black, 8);
        /// <summary>
        /// Smallest square, in logical units, treated as a corner zone, so corners stay grabbable
        /// even with a radius of 0.
        /// </summary>
        int m_MinCornerResizeSize = 8;
        /// <summary>
        /// Gets/sets window restore data policy
        /// </summary>
        [Category("Behavior")]
        public WindowRestoreMode WindowRestoreMode
        {
            get
            {
                return m_WindowRestoreMode;
            }
            set
            {
                m_WindowRestoreMode = value;
            }
        }
		/// <summary>
		/// Gets/sets the style of the window caption. 
		/// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Appearance")]
        public CustomWindowStyle CustomWindowStyle
        {
            get { return (CustomWindowStyle)GetValue(CustomWindowStyleProperty); }
            set { SetValue(CustomWindowStyleProperty, value); }
        }
        /// <summary>
        /// Gets indication whether the system chrome is forced on.
        /// </summary>
        /// <remarks>See ForceSystemWindow</remarks>
        public bool ForceWindowStyleSystem
        {
            get
            {
                return (bool)GetValue(ForceWindowStyleSystemProperty);
            }
            private set
            {
                SetValue(ForceWindowStyleSystemPropertyKey, value);
            }
        }
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Window),
            new FrameworkPropertyMetadata(new CornerRadius(0.0), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(OnCornerRadiusChanged)));
        /// <summary>
        /// Gets/sets window corner radii
        /// </summary>
        [Category("Appearance"), Description("Sets the corner radius.")]
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
		/// <summary>
		/// Prevents clipping window corners when it is maximized 
		/// </summary>
        [Category("Behavior")]
        public bool NoClipOnMaximized
        {
            get
            {
                return m_NoClipOnMaximized;
            }
            set
            {
                // The region is rebuilt only on an actual change, avoiding needless SetWindowRgn
                // calls.
                if (m_NoClipOnMaximized != value)
                {
                    m_NoClipOnMaximized = value;
                    UpdateWindowRegion();
                }
            }
        }
        /// <summary>
        /// Checked in OnMouseLeftButtonDown only after a resize grab has been ruled out.
        /// </summary>
        public static readonly DependencyProperty IsDragMoveEnabledProperty =
            DependencyProperty.Register("IsDragMoveEnabled", typeof(bool), typeof(Window), new UIPropertyMetadata(true));
        [Category("Behavior")]
        public bool IsDragMoveEnabled
        {
            get { return (bool)GetValue(IsDragMoveEnabledProperty); }
            set { SetValue(IsDragMoveEnabledProperty, value); }
        }

        /// <summary>
        /// Read once in OnSourceInitialized to center the window over this element; later changes
        /// have no effect.
        /// </summary>
        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(Window), new UIPropertyMetadata(null));
        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }
        /// <summary>
        /// Only PlacementMode.Center is handled; any other value makes OnSourceInitialized throw.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(Window), new UIPropertyMetadata(PlacementMode.Center));
        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }
        /// <summary>
        /// Animation target for every storyboard here; each change goes through OnBoundsChanged to
        /// SetBounds, which ignores Rect.Empty, so the empty default leaves the window where WPF
        /// put it.
        /// </summary>
        public static readonly DependencyProperty BoundsProperty =
            DependencyProperty.Register("Bounds", typeof(Rect), typeof(Window),
            new FrameworkPropertyMetadata(Rect.Empty, OnBoundsChanged));

        public Rect Bounds
        {
            get { return (Rect)GetValue(BoundsProperty); }
            set { SetValue(BoundsProperty, value); }
        }
        /// <summary>
        /// Durations for the RectAnimations built by AnimateIn, AnimateOut and AnimateTo
        /// respectively.
        /// </summary>
        public static readonly DependencyProperty ShowDurationProperty =
            DependencyProperty.Register("ShowDuration", typeof(TimeSpan), typeof(Window),
			new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));
        public TimeSpan ShowDuration
        {
            get { return (TimeSpan)GetValue(ShowDurationProperty); }
            set { SetValue(ShowDurationProperty, value); }
        }
        public static readonly DependencyProperty HideDurationProperty =
            DependencyProperty.Register("HideDuration", typeof(TimeSpan), typeof(Window),
			new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));
        public TimeSpan HideDuration
        {
            get { return (TimeSpan)GetValue(HideDurationProperty); }
            set { SetValue(HideDurationProperty, value); }
        }
        public static readonly DependencyProperty AnimateToDurationProperty =
            DependencyProperty.Register("AnimateToDuration", typeof(TimeSpan), typeof(Window),
			new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));
        public TimeSpan AnimateToDuration
        {
            get { return (TimeSpan)GetValue(AnimateToDurationProperty); }
            set { SetValue(AnimateToDurationProperty, value); }
        }

        public static readonly DependencyProperty LinkedUIElementProperty =
            DependencyProperty.Register("LinkedUIElement", typeof(UIElement), typeof(Window), new FrameworkPropertyMetadata(null));
        public UIElement LinkedUIElement
        {
            get { return (UIElement)GetValue(LinkedUIElementProperty); }
            set { SetValue(LinkedUIElementProperty, value); }
        }

        /// <summary>
        /// Set true just before a storyboard begins and false in its Completed handler.
        /// </summary>
        private static readonly DependencyPropertyKey IsAnimatingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsAnimating", typeof(bool), typeof(Window), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsAnimatingProperty = IsAnimatingPropertyKey.DependencyProperty;
        public bool IsAnimating
        {
            get { return (bool)GetValue(IsAnimatingProperty); }
            private set { SetValue(IsAnimatingPropertyKey, value); }
        }

        static Window()
        {
			// This line is required to support non-generic theming
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(typeof(Window)));
        }
        /// <summary>
        /// A private NameScope with the window registered as "Window" lets the storyboards resolve
        /// Storyboard.SetTargetName(anim, "Window") when begun with Begin(this).
        /// </summary>
        public Window()
        {
            ForceWindowStyleSystem = ForceSystemWindow;
            NameScope.SetNameScope(this, new NameScope());
            RegisterName("Window", this);
        }
        public WindowCaption WindowCaption
        {
            get
            {
                return m_WindowCaption;
            }
        }
        /// <summary>
        /// Gets/sets size of content in the window.
        /// </summary>
        public Size ContentSize
        {
            get
            {
                FrameworkElement fe = Content as FrameworkElement;
                if (fe != null)
                    return new Size(fe.ActualWidth, fe.ActualHeight);
                else
                    return Size.Empty;
            }
            set
            {
                Size contentSize = ContentSize;
                if (contentSize != value)
                {
                    Width += value.Width - contentSize.Width;
                    Height += value.Height - contentSize.Height;
                }
            }
        }
        /// <summary>
        /// Gets the window frame thickness
        /// </summary>
        public Thickness WindowFrameThickness
        {
            // For system chrome this is the border width on every side plus the caption height on
            // top. Otherwise it is the gap between the window and its first logical child: a child
            // at (5,30) sized 290x265 in a 300x300 window gives (5,30,5,5).
            get
            {
                double borderWidth;
                if (IsWindowStyleSystem)
                {
                    borderWidth = SystemParameters.BorderWidth;
                    return new Thickness
                        (borderWidth, borderWidth + SystemParameters.CaptionHeight, borderWidth, borderWidth);
                }
                System.Collections.IEnumerator enumerator = LogicalChildren;
                if (enumerator.MoveNext())
                {
                    UIElement border = enumerator.Current as UIElement;
                    if (border != null)
                    {
                        Point p1 = border.TranslatePoint(new Point(0, 0), this);
                        Point p2 = border.TranslatePoint(new Point(border.RenderSize.Width, border.RenderSize.Height), this);
                        return new Thickness(p1.X, p1.Y, ActualWidth - p2.X, ActualHeight - p2.Y);
                    }
                }
                return new Thickness(0);
            }
        }
        /// <summary>
        /// Passing Rect.Empty to AnimateIn means no bounds animation is added, only Show and the
        /// completion bookkeeping.
        /// </summary>
        public void ShowAnimated()
        {
            AnimateIn(Rect.Empty, Rect.Empty);
        }
        public void ShowAnimated(Rect from, Rect to)
        {
            AnimateIn(from, to);
        }
        /// <summary>
        /// Hide and Close variants share AnimateOut; the bool decides whether Close follows Hide,
        /// and an empty target hides at once without a storyboard.
        /// </summary>
        public void HideAnimated()
        {
            AnimateOut(Rect.Empty, false);
        }
        public void HideAnimated(Rect to)
        {
            AnimateOut(to, false);
        }
        public void CloseAnimated()
        {
            AnimateOut(Rect.Empty, true);
        }
        public void CloseAnimated(Rect to)
        {
            AnimateOut(to, true);
        }
        /// <summary>
        /// Animates Bounds from the current Left, Top, Width and Height to the target; HoldEnd
        /// keeps Bounds at the target after completion so SyncBounds can copy its size into Width
        /// and Height.
        /// </summary>
        public virtual void AnimateTo(Rect to)
        {
            if (to == Rect.Empty)
                return;
            Storyboard storyboard = new Storyboard();
            storyboard.Completed += new EventHandler(OnAnimateToCompleted);

            RectAnimation anim = new RectAnimation();
            anim.From = new Rect(Left, Top, Width, Height);
            anim.To = to;
            anim.Duration = AnimateToDuration;
            anim.FillBehavior = FillBehavior.HoldEnd;
            Storyboard.SetTargetName(anim, "Window");
            Storyboard.SetTargetProperty(anim, new PropertyPath(BoundsProperty));
            storyboard.Children.Add(anim);
            

            IsAnimating = true;
            storyboard.Begin(this);
        }
        /// <summary>
        /// Starts a system resize when the left button is down over the custom border and reports
        /// whether it did, so the caller can skip drag-moving.
        /// </summary>
        internal bool DragResize()
        {
            if (!IsWindowStyleSystem && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                ResizeAction resizeAction = GetResizeAction();
                if (resizeAction != ResizeAction.None)
                {
                    DragResize(resizeAction);
                    return true;
                }
            }
            return false;
        }
        private static void OnCornerRadiusChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((Window)sender).OnCornerRadiusChanged(e);
        }
        /// <summary>
        /// Example: (10,10,10,10) keeps the uniform flag true and uses CreateRoundRectRgn, while
        /// (10,0,10,10) clears it and makes UpdateWindowRegion build the region from a GDI path.
        /// </summary>
        private void OnCornerRadiusChanged(DependencyPropertyChangedEventArgs e)
        {
            CornerRadius radius = (CornerRadius)e.NewValue;
            m_UniformCornerRadius = radius.TopLeft == radius.TopRight 
                && radius.TopLeft == radius.BottomLeft
                && radius.TopLeft == radius.BottomRight;
            UpdateWindowRegion();
        }
        /// <summary>
        /// Key per class and window name, e.g. class MainWindow named "Main" gives
        /// "MainWindow_Main_RestoreInfo"; unnamed windows are skipped by both callers because every
        /// unnamed window of a class would share one key.
        /// </summary>
        private string SettingsKey
        {
            get
            {
                return String.Format("{0}_{1}_RestoreInfo", GetType().Name, Name);
            }
        }
        /// <summary>
        /// True when forced at construction or when the style is System; every custom-chrome path
        /// returns early on it.
        /// </summary>
        private bool IsWindowStyleSystem
        {
            get
            {
                if (ForceWindowStyleSystem)
                    return true;
                return CustomWindowStyle == CustomWindowStyle.System;
            }
        }
        /// <summary>
        /// Saves RestoreBounds, the normal-state bounds even when maximized or minimized, together
        /// with the current state, when the window is named, restoring is enabled and an ISettings
        /// service is registered.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (WindowRestoreMode != WindowRestoreMode.NoRestore && !String.IsNullOrEmpty(Name))
            {
                ISettings settings = PublicInterface.Get<ISettings>();
                if (settings != null)
                {
                    WindowRestoreInfo info 
                        = new WindowRestoreInfo();
                    info.Bounds = RestoreBounds;
                    info.WindowState = WindowState;
                    settings.Set(SettingsKey, info);
                }
            }
            base.OnClosing(e);
        }
        /// <summary>
        /// Re-read on each template application so a replaced template updates the caption
        /// reference, or sets it to null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_WindowCaption = GetTemplateChild("PART_WindowCaption") as WindowCaption;
        }
        /// <summary>
        /// Only single clicks with no modifier keys are considered, and resizing takes precedence
        /// over dragging so the border does not move the window.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (DragResize())
                {
                    e.Handled = true;
                    return;
                }
                if (IsDragMoveEnabled && e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// The cursor is managed only for custom chrome, since the system frame sets its own; with
        /// the pointer away from the border it is reset to the arrow.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!IsWindowStyleSystem)
            {
                ResizeAction resizeAction = GetResizeAction();
                if (resizeAction != ResizeAction.None)
                {
                   
                    switch(resizeAction)
                    {
                        case ResizeAction.NorthWest:
                        case ResizeAction.SouthEast:
                            Cursor = Cursors.SizeNWSE;
                            break;
                        case ResizeAction.NorthEast:
                        case ResizeAction.SouthWest:
                            Cursor = Cursors.SizeNESW;
                            break;
                        case ResizeAction.North:
                        case ResizeAction.South:
                            Cursor = Cursors.SizeNS;
                            break;
                        case ResizeAction.West:
                        case ResizeAction.East:
                            Cursor = Cursors.SizeWE;
                            break;
                    }
                }
                else
                    Cursor = Cursors.Arrow;
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Rebuilds the region and hit-test outline on every size change; before the handle exists
        /// UpdateWindowRegion returns early.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateWindowRegion();
        }
        /// <summary>
        /// For custom chrome with SizeToContent, the window's desired size is exactly its first
        /// visual child's desired size, with no system frame added; 0x0 when there is no UIElement
        /// child.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            SizeToContent sizeToContent = SizeToContent;
            if (IsWindowStyleSystem || sizeToContent == SizeToContent.Manual)
                return base.MeasureOverride(availableSize);
            Size computedSize = new Size(0, 0);
            if (VisualChildrenCount > 0)
            {
                UIElement content = GetVisualChild(0) as UIElement;
                if (content != null)
                {
                    content.Measure(availableSize);
                    computedSize = content.DesiredSize;
                }
            }
            return computedSize;
        }
        /// <summary>
        /// Floors the size before arranging the content, e.g. 300.7x200.2 becomes 300x200, while
        /// the unrounded bounds are still returned.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (IsWindowStyleSystem || SizeToContent == SizeToContent.Manual)
                return base.ArrangeOverride(arrangeBounds);
            if (VisualChildrenCount > 0)
            {
                UIElement content = GetVisualChild(0) as UIElement;
                if (content != null)
                {
                    Size finalSize = new Size();
                    finalSize.Width = Math.Max(0, Math.Floor(arrangeBounds.Width));
                    finalSize.Height = Math.Max(0, Math.Floor(arrangeBounds.Height));
                    content.Arrange(new Rect(finalSize));
                }
            }
            return arrangeBounds;
        }
        /// <summary>
        /// Runs once the Win32 handle exists; the order matters because restore, placement and the
        /// style change need the handle, and UpdateWindowRegion needs m_HwndSource set just above
        /// it.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Restored placement comes first, so an explicit Bounds or PlacementTarget below
            // overrides it.
            RestoreWindow();
            // Reapplies Bounds because any value set before the handle existed could not reach
            // SetWindowPos.
            SetBounds(Bounds);
            //Place window over the element
            if (PlacementTarget != null)
            {
                // The target rectangle is taken in screen coordinates so the result can be
                // assigned to Left and Top.
                Rect placementRect = new Rect(PlacementTarget.PointToScreen(new Point(0, 0)), PlacementTarget.RenderSize);
                Rect objectRect = new Rect(RenderSize);
                switch (Placement)
                {
                    case PlacementMode.Center:
                        objectRect = VisualObjectAlign.CenterOverRect(objectRect, placementRect);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(Placement.ToString(), "This mode is not implemented yet");
                }
                if (objectRect != Rect.Empty)
                {
                    // Keeps a 10-unit margin as passed to MoveToScreenBounds when placing the
                    // centered rectangle.
                    Point p = VisualObjectAlign.MoveToScreenBounds(objectRect, new Thickness(10));
                    Left = p.X;
                    Top = p.Y;
                }
            }
            // The hook lets WinProc see WM_SIZING, WM_SYSCOMMAND and WM_EXITSIZEMOVE for both
            // chrome styles; only the steps below are custom-only.
            WindowInteropHelper wih = new WindowInteropHelper(this);
            m_Handle = wih.Handle;
            m_HwndSource = HwndSource.FromHwnd(m_Handle);
            if (m_HwndSource != null)
            {
                m_HwndSource.AddHook(new HwndSourceHook(WinProc));
            }
            if (IsWindowStyleSystem)
                return;
            // The whole GWL_STYLE is replaced, so caption and sizing-frame bits are dropped and
            // only clipping, the system menu and the boxes allowed by ResizeMode remain.
            uint dwStyle =
                (uint)(
                (uint)WindowStyles.WS_CLIPSIBLINGS
                | (uint)WindowStyles.WS_CLIPCHILDREN
                | (uint)WindowStyles.WS_SYSMENU
                );
            // Any mode but NoResize gets a minimize box; only CanResize and CanResizeWithGrip also
            // get a maximize box.
            if (ResizeMode != ResizeMode.NoResize)
            {
                dwStyle |= (uint)WindowStyles.WS_MINIMIZEBOX;
            }
            if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                dwStyle |= (uint)WindowStyles.WS_MAXIMIZEBOX;
            }
            SetWindowLong(m_Handle, (int)WindowLong.GWL_STYLE, (int)dwStyle);
            UpdateWindowRegion();
        }
        /// <summary>
        /// The edge code is added to SC_SIZE to start the system sizing loop for that edge.
        /// SendMessage returns after that loop ends, and the follow-up WM_LBUTTONUP then reaches
        /// the window itself.
        /// </summary>
        protected virtual void DragResize(ResizeAction resizeAction)
        {
            SendMessage(m_Handle, WM_SYSCOMMAND, (IntPtr)((int)SysCommands.SC_SIZE + (int)resizeAction), IntPtr.Zero);
            SendMessage(m_Handle, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }
        /// <summary>
        /// Values match the Win32 WMSZ edge codes used both with SC_SIZE and in WinProc's WM_SIZING
        /// switch (1 left, 2 right, 3 top, 6 bottom, 4 to 8 corners).
        /// </summary>
        protected enum ResizeAction : int
        {
            None = 0,
            North = 3,
            South = 6,
            East = 2,
            West = 1,
            NorthEast = 5,
            NorthWest = 4,
            SouthEast = 8,
            SouthWest = 7,
        }
        /// <summary>
        /// Called from WinProc on WM_EXITSIZEMOVE, once per finished move or resize.
        /// </summary>
        protected virtual void OnResized()
        { }
        /// <summary>
        /// Override to constrain live resizing: it receives the proposed logical size and whether
        /// height should follow width; returning Size.Empty leaves the drag rectangle unchanged.
        /// </summary>
        protected virtual Size OnResizing(Size size, bool bAdjustHeight)
        { return Size.Empty; }
        private static void OnBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Window)d).OnBoundsChanged(e);
        }
        /// <summary>
        /// Runs on every animation tick too, so each frame of a bounds animation moves the native
        /// window.
        /// </summary>
        void OnBoundsChanged(DependencyPropertyChangedEventArgs e)
        {
            SetBounds((Rect)e.NewValue);
        }

        /// <summary>
        /// All three completion handlers copy the final animated size into Width and Height so WPF
        /// layout agrees with the native window.
        /// </summary>
        protected virtual void OnAnimateToCompleted(object sender, EventArgs e)
        {
            IsAnimating = false;
            SyncBounds();
        }
        protected virtual void OnShowAnimationCompleted(object sender, EventArgs e)
        {
            IsAnimating = false;
            SyncBounds();
        }
        /// <summary>
        /// Hide comes after SyncBounds; Close is queued at background priority so it runs after the
        /// storyboard's completion processing rather than inside it.
        /// </summary>
        protected virtual void OnHideAnimationCompleted(object sender, EventArgs e)
        {
            IsAnimating = false;
            SyncBounds();
            Hide();
            if (m_CloseOnAnimationEnd)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new MethodNoParam(() => Close()));
            }
        }
        /// <summary>
        /// Set by AnimateOut and read when the hide storyboard completes, so a second AnimateOut
        /// before completion overwrites it.
        /// </summary>
        bool m_CloseOnAnimationEnd;
        /// <summary>
        /// With a target, the start rectangle falls back first to the current Bounds and then to
        /// Left, Top, Width and Height. Bounds is set to the start before Show, so the window
        /// appears at the start rectangle and then animates.
        /// </summary>
        protected virtual void AnimateIn(Rect from, Rect to)
        {
            Storyboard storyboard = new Storyboard();
            storyboard.Completed += new EventHandler(OnShowAnimationCompleted);
            if (to != Rect.Empty)
            {
                if (from == Rect.Empty)
                    from = Bounds;
                if (from == Rect.Empty)
                    from = new Rect(Left, Top, Width, Height);
                RectAnimation anim = new RectAnimation();
                anim.From = from;
                anim.To = to;
                anim.Duration = ShowDuration;
                anim.FillBehavior = FillBehavior.HoldEnd;
                Storyboard.SetTargetName(anim, "Window");
                Storyboard.SetTargetProperty(anim, new PropertyPath(BoundsProperty));
                storyboard.Children.Add(anim);
            }
            // When no target was given and from is Rect.Empty, SetBounds ignores this assignment.
            Bounds = from;
            Show();
            IsAnimating = true;
            storyboard.Begin(this);
        }
        /// <summary>
        /// Without a target there is nothing to animate, so the window hides and, if asked, closes
        /// at once without touching IsAnimating.
        /// </summary>
        private void AnimateOut(Rect to, bool bClose)
        {
            m_CloseOnAnimationEnd = bClose;
            Storyboard storyboard = new Storyboard();
            storyboard.Completed += new EventHandler(OnHideAnimationCompleted);
            if (to != Rect.Empty)
            {
                RectAnimation anim = new RectAnimation();
                anim.From = new Rect(Left, Top, Width, Height);
                anim.To = to;
                anim.Duration = HideDuration;
                anim.FillBehavior = FillBehavior.HoldEnd;
                Storyboard.SetTargetName(anim, "Window");
                Storyboard.SetTargetProperty(anim, new PropertyPath(BoundsProperty));
                storyboard.Children.Add(anim);
            }
            if (storyboard.Children.Count == 0)
            {
                Hide();
                if (bClose)
                {
                    Close();
                }
            }
            else
            {
                IsAnimating = true;
                storyboard.Begin(this);
            }
        }
        /// <summary>
        /// Reads the saved info and applies only the parts selected by the WindowRestoreMode flags:
        /// Location replaces X and Y, Size replaces Width and Height, State replaces WindowState.
        /// It is skipped in the designer.
        /// </summary>
        protected void RestoreWindow()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            WindowRestoreMode restoreMode
                = WindowRestoreMode;
            if (restoreMode != WindowRestoreMode.NoRestore && Name != null
                && !String.IsNullOrEmpty(Name))
            {
                ISettings settings = PublicInterface.Get<ISettings>();
                if (settings != null)
                {
                    object o = settings.Get(SettingsKey, (object)null);
                    if (o != null)
                    {
                        Rect bounds = new Rect(Left, Top, Width, Height);
                        WindowRestoreInfo info = (WindowRestoreInfo)o;
                        // Saved bounds that are empty leave the window, including its state,
                        // untouched.
                        if (!info.Bounds.IsEmpty)
                        {
                            if ((restoreMode & WindowRestoreMode.Location) != 0)
                            {
                                bounds.X = info.Bounds.Left;
                                bounds.Y = info.Bounds.Top;
                            }
                            if ((restoreMode & WindowRestoreMode.Size) != 0)
                            {
                                bounds.Width = info.Bounds.Width;
                                bounds.Height = info.Bounds.Height;
                            }
                            // The merged rectangle goes through FitToScreenBounds before being
                            // applied; the state is set after the bounds so the restored normal
                            // bounds are in place first.
                            bounds = VisualObjectAlign.FitToScreenBounds(bounds);
                            Left = bounds.X;
                            Top = bounds.Y;
                            Width = bounds.Width;
                            Height = bounds.Height;
                            if ((restoreMode & WindowRestoreMode.State) != 0)
                            {
                                WindowState = info.WindowState;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies only the size; Left and Top are not written back from Bounds.
        /// </summary>
        void SyncBounds()
        {
            Rect bounds = Bounds;
            if (bounds.IsEmpty)
                return;
            Width = bounds.Width;
            Height = bounds.Height;
        }
        /// <summary>
        /// Converts logical bounds to device pixels and moves and resizes the native window in one
        /// SetWindowPos call. Example at 144 DPI (scale 1.5): (100,100,400,300) becomes position
        /// 150,150 and size 600x450.
        /// </summary>
        void SetBounds(Rect bounds)
        {
            if (bounds.IsEmpty)
                return;
            // Before OnSourceInitialized the source may still be missing; then nothing happens and
            // OnSourceInitialized applies Bounds later.
            if (m_HwndSource == null)
                m_HwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (m_HwndSource != null)
            {
                Matrix m = m_HwndSource.CompositionTarget.TransformToDevice;
                Point p1 = bounds.Location;
                Point p2 = new Point(bounds.Width, bounds.Height);
                p1 = m.Transform(p1);
                p2 = m.Transform(p2);
                SetWindowPos(m_HwndSource.Handle, IntPtr.Zero,
                    (int)p1.X, (int)p1.Y, (int)p2.X, (int)p2.Y, 0x0014);
            }
        }
        /// <summary>
        /// Sets the native clip region in device pixels and keeps a matching outline in logical
        /// units for hit testing. Custom chrome only, and only once a composition target exists.
        /// </summary>
        protected void UpdateWindowRegion()
        {
            if (IsWindowStyleSystem)
                return;
            if (m_HwndSource == null || m_HwndSource.CompositionTarget == null)
                return;
            Point windowSize
                = new Point(ActualWidth, ActualHeight);
            Point deviceWindowSize
                 = m_HwndSource.CompositionTarget.TransformToDevice.Transform(windowSize);
            CornerRadius radius = CornerRadius;
            // No clipping when maximized with NoClipOnMaximized set, or when the corners are
            // uniformly 0; passing a null region removes any earlier clip and the hit-test outline
            // becomes a plain rectangle.
            if ((m_NoClipOnMaximized && WindowState == WindowState.Maximized)
                || (m_UniformCornerRadius && radius.TopLeft == 0.0))
            {
                SetWindowRgn(m_Handle, IntPtr.Zero, true);
                m_ResizeGeometry = new RectangleGeometry(new Rect(0, 0, windowSize.X, windowSize.Y), 0, 0);
            }
            else
            {
                // CreateRoundRectRgn takes ellipse diameters, hence twice the radius: a radius of
                // 10 gives 20x20 ellipses. The radius is used as is, not scaled to device pixels.
                if (m_UniformCornerRadius)
                    SetWindowRgn(m_Handle, CreateRoundRectRgn(0, 0, (int)Math.Round(deviceWindowSize.X), (int)Math.Round(deviceWindowSize.Y),
                        2*(int)radius.TopLeft, 2*(int)radius.TopLeft), true);
                else
                    SetWindowRgn(m_Handle, CreateRoundedRectangleRegion((int)Math.Round(deviceWindowSize.X),
                        (int)Math.Round(deviceWindowSize.Y), radius), true);
                // The outline uses logical sizes because GetResizeAction tests mouse positions in
                // logical units.
                m_ResizeGeometry = CreateRoundedRectGeometry(windowSize.X, windowSize.Y, radius);
            }
        }
        /// <summary>
        /// Traces the four corners on the window DC as arcs, or as straight lines where a radius is
        /// 0, and converts the closed path to a region; the DC is released before returning and the
        /// region handle goes to the caller.
        /// </summary>
        private IntPtr CreateRoundedRectangleRegion(double inWidth, double inHeight, CornerRadius radius)
        {
            IntPtr context = GetWindowDC(m_Handle);
            int width = (int)inWidth;
            int height = (int)inHeight;
            BeginPath(context);
            int r = (int)radius.TopLeft;
            if (r != 0)
                AngleArc(context, r, r, r, 180, -90);
            else
                LineTo(context, 0, 0);
            r = (int)radius.TopRight;
            if (r != 0)
                AngleArc(context, width - r, r, r, 90, -90);
            else
                LineTo(context, width, 0);
            r = (int)radius.BottomRight;
            if (r != 0)
                AngleArc(context, width - r, height - r, r, 0, -90);
            else
                LineTo(context, width, height);
            r = (int)radius.BottomLeft;
            if (r != 0)
                AngleArc(context, r, height - r, r, 270, -90);
            else
                LineTo(context, 0, height);
            EndPath(context);
            IntPtr regionHandle = PathToRegion(context);
            ReleaseDC(m_Handle, context);
            return regionHandle;
        }
        /// <summary>
        /// Same outline as the clip region but as a closed, filled WPF geometry: it starts at (0,
        /// top-left radius) and runs clockwise, replacing each zero-radius corner with a straight
        /// line to the corner point.
        /// </summary>
        private Geometry CreateRoundedRectGeometry(double width, double height, CornerRadius radius)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open() as StreamGeometryContext)
            {
                double r = radius.TopLeft;
                ctx.BeginFigure(new Point(0, r), true, true);
                if (r != 0)
		        {
                    ctx.ArcTo(new Point(r, 0), new Size(r, r), 0, false, SweepDirection.Clockwise, true, true);
		        }
                else
                    ctx.LineTo(new Point(r, 0), true, true);
                r = radius.TopRight;
                if (r != 0)
                {
                    ctx.LineTo(new Point(width - r, 0), true, true);
                    ctx.ArcTo(new Point(width, r), new Size(r, r), 0, false, SweepDirection.Clockwise, true, true);
                }
                else
                    ctx.LineTo(new Point(width, 0), true, true);
                r = radius.BottomRight;
                if (r != 0)
                {
                    ctx.LineTo(new Point(width, height - r), true, true);
                    ctx.ArcTo(new Point(width - r, height), new Size(r, r), 0, false, SweepDirection.Clockwise, true, true);
                }
                else
                    ctx.LineTo(new Point(width, height), true, true);
                r = radius.BottomLeft;
                if (r != 0)
                {
                    ctx.LineTo(new Point(r, height), true, true);
                    ctx.ArcTo(new Point(0, height - r), new Size(r, r), 0, false, SweepDirection.Clockwise, true, true);
                }
                else
                    ctx.LineTo(new Point(0, height), true, true);
            }
            return geometry;
        }
        /// <summary>
        /// Maps the pointer to an edge only when the window is resizable with CanResize, not
        /// maximized, has an outline and the pointer lies within the pen band around it.
        /// </summary>
        protected ResizeAction GetResizeAction()
        {
            Point mousePos = MouseUtil.GetPosition(this);
            if (ResizeMode != ResizeMode.CanResize
                    || WindowState == WindowState.Maximized
                    || m_ResizeGeometry == null
                    || !m_ResizeGeometry.StrokeContains(m_ResizePen, mousePos))
                return ResizeAction.None;
            CornerRadius radius = CornerRadius;
            // Each corner zone is the larger of its radius and the minimum: radius 20 gives a
            // 20x20 zone, radius 0 gives 8x8.
            int topLeft = Math.Max(m_MinCornerResizeSize, (int)radius.TopLeft);
            int topRight = Math.Max(m_MinCornerResizeSize, (int)radius.TopRight);
            int bottomLeft = Math.Max(m_MinCornerResizeSize, (int)radius.BottomLeft);
            int bottomRight = Math.Max(m_MinCornerResizeSize, (int)radius.BottomRight);
            // Corners are tested before edges so that a point such as (5,5) with radius 20 gives
            // NorthWest rather than West or North.
            if (mousePos.X < topLeft && mousePos.Y < topLeft)
                return ResizeAction.NorthWest;
            if (mousePos.X > ActualWidth - topRight && mousePos.Y < topRight)
                return ResizeAction.NorthEast;
            if (mousePos.X < bottomLeft && mousePos.Y > ActualHeight - bottomLeft)
                return ResizeAction.SouthWest;
            if (mousePos.X > ActualWidth - bottomRight && mousePos.Y > ActualHeight - bottomRight)
                return ResizeAction.SouthEast;
            // Edges use the pen thickness as their depth: with width 300, x=295 is East and x=150
            // with y=3 is North.
            if (mousePos.X < m_ResizePen.Thickness)
                return ResizeAction.West;
            if (mousePos.X > ActualWidth - m_ResizePen.Thickness)
                return ResizeAction.East;
            if (mousePos.Y < m_ResizePen.Thickness)
                return ResizeAction.North;
            if (mousePos.Y > ActualHeight - m_ResizePen.Thickness)
                return ResizeAction.South;
            return ResizeAction.None;
        }
        /// <summary>
        /// Hook on the native message loop. Only the screensaver branch marks messages handled; the
        /// others let default processing continue.
        /// </summary>
        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr result = IntPtr.Zero;
            switch (msg)
            {
                // Gives OnResizing a chance to correct the live drag rectangle; wParam is the WMSZ
                // edge being dragged.
                case WM_SIZING:
                    if (m_HwndSource != null)
                    {
                        // The rectangle arrives in device pixels and is converted to logical units
                        // before being handed to OnResizing.
                        RECT r = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
                        Matrix m = m_HwndSource.CompositionTarget.TransformFromDevice;
                        Point logSize = m.Transform(new Point(r.Right - r.Left, r.Bottom - r.Top));
                        bool bAdjustHeight;
                        // Side-edge drags ask for a height to match the width, top or bottom drags
                        // for a width to match the height; corners default to adjusting height.
                        switch ((int)wParam)
                        {
                            case 1: //Left
                            case 2: //Right
                                bAdjustHeight = true;
                                break;
                            case 3: //Top
                            case 6: //Bottom
                                bAdjustHeight = false;
                                break;
                            default:
                                bAdjustHeight = true;
                                break;
                        }
                        Size adjSize = OnResizing(new Size(logSize.X, logSize.Y), bAdjustHeight);
                        if (adjSize.IsEmpty)
                            break;
                        Point devSize = m_HwndSource.CompositionTarget.TransformToDevice.Transform(new Point(adjSize.Width, adjSize.Height));
                        // Differences between the dragged and the wanted size in device pixels.
                        // Example: a left-edge drag of 400x300 with OnResizing returning 400x225
                        // gives heightDiff 75, so Bottom becomes 75 smaller and the height 225.
                        int widthDiff = r.Right - r.Left - (int)devSize.X;
                        int heightDiff = r.Bottom - r.Top - (int)devSize.Y;
                        
                        // Only the dimension not under the user's control moves: the bottom for
                        // side edges and bottom corners, the top for top corners, the right side
                        // for top and bottom edges.
                        switch ((int)wParam)
                        {
                            case 1: //Left
                                r.Bottom -= heightDiff;
                                break;
                            case 2: //Right
                                r.Bottom -= heightDiff;
                                break;
                            case 3: //Top
                                r.Right -= widthDiff;
                                break;
                            case 6: //Bottom
                                r.Right -= widthDiff;
                                break;
                            case 7: //BottomLeft
                                r.Bottom -= heightDiff;
                                break;
                            case 8: //BottomRight
                                r.Bottom -= heightDiff;
                                break;
                            case 4: //TopLeft
                                r.Top += heightDiff;
                                break;
                            case 5: //TopRight
                                r.Top += heightDiff;
                                break;
                        }
                        Marshal.StructureToPtr(r, lParam, true);
                    }
                    break;
                case WM_SYSCOMMAND:
                    {
                        // The low four bits of the command are used internally by the system, so
                        // they are masked off before comparing.
                        long wCommand = (long)wParam & 0xFFF0;
                        if (wCommand == SC_SCREENSAVE || wCommand == SC_MONITORPOWER)
                        {
                            // Marking the message handled stops default processing, so the
                            // screensaver or monitor power-off does not start.
                            if (DisableScreenSaver)
                                handled = true;
                        }
                    }
                    break;
                // Fires once when a move or size loop ends, unlike WM_SIZING, which fires
                // throughout the drag.
                case WM_EXITSIZEMOVE:
                     OnResized();
                    break;
            }

            return result;
        }
    }
}
