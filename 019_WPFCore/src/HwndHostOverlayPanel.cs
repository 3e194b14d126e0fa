/*
 * Docks WPF content around or over a native child window held by an HwndHost, which WPF content
 * otherwise cannot draw over. The panel resolves an effective mode from OverlayMode and the OS
 * version. In Clipping mode the children stay in the panel and the host window's region has the
 * overlay areas cut out. In Transparency mode each non-root child is moved into its own
 * transparent OverlayPopup window placed in screen coordinates, and in Off mode children simply
 * lay out above the host. UpdateCurrentOverlayMode, run on Loaded and on OverlayMode changes,
 * tears down the old mode before building the new one, and MeasureOverride and ArrangeOverride
 * then apply DockPanel-style edge layout to whichever set of children that mode owns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELTETIX.WPFCore;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// DockPanel whose HwndHostRoot child is always arranged over the whole panel and, when
    /// present, sets the panel's desired size, while the other children dock around the remaining
    /// space as overlays.
    /// </summary>
    public class HwndHostOverlayPanel : DockPanel
    {
        /// <summary>
        /// The element containing the hosted native window; it becomes child 0 of the panel and is
        /// searched for the HwndHost whose window region Clipping mode edits.
        /// </summary>
        public static readonly DependencyProperty HwndHostRootProperty =
            DependencyProperty.Register("HwndHostRoot", typeof(FrameworkElement), typeof(HwndHostOverlayPanel),
            new FrameworkPropertyMetadata(null, OnHwndHostRootChanged));

        /// <summary>
        /// Requested mode; Automatic is resolved by OS version in UpdateCurrentOverlayMode, and the
        /// resolved value is kept in m_CurrentOverlayMode.
        /// </summary>
        public static readonly DependencyProperty OverlayModeProperty =
            DependencyProperty.Register("OverlayMode", typeof(HwndHostOverlayPanelMode), typeof(HwndHostOverlayPanel),
            new FrameworkPropertyMetadata(HwndHostOverlayPanelMode.Automatic, FrameworkPropertyMetadataOptions.AffectsArrange, OnOverlayModeChanged));

        /// <summary>
        /// Attached to an overlay child: a value above 0 caps its height at that fraction of the
        /// panel's height, and 0, the default, means no cap. Only the non-Transparency layout paths
        /// read it.
        /// </summary>
        public static readonly DependencyProperty MaxHeightFactorProperty =
            DependencyProperty.RegisterAttached("MaxHeightFactor", typeof(double), typeof(HwndHostOverlayPanel),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Win32 CombineRgn mode that keeps the parts of the first region not in the second, used
        /// to subtract overlay areas from the host region.
        /// </summary>
        private const int RGN_DIFF = 4;

        /// <summary>
        /// Mode setup runs on Loaded, when Window.GetWindow and PresentationSource.FromVisual can
        /// find the panel's window; unloading in Transparency mode returns the children from their
        /// popups.
        /// </summary>
        public HwndHostOverlayPanel()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public FrameworkElement HwndHostRoot
        {
            get { return (FrameworkElement)GetValue(HwndHostRootProperty); }
            set { SetValue(HwndHostRootProperty, value); }
        }

        public HwndHostOverlayPanelMode OverlayMode
        {
            get { return (HwndHostOverlayPanelMode)GetValue(OverlayModeProperty); }
            set { SetValue(OverlayModeProperty, value); }
        }

        public static double GetMaxHeightFactor(DependencyObject obj)
        {
            return (double)obj.GetValue(MaxHeightFactorProperty);
        }

        public static void SetMaxHeightFactor(DependencyObject obj, double value)
        {
            obj.SetValue(MaxHeightFactorProperty, value);
        }

        private enum Mode { Off, Clip, Popup };

        private static void OnHwndHostRootChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((HwndHostOverlayPanel)sender).OnHwndHostRootChanged(e);
        }

        /// <summary>
        /// The new root is inserted at index 0, so it is measured and arranged first and gets
        /// ZIndex 0 outside Transparency mode; by the time it is inserted HwndHostRoot already
        /// returns it, so Transparency mode does not wrap it in a popup.
        /// </summary>
        private void OnHwndHostRootChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                InternalChildren.Remove((UIElement)e.OldValue);
                m_HwndHost = null;
            }
            if (e.NewValue != null)
            {
                // The search result stays null when no HwndHost lies under the new root, and then
                // the clipping methods do nothing.
                m_HwndHost = VisualTree.FindAssignableChild<HwndHost>(e.NewValue as DependencyObject, true);
                InternalChildren.Insert(0, (UIElement)e.NewValue);
            }
        }

        private static void OnOverlayModeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((HwndHostOverlayPanel)sender).OnOverlayModeChanged(e);
        }

        private void OnOverlayModeChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateCurrentOverlayMode();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateCurrentOverlayMode();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The mode is set to Off before TerminatePopups adds the children back, so
            // OnVisualChildrenChanged takes its non-Transparency branch instead of wrapping them
            // into new popups while m_OverlayPopups is being enumerated; the next Loaded then sees
            // Off and rebuilds the popups.
            if (m_CurrentOverlayMode == HwndHostOverlayPanelMode.Transparency)
            {
                m_CurrentOverlayMode = HwndHostOverlayPanelMode.Off;
                TerminatePopups();
            }
        }

        /// <summary>
        /// Popups are separate top-level windows placed in screen coordinates, so a window move
        /// needs a new arrange pass to move them along.
        /// </summary>
        private void OnWindowLocationChanged(object sender, EventArgs e)
        {
            if (m_CurrentOverlayMode == HwndHostOverlayPanelMode.Transparency)
            {
                InvalidateArrange();
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // In Transparency mode any child added later is pulled out of the panel at once and
            // shown in its own open popup; the root and popup objects themselves are left in
            // place.
            if (m_CurrentOverlayMode == HwndHostOverlayPanelMode.Transparency)
            {
                FrameworkElement hwndHostRoot = HwndHostRoot;
                if (visualAdded != null)
                {
                    UIElement child = (UIElement)visualAdded;
                    if (visualAdded is OverlayPopup == false && visualAdded != (DependencyObject)hwndHostRoot)
                    {
                        InternalChildren.Remove(child);
                        OverlayPopup popup = CreatePopup(child);
                        m_OverlayPopups.Add(child, popup);
                        popup.IsOpen = true;
                    }
                }
            }
            else
            {
                // Outside Transparency mode ZIndex orders rendering: the root gets 0 and every
                // other child 1, so overlays draw above the host regardless of insertion order.
                if (visualAdded != null)
                {
                    if (visualAdded == HwndHostRoot)
                    {
                        visualAdded.SetValue(Canvas.ZIndexProperty, 0);
                    }
                    else
                    {
                        visualAdded.SetValue(Canvas.ZIndexProperty, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Measures like DockPanel: maxWidth2 and maxHeight2 sum the space taken by docked children
        /// so each later child gets only what remains, and maxWidth1 and maxHeight1 keep the
        /// largest extent across the other axis. The root is measured with the full constraint and
        /// left out of those sums.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            FrameworkElement hwndHostRoot = HwndHostRoot;
            UIElementCollection children = InternalChildren;

            double maxWidth1 = 0;
            double maxHeight1 = 0;
            double maxWidth2 = 0;
            double maxHeight2 = 0;

            if (m_CurrentOverlayMode == HwndHostOverlayPanelMode.Transparency)
            {
                if (hwndHostRoot != null)
                {
                    hwndHostRoot.Measure(constraint);
                }

                // In Transparency mode the children are the dictionary keys, because they no
                // longer sit in InternalChildren.
                foreach (UIElement child in m_OverlayPopups.Keys)
                {
                    Size childConstraint = new Size(Math.Max(0, constraint.Width - maxWidth2), Math.Max(0, constraint.Height - maxHeight2));
                    child.Measure(childConstraint);

                    Size childDesiredSize = child.DesiredSize;

                    Dock dock = GetDock(child);
                    switch (dock)
                    {
                        case Dock.Left:
                        case Dock.Right:
                            maxHeight1 = Math.Max(maxHeight1, maxHeight2 + childDesiredSize.Height);
                            maxWidth2 += childDesiredSize.Width;
                            break;

                        case Dock.Top:
                        case Dock.Bottom:
                            maxWidth1 = Math.Max(maxWidth1, maxWidth2 + childDesiredSize.Width);
                            maxHeight2 += childDesiredSize.Height;
                            break;
                    }
                }
            }
            else
            {
                for (int i = 0, n = children.Count; i < n; i++)
                {
                    UIElement child = children[i];
                    if (child != null)
                    {
                        if (child == HwndHostRoot)
                        {
                            child.Measure(constraint);
                        }
                        else
                        {
                            // Example: constraint 800x600 and factor 0.25 give a height cap of
                            // 150; with MinHeight 200 and vertical margins 5 and 5 the cap rises
                            // to 210, so the minimum height wins over the factor.
                            Size childConstraint = new Size(Math.Max(0, constraint.Width - maxWidth2), Math.Max(0, constraint.Height - maxHeight2));
                            double heightFactor = GetMaxHeightFactor(child);
                            if (heightFactor > 0)
                            {
                                childConstraint.Height = Math.Min(childConstraint.Height, constraint.Height * heightFactor);
                                FrameworkElement frameworkElement = child as FrameworkElement;
                                if (frameworkElement != null)
                                {
                                    childConstraint.Height = Math.Max(childConstraint.Height, frameworkElement.MinHeight + frameworkElement.Margin.Top + frameworkElement.Margin.Bottom);
                                }
                            }
                            child.Measure(childConstraint);

                            Size childDesiredSize = child.DesiredSize;

                            switch (GetDock(child))
                            {
                                case Dock.Left:
                                case Dock.Right:
                                    maxHeight1 = Math.Max(maxHeight1, maxHeight2 + childDesiredSize.Height);
                                    maxWidth2 += childDesiredSize.Width;
                                    break;

                                case Dock.Top:
                                case Dock.Bottom:
                                    maxWidth1 = Math.Max(maxWidth1, maxWidth2 + childDesiredSize.Width);
                                    maxHeight2 += childDesiredSize.Height;
                                    break;
                            }
                        }
                    }
                }
            }

            // With a root the panel asks for exactly the root's desired size, so overlays never
            // enlarge it; only without a root does the docked total count.
            if (hwndHostRoot != null)
            {
                return hwndHostRoot.DesiredSize;
            }
            else
            {
                return new Size(Math.Max(maxWidth1, maxWidth2), Math.Max(maxHeight1, maxHeight2));
            }
        }

        /// <summary>
        /// Arranges like DockPanel: left, top, right and bottom hold the edge space used so far,
        /// each docked child gets a strip of its desired width or height on its side, and the last
        /// child keeps the whole remaining rect when LastChildFill is set.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            FrameworkElement hwndHostRoot = HwndHostRoot;

            double left = 0;
            double top = 0;
            double right = 0;
            double bottom = 0;

            if (m_CurrentOverlayMode == HwndHostOverlayPanelMode.Transparency)
            {
                if (hwndHostRoot != null)
                {
                    hwndHostRoot.Arrange(new Rect(arrangeSize));
                }

                // Example: in 800x600, a Top child of desired height 40 gets (0,0,800,40) and top
                // becomes 40; a following Left child of width 100 gets (0,40,100,560); a last fill
                // child gets (100,40,700,560).
                int childCount = m_OverlayPopups.Keys.Count;
                int lastIndex = childCount - (LastChildFill ? 1 : 0);
                int index = 0;

                foreach (UIElement child in m_OverlayPopups.Keys)
                {
                    Size childDesiredSize = child.DesiredSize;
                    Rect rect = new Rect(left, top, Math.Max(0, arrangeSize.Width - (left + right)), Math.Max(0, arrangeSize.Height - (top + bottom)));

                    if (index++ < lastIndex)
                    {
                        Dock dock = GetDock(child);
                        switch (dock)
                        {
                            case Dock.Left:
                                left = left + childDesiredSize.Width;
                                rect.Width = childDesiredSize.Width;
                                break;

                            case Dock.Top:
                                top = top + childDesiredSize.Height;
                                rect.Height = childDesiredSize.Height;
                                break;

                            case Dock.Right:
                                right = right + childDesiredSize.Width;
                                rect.X = Math.Max(0, arrangeSize.Width - right);
                                rect.Width = childDesiredSize.Width;
                                break;

                            case Dock.Bottom:
                                bottom = bottom + childDesiredSize.Height;
                                rect.Y = Math.Max(0, arrangeSize.Height - bottom);
                                rect.Height = childDesiredSize.Height;
                                break;
                        }
                    }

                    // Popup children are never arranged by the panel itself: the snapped slot is
                    // narrowed to the element's own size and alignment, then applied both as
                    // offsets relative to the panel and directly to the popup window, which is
                    // then opened.
                    rect = VisualObjectAlign.SnapToDevicePixels(source, rect);
                    OverlayPopup popup = m_OverlayPopups[child];
                    Rect rect2 = CalcPopupRect(rect, child);
                    // PointToScreen gives device pixels, the unit SetWindowPos expects.
                    Point pos = PointToScreen(rect2.Location);

                    popup.HorizontalOffset = rect2.X;
                    popup.VerticalOffset = rect2.Y;
                    popup.SetPosition(pos);
                    popup.IsOpen = true;
                }
            }
            else
            {
                UIElementCollection children = InternalChildren;
                int childCount = children.Count;
                // lastIndex counts the root as well, so with the root at index 0 the fill rule
                // still falls on the final overlay child.
                int lastIndex = childCount - (LastChildFill ? 1 : 0);

                for (int i = 0; i < childCount; i++)
                {
                    UIElement child = children[i];
                    if (child != null)
                    {
                        if (child == hwndHostRoot)
                        {
                            child.Arrange(new Rect(arrangeSize));
                        }
                        else
                        {
                            Size childDesiredSize = child.DesiredSize;
                            Rect rect = new Rect(left, top, Math.Max(0, arrangeSize.Width - (left + right)), Math.Max(0, arrangeSize.Height - (top + bottom)));
                            // The cap is applied before docking; a Top or Bottom child then takes
                            // its desired height anyway, so it mainly limits Left, Right and fill
                            // children.
                            double heightFactor = GetMaxHeightFactor(child);
                            if (heightFactor > 0)
                            {
                                rect.Height = Math.Min(rect.Height, arrangeSize.Height * heightFactor);
                            }

                            if (i < lastIndex)
                            {
                                switch (GetDock(child))
                                {
                                    case Dock.Left:
                                        left = left + childDesiredSize.Width;
                                        rect.Width = childDesiredSize.Width;
                                        break;

                                    case Dock.Top:
                                        top = top + childDesiredSize.Height;
                                        rect.Height = childDesiredSize.Height;
                                        break;

                                    case Dock.Right:
                                        right = right + childDesiredSize.Width;
                                        rect.X = Math.Max(0, arrangeSize.Width - right);
                                        rect.Width = childDesiredSize.Width;
                                        break;

                                    case Dock.Bottom:
                                        bottom = bottom + childDesiredSize.Height;
                                        rect.Y = Math.Max(0, arrangeSize.Height - bottom);
                                        rect.Height = childDesiredSize.Height;
                                        break;
                                }
                            }

                            rect = VisualObjectAlign.SnapToDevicePixels(source, rect);
                            child.Arrange(rect);
                        }
                    }
                }

                // The region is rebuilt after all children are arranged because it is computed
                // from their final positions and sizes.
                if (m_CurrentOverlayMode == HwndHostOverlayPanelMode.Clipping)
                {
                    UpdateClipping(arrangeSize);
                }
            }

            return arrangeSize;
        }

        private Rect CalcPopupRect(Rect inRect, UIElement element)
        {	// Measure may report a bigger size than what is finally arranged, so the popup rect
            // is computed from the element's own size and alignment within the arranged rect.
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement == null)
                return inRect;

            Thickness margin = frameworkElement.Margin;
            HorizontalAlignment horizontalAlignment = frameworkElement.HorizontalAlignment;
            VerticalAlignment verticalAlignment = frameworkElement.VerticalAlignment;
            Rect rect = new Rect();

            // Example: slot (100,40,700,560), Width 200 with margins 10 and 10, Center: temp1 is
            // 220, X is 350 - 110 = 240, and after the offset the popup starts at x 340.
            double center1 = inRect.Width / 2;
            double temp1 = Math.Min(frameworkElement.Width + margin.Left + margin.Right, inRect.Width);
            if (!double.IsNaN(temp1))
            {	// The element has an explicit size
                rect.Width = temp1;
                switch (horizontalAlignment)
                {
                    case HorizontalAlignment.Center:
                    case HorizontalAlignment.Stretch:
                        rect.X = center1 - temp1 / 2;
                        break;

                    case HorizontalAlignment.Left:
                        rect.X = margin.Left;
                        break;

                    case HorizontalAlignment.Right:
                        rect.X = inRect.Width - rect.Width;
                        break;
                }
            }
            else
            {	// The element has no explicit size => use the measured size
                double temp2 = frameworkElement.DesiredSize.Width;
                switch (horizontalAlignment)
                {
                    case HorizontalAlignment.Stretch:
                        rect.Width = Math.Max(0.0, inRect.Width - margin.Left - margin.Right);
                        rect.X = margin.Left;
                        break;

                    case HorizontalAlignment.Center:
                        rect.Width = temp2;
                        rect.X = center1 - temp2 / 2;
                        break;

                    case HorizontalAlignment.Left:
                        rect.Width = temp2;
                        rect.X = 0;
                        break;

                    case HorizontalAlignment.Right:
                        rect.Width = temp2;
                        rect.X = inRect.Width - temp2;
                        break;
                }
            }



            double center2 = inRect.Height / 2;
            double temp3 = Math.Min(frameworkElement.Height + margin.Top + margin.Bottom, inRect.Height);
            // Vertically, an unset Height with Stretch is handled like Center and takes the
            // desired height rather than filling the slot.
            if (!double.IsNaN(temp3))
            {
                rect.Height = temp3;
                switch (verticalAlignment)
                {
                    case VerticalAlignment.Center:
                    case VerticalAlignment.Stretch:
                        rect.Y = center2 - temp3 / 2;
                        break;

                    case VerticalAlignment.Top:
                        rect.Y = margin.Top;
                        break;

                    case VerticalAlignment.Bottom:
                        rect.Y = inRect.Height - margin.Bottom - rect.Height;
                        break;
                }
            }
            else
            {
                double temp4 = frameworkElement.DesiredSize.Height;
                switch (verticalAlignment)
                {
                    case VerticalAlignment.Center:
                    case VerticalAlignment.Stretch:
                        rect.Height = temp4;
                        rect.Y = center2 - temp4 / 2;
                        break;

                    case VerticalAlignment.Top:
                        rect.Height = temp4;
                        rect.Y = 0;
                        break;

                    case VerticalAlignment.Bottom:
                        rect.Height = temp4;
                        rect.Y = inRect.Height - temp4;
                        break;
                }
            }


            rect.Offset(inRect.X, inRect.Y);
            // Intersect trims anything sticking out of the slot and gives Rect.Empty when nothing
            // overlaps.
            rect = Rect.Intersect(rect, inRect);
            return rect;
        }

        /// <summary>
        /// Effective mode: only Off, Clipping or Transparency, never Automatic, and Off while a
        /// switch is in progress.
        /// </summary>
        private HwndHostOverlayPanelMode m_CurrentOverlayMode = HwndHostOverlayPanelMode.Off;
        /// <summary>
        /// Maps each child moved out of the panel to the popup holding it; filled by
        /// InitializePopups and OnVisualChildrenChanged, emptied by TerminatePopups.
        /// </summary>
        private Dictionary<UIElement, OverlayPopup> m_OverlayPopups = new Dictionary<UIElement, OverlayPopup>();
        private HwndHost m_HwndHost;
        /// <summary>
        /// Window whose LocationChanged is subscribed while popups exist; null otherwise.
        /// </summary>
        private System.Windows.Window m_Window;

        /// <summary>
        /// An explicit Transparency or Clipping is used as is, Automatic picks Transparency on
        /// Vista or later and Clipping on XP, and anything else gives Off. During a switch the
        /// panel is marked Off so child notifications raised by teardown and setup are not handled
        /// as Transparency additions.
        /// </summary>
        private void UpdateCurrentOverlayMode()
        {
            HwndHostOverlayPanelMode newOverlayMode = HwndHostOverlayPanelMode.Off;
            HwndHostOverlayPanelMode configuredMode = OverlayMode;
            if (configuredMode == HwndHostOverlayPanelMode.Transparency || (configuredMode == HwndHostOverlayPanelMode.Automatic && OSVersionUtil.IsWindowsVistaOrBetter))
            {
                newOverlayMode = HwndHostOverlayPanelMode.Transparency;
            }
            else if (configuredMode == HwndHostOverlayPanelMode.Clipping || (configuredMode == HwndHostOverlayPanelMode.Automatic && OSVersionUtil.IsWindowsXP))
            {
                newOverlayMode = HwndHostOverlayPanelMode.Clipping;
            }

            if (m_CurrentOverlayMode != newOverlayMode)
            {
                HwndHostOverlayPanelMode oldOverlayMode = m_CurrentOverlayMode;
                m_CurrentOverlayMode = HwndHostOverlayPanelMode.Off;

                switch (oldOverlayMode)
                {
                    case HwndHostOverlayPanelMode.Clipping:
                        TerminateClipping();
                        break;
                    case HwndHostOverlayPanelMode.Transparency:
                        TerminatePopups();
                        break;
                }

                switch (newOverlayMode)
                {
                    case HwndHostOverlayPanelMode.Clipping:
                        UpdateClipping(new Size(ActualWidth, ActualHeight));
                        break;
                    case HwndHostOverlayPanelMode.Transparency:
                        InitializePopups();
                        // Popups are created closed; this arrange, deferred to Background priority
                        // after pending layout and after the mode is set below, opens and
                        // positions them.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, (MethodNoParam)(delegate
                        {
                            InvalidateArrange();
                        }));
                        break;
                }

                m_CurrentOverlayMode = newOverlayMode;
            }
        }

        private void InitializePopups()
        {
            FrameworkElement hwndHostRoot = HwndHostRoot;

            // Children are copied to a list first because they are removed from InternalChildren
            // inside the loop.
            List<UIElement> allVisualChildren = new List<UIElement>();
            foreach (UIElement child in InternalChildren)
                if (child != null && child != hwndHostRoot)
                    allVisualChildren.Add(child);

            foreach (UIElement child in allVisualChildren)
            {
                InternalChildren.Remove(child);
                OverlayPopup popup = CreatePopup(child);
                m_OverlayPopups.Add(child, popup);
            }

            // Subscribed only once; GetWindow gives null when the panel is not inside a Window,
            // and then window moves do not re-arrange the popups.
            if (m_Window == null)
            {
                m_Window = Window.GetWindow(this);
                if (m_Window != null)
                {
                    m_Window.LocationChanged += OnWindowLocationChanged;
                }
            }
        }

        private void TerminatePopups()
        {
            // Each child is detached from its popup before being added back, since a WPF element
            // can have only one logical parent; returned children are appended after the root in
            // dictionary enumeration order.
            foreach (UIElement child in m_OverlayPopups.Keys)
            {
                OverlayPopup popup = m_OverlayPopups[child];
                InternalChildren.Add(DestroyPopup(popup));
            }
            m_OverlayPopups.Clear();

            if (m_Window != null)
            {
                m_Window.LocationChanged -= OnWindowLocationChanged;
                m_Window = null;
            }
        }

        private OverlayPopup CreatePopup(UIElement uiElement)
        {
            // AllowsTransparency lets the host show through the popup's empty areas, and Relative
            // placement makes HorizontalOffset and VerticalOffset relative to this panel.
            return new OverlayPopup()
            {
                AllowsTransparency = true,
                PlacementTarget = this,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
                Child = uiElement
            };
        }

        private UIElement DestroyPopup(OverlayPopup popup)
        {
            UIElement uiElement = popup.Child;
            popup.Child = null;
            popup.IsOpen = false;
            return uiElement;
        }

        private void TerminateClipping()
        {
            // A null region removes the window region, showing the whole host window again.
            if (m_HwndHost != null)
            {
                SetWindowRgn(m_HwndHost.Handle, IntPtr.Zero, true);
            }
        }

        /// <summary>
        /// Builds a region covering the panel in device pixels, subtracts the visible overlay
        /// content and hands it to the host window. Example: at a TransformToDevice scale of 1.5 a
        /// 400x300 panel gives a 600x450 region. Once SetWindowRgn succeeds the system owns the
        /// region, so it is not deleted here.
        /// </summary>
        private void UpdateClipping(Size size)
        {
            if (m_HwndHost != null)
            {
                PresentationSource source = PresentationSource.FromVisual(this);
                if (source == null)
                {
                    // Without a presentation source there is no device transform, and the host
                    // keeps its previous region.
                    return;
                }
                Matrix matrix = source.CompositionTarget.TransformToDevice;
                Point point = matrix.Transform(new Point(size.Width, size.Height));
                IntPtr rgn = CreateRectRgn(0, 0, (int)point.X, (int)point.Y);

                UpdateClipping(rgn, matrix, this);

                SetWindowRgn(m_HwndHost.Handle, rgn, true);
            }
        }

        /// <summary>
        /// Walks the overlay tree starting at the panel: null elements and the root are skipped, a
        /// Panel or Border whose background is null or exactly the Brushes.Transparent instance is
        /// looked through to its children, and anything else has its bounds cut out. Any other
        /// brush, even a transparent one, cuts out the whole element, so a background on this panel
        /// itself hides the entire host.
        /// </summary>
        private void UpdateClipping(IntPtr fullRgn, Matrix matrix, FrameworkElement element)
        {
            if (element == null || element == HwndHostRoot)
            {
                return;
            }

            if (element is Panel)
            {
                Panel panel = element as Panel;
                Brush brush = panel.Background;
                if (brush == null || brush == Brushes.Transparent)
                {
                    foreach (FrameworkElement child in panel.Children)
                    {
                        // Hidden and collapsed children are skipped; for a templated control with
                        // exactly one visual child the walk descends into that template root, so
                        // transparent chrome inside the control is looked through too.
                        if (child.Visibility == Visibility.Visible)
                        {
                            Control childAsControl = child as Control;
                            if (childAsControl != null && childAsControl.Template != null && VisualTreeHelper.GetChildrenCount(child) == 1)
                            {
                                UpdateClipping(fullRgn, matrix, VisualTreeHelper.GetChild(child, 0) as FrameworkElement);
                            }
                            else
                            {
                                UpdateClipping(fullRgn, matrix, child);
                            }
                        }
                    }
                }
                else
                {
                    CombineRegions(fullRgn, matrix, panel, 0);
                }
            }
            else if (element is Border)
            {
                Border border = element as Border;
                Brush brush = border.Background;
                if (brush == null || brush == Brushes.Transparent)
                {
                    UpdateClipping(fullRgn, matrix, border.Child as FrameworkElement);
                }
                else
                {
                    // Only the top-left corner radius is used, for all four corners.
                    CombineRegions(fullRgn, matrix, border, (int)Math.Round(border.CornerRadius.TopLeft));
                }
            }
            else
            {
                CombineRegions(fullRgn, matrix, element, 0);
            }
        }

        /// <summary>
        /// Converts the element's corners to panel coordinates and then device pixels, rounds them,
        /// and subtracts a rectangle or rounded rectangle from fullRgn. CreateRoundRectRgn takes
        /// ellipse width and height, so the radius is doubled first: radius 4 at scale 1.5 gives a
        /// 12-pixel ellipse. CombineRgn writes into fullRgn, so the temporary region is deleted
        /// right after.
        /// </summary>
        private void CombineRegions(IntPtr fullRgn, Matrix matrix, FrameworkElement element, int radius)
        {
            Point topLeft = matrix.Transform(element.TranslatePoint(new Point(0, 0), this));
            Point bottomRight = matrix.Transform(element.TranslatePoint(new Point(element.ActualWidth, element.ActualHeight), this));

            int left = (int)Math.Round(topLeft.X);
            int top = (int)Math.Round(topLeft.Y);
            int right = (int)Math.Round(bottomRight.X);
            int bottom = (int)Math.Round(bottomRight.Y);

            IntPtr rgn;
            if (radius == 0)
            {
                rgn = CreateRectRgn(left, top, right, bottom);
            }
            else
            {
                radius *= 2;
                Point corner = matrix.Transform(new Point(radius, radius));
                rgn = CreateRoundRectRgn(left, top, right + 1, bottom + 1, (int)corner.X, (int)corner.Y);
            }
            CombineRgn(fullRgn, fullRgn, rgn, RGN_DIFF);
            DeleteObject(rgn);
        }

        [DllImport("User32.dll", EntryPoint = "SetWindowRgn")]
        private static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool redraw);

        [DllImport("GDI32.dll", EntryPoint = "CreateRectRgn")]
        private static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);

        [DllImport("GDI32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse);

        [DllImport("GDI32.dll", EntryPoint = "CombineRgn")]
        private static extern int CombineRgn(IntPtr dest, IntPtr src1, IntPtr src2, int combineMode);

        [DllImport("gdi32.dll")]
        private static extern IntPtr DeleteObject(IntPtr hGdiObject);
    }


    /// <summary>
    /// Popup holding one overlay child in Transparency mode, with direct Win32 control of its
    /// window's z-order, position and size.
    /// </summary>
    internal class OverlayPopup : Popup
    {
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_NOACTIVATE = 0x0010;

        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

        /// <summary>
        /// Captures the DIP-to-pixel transform used by SetSize and clears any topmost state of the
        /// popup window so it sits in normal z-order; the flags leave size, position and activation
        /// unchanged.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            PresentationSource source = PresentationSource.FromVisual(Child);
            _Transform = source.CompositionTarget.TransformToDevice;

            IntPtr hWnd = ((HwndSource)source).Handle;
            SetWindowPos(hWnd, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }

        [DllImport("user32")]
        private static extern int SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        /// <summary>
        /// Looks up a non-public instance method named Reposition on the runtime type once, caches
        /// it per instance and invokes it; if none is found, nothing happens.
        /// </summary>
        public void UpdatePosition()
        {
            if (_sPopupRepositonMethodInfo == null)
            {
                _sPopupRepositonMethodInfo = this.GetType().GetMethod("Reposition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            }
            if (_sPopupRepositonMethodInfo != null)
            {
                _sPopupRepositonMethodInfo.Invoke(this, null);
            }
        }
        System.Reflection.MethodInfo _sPopupRepositonMethodInfo = null;

        /// <summary>
        /// pos is in screen pixels, as PointToScreen returns. IntPtr.Zero as insert-after is
        /// HWND_TOP and SWP_NOZORDER is not set, so each move also raises the popup; nothing
        /// happens until the child has a window handle.
        /// </summary>
        public void SetPosition(Point pos)
        {
            IntPtr hWnd = HWnd;
            if (hWnd != IntPtr.Zero)
            {
                SetWindowPos(hWnd, IntPtr.Zero, (int)pos.X, (int)pos.Y, 0, 0, SWP_NOSIZE | SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Converts a DIP size to pixels with the transform captured in OnOpened, which is identity
        /// before the first open.
        /// </summary>
        public void SetSize(Size size)
        {
            IntPtr hWnd = HWnd;
            if (hWnd != IntPtr.Zero)
            {
                Point corner = _Transform.Transform(new Point(size.Width, size.Height));
                SetWindowPos(hWnd, IntPtr.Zero, 0, 0, (int)corner.X, (int)corner.Y, SWP_NOMOVE | SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Lazily caches the handle of the HwndSource showing the child; it stays zero, and is
        /// looked up again on the next access, until that window exists.
        /// </summary>
        private IntPtr HWnd
        {
            get
            {
                if (_HWnd == IntPtr.Zero)
                {
                    HwndSource source = PresentationSource.FromVisual(Child) as HwndSource;
                    if (source != null)
                    {
                        _HWnd = source.Handle;
                    }
                }
                return _HWnd;
            }
        }

        private IntPtr _HWnd = IntPtr.Zero;
        private Matrix _Transform = Matrix.Identity;
    }
}
