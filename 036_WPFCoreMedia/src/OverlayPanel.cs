/*
 * Places a native-window element (an HwndHost found inside HwndHostRoot) under WPF overlay
 * children, and cuts holes in that native window's region wherever an overlay sits so the WPF
 * content there shows through. Children opt in with the attached IsOverlayVisible property. Its
 * static handlers find the owning panel and add the child to, or remove it from, m_OverlayElements
 * on Loaded and Unloaded. Size, visibility and load changes only invalidate arrange.
 * ArrangeOverride then calls UpdateClipping, which rebuilds the whole region in device pixels and
 * passes it to SetWindowRgn. No region is built until HwndHostRoot yields an HwndHost and the
 * panel has a presentation source.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using WELTETIX.Misc.Windows;

namespace WELTETIX.WPFCoreMedia
{
    public class OverlayPanel : Panel
    {
        /// <summary>
        /// The element assigned here becomes child 0 of the panel, and its subtree is searched for
        /// the HwndHost whose window gets clipped.
        /// </summary>
        public static readonly DependencyProperty HwndHostRootProperty = DependencyProperty.Register(
            "HwndHostRoot",
            typeof(FrameworkElement),
            typeof(OverlayPanel),
            new FrameworkPropertyMetadata(
                null, 
                OnHwndHostRootChanged
                )
            );

        public FrameworkElement HwndHostRoot
        {
            get { return (FrameworkElement)GetValue(HwndHostRootProperty); }
            set { SetValue(HwndHostRootProperty, value); }
        }

        /// <summary>
        /// Set to true on an element inside the panel to cut its bounds out of the native window.
        /// The callback only runs when the value actually changes, so setting true twice does not
        /// attach the handlers twice.
        /// </summary>
        public static readonly DependencyProperty IsOverlayVisibleProperty = DependencyProperty.RegisterAttached(
            "IsOverlayVisible",
            typeof(bool),
            typeof(OverlayPanel),
            new FrameworkPropertyMetadata(
                false,
                OnIsOverlayVisibleChanged
                )
            );

        public static bool GetIsOverlayVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsOverlayVisibleProperty);
        }

        public static void SetIsOverlayVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsOverlayVisibleProperty, value);
        }

        /// <summary>
        /// Rounding of the hole for overlays that are not a Border. Only TopLeft is read, and it is
        /// applied to all four corners of the hole. Changing it invalidates measure and arrange of
        /// the element it is set on.
        /// </summary>
        public static readonly DependencyProperty OverlayCornerRadiusProperty = DependencyProperty.RegisterAttached(
            "OverlayCornerRadius",
            typeof(CornerRadius),
            typeof(OverlayPanel),
            new FrameworkPropertyMetadata(
                new CornerRadius(0.0),
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange
                )
            );

        public static CornerRadius GetOverlayCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(OverlayCornerRadiusProperty);
        }

        public static void SetOverlayCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(OverlayCornerRadiusProperty, value);
        }

        /// <summary>
        /// Null when no root is set or the root's subtree holds no HwndHost; every clipping call is
        /// then a no-op.
        /// </summary>
        private HwndHost m_HwndHost;
        /// <summary>
        /// Overlays currently loaded under this panel. The static load and unload handlers fill and
        /// empty it, and each clipping pass reads it.
        /// </summary>
        private List<FrameworkElement> m_OverlayElements = new List<FrameworkElement>();

        public OverlayPanel()
            : base()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        
        /// <summary>
        /// Rebuilds the region for the current RenderSize, so callers can refresh the holes without
        /// waiting for the next arrange.
        /// </summary>
        public void UpdateClipping()
        {
            UpdateClipping(RenderSize);
        }

        #region OnHwndHostRootChanged
        private static void OnHwndHostRootChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OverlayPanel owner = (OverlayPanel)sender;
            owner.OnHwndHostRootChanged(e);
        }

        /// <summary>
        /// The old root is removed and the host reference cleared before the new root is added, so
        /// m_HwndHost always belongs to the current root or is null. The new root is inserted at
        /// index 0 so it comes first among the children.
        /// </summary>
        private void OnHwndHostRootChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                UIElement element = (UIElement)e.OldValue;
                InternalChildren.Remove(element);
                m_HwndHost = null;
            }

            if (e.NewValue != null)
            {
                FrameworkElement element = (FrameworkElement)e.NewValue;

                m_HwndHost = WELTETIX.WPFCore.VisualTree.FindAssignableChild<HwndHost>(element, true);
                InternalChildren.Insert(0, element);
            }
        }
        #endregion OnHwndHostRootChanged

        #region OnIsOverlayVisibleChanged
        private static void OnIsOverlayVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element != null)
            {
                if ((bool)e.NewValue)
                {
                    // While the value is true, these handlers keep the element's entry in the
                    // panel's list and its hole in step with loading, resizing and visibility.
                    element.Loaded += OnOverlayElementLoaded;
                    element.Unloaded += OnOverlayElementUnloaded;
                    element.SizeChanged += OnOverlayElementSizeChanged;
                    element.IsVisibleChanged += OnOverlayElementIsVisibleChanged;
                    // Loaded does not fire again for an element that is already loaded, so it is
                    // registered directly here.
                    if (element.IsLoaded)
                    {
                        OnOverlayElementLoaded(element, null);
                    }
                }
                else
                {
                    element.IsVisibleChanged -= OnOverlayElementIsVisibleChanged;
                    element.SizeChanged -= OnOverlayElementSizeChanged;
                    element.Loaded -= OnOverlayElementLoaded;
                    element.Unloaded -= OnOverlayElementUnloaded;
                    // For a loaded element, its entry is dropped at once and the panel
                    // re-arranged, so the next clipping pass closes its hole.
                    if (element.IsLoaded)
                    {
                        OnOverlayElementUnloaded(element, null);
                        OverlayPanel owner = WELTETIX.WPFCore.VisualTree.FindParent<OverlayPanel>(element);
                        if (owner != null)
                        {
                            owner.InvalidateArrange();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only invalidates arrange of the owning panel. ArrangeOverride does the actual region
        /// rebuild using the new ActualWidth and ActualHeight.
        /// </summary>
        private static void OnOverlayElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            OverlayPanel owner = WELTETIX.WPFCore.VisualTree.FindParent<OverlayPanel>(element);
            if (owner != null)
            {
                owner.InvalidateArrange();
            }
        }

        /// <summary>
        /// The rebuild triggered here skips hidden overlays, so hiding an overlay closes its hole
        /// and showing it reopens it.
        /// </summary>
        private static void OnOverlayElementIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            OverlayPanel owner = WELTETIX.WPFCore.VisualTree.FindParent<OverlayPanel>(element);
            if (owner != null)
            {
                owner.InvalidateArrange();
            }
        }

        /// <summary>
        /// Registers the element with the panel that FindParent returns. If none is returned, the
        /// element is not tracked and makes no hole.
        /// </summary>
        private static void OnOverlayElementLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            OverlayPanel owner = WELTETIX.WPFCore.VisualTree.FindParent<OverlayPanel>(element);
            if (owner != null)
            {
                owner.m_OverlayElements.Add(element);
                owner.InvalidateArrange();
            }
        }

        /// <summary>
        /// Removes the element without invalidating arrange; its hole stays until the panel's next
        /// arrange rebuilds the region.
        /// </summary>
        private static void OnOverlayElementUnloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            OverlayPanel owner = WELTETIX.WPFCore.VisualTree.FindParent<OverlayPanel>(element);
            if (owner != null)
            {
                owner.m_OverlayElements.Remove(element);
            }
        }
        #endregion OnIsOverlayVisibleChanged
        
        /// <summary>
        /// Arrange can run before the panel has a presentation source, and UpdateClipping returns
        /// early in that case. Running it again on Loaded applies the region once the panel is
        /// connected to a window.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateClipping();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }
        
        /// <summary>
        /// The host root gets ZIndex 0 and every other child gets 1, so WPF draws the overlays
        /// above the host root whatever order they were added in.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualAdded != null)
            {
                if (visualAdded == HwndHostRoot)
                {
                    visualAdded.SetValue(ZIndexProperty, 0);
                }
                else
                {
                    visualAdded.SetValue(ZIndexProperty, 1);
                }
            }
        }

        #region Measure & Arrange
        /// <summary>
        /// Every child is measured with the same constraint. The panel asks for the host root's
        /// desired size, or 100x100 when no root is set.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            FrameworkElement hwndHostRoot = HwndHostRoot;
            UIElementCollection children = InternalChildren;
            for (int i = 0, count = children.Count; i < count; i++)
            {
                UIElement child = children[i];
                if (child != null)
                {
                    child.Measure(constraint);
                }
            }

            if (hwndHostRoot != null)
            {
                return hwndHostRoot.DesiredSize;
            }
            else
            {
                return new Size(100, 100);
            }
        }

        /// <summary>
        /// Every child is arranged over the full panel rectangle, so overlays share the host's
        /// coordinate space. The region is then rebuilt for that size.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            PresentationSource source = PresentationSource.FromVisual(this);

            FrameworkElement hwndHostRoot = HwndHostRoot;

            UIElementCollection children = InternalChildren;
            for (int i = 0, count = children.Count; i < count; i++)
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
                        child.Arrange(new Rect(arrangeSize));
                    }
                }
            }

            UpdateClipping(arrangeSize);

            return arrangeSize;
        }
        #endregion Measure & Arrange
        
        /// <summary>
        /// Removing the window region makes the whole native window visible again, and the redraw
        /// flags repaint it immediately.
        /// </summary>
        private void TerminateClipping()
        {
            if (m_HwndHost != null)
            {
                User32.SetWindowRgn(m_HwndHost.Handle, IntPtr.Zero, true);
                User32.RedrawWindow(m_HwndHost.Handle, IntPtr.Zero, IntPtr.Zero, 0x0101u /* RDW_INVALIDATE | RDW_UPDATENOW */);
            }
        }
        
        /// <summary>
        /// Regions are built in device pixels. With TransformToDevice scaling by 1.5, a 200x100
        /// panel gives a 300x150 full region.
        /// </summary>
        private void UpdateClipping(Size size)
        {
            if (m_HwndHost != null)
            {
                IntPtr hwnd = m_HwndHost.Handle;

                PresentationSource source = PresentationSource.FromVisual(this);
                // Without a presentation source there is no device transform, so nothing is
                // changed.
                if (source == null || source.CompositionTarget == null)
                {
                    return;
                }

                // Passing no region removes the window region, so with no overlays the native
                // window shows in full.
                if (m_OverlayElements.Count == 0)
                {
                    User32.SetWindowRgn(m_HwndHost.Handle, IntPtr.Zero, true);
                }
                else
                {
                    Matrix matrix = source.CompositionTarget.TransformToDevice;

                    Point lowerBound = matrix.Transform(new Point(size.Width, size.Height));
                    IntPtr fullRgn = GDI32.CreateRectRgn(0, 0, (int)lowerBound.X, (int)lowerBound.Y);

                    UpdateClipping(fullRgn, matrix);

                    // After a successful SetWindowRgn the system owns fullRgn, so this method does
                    // not delete it.
                    User32.SetWindowRgn(m_HwndHost.Handle, fullRgn, true);
                }
            }
        }
        
        /// <summary>
        /// A Border supplies its own CornerRadius; any other element uses the attached
        /// OverlayCornerRadius. Both use TopLeft only, rounded to whole units.
        /// </summary>
        private void UpdateClipping(IntPtr fullRgn, Matrix matrix)
        {
            foreach (FrameworkElement element in m_OverlayElements)
            {
                if (element.IsVisible)
                {
                    if (element is Border)
                    {
                        CombineRegions(fullRgn, matrix, element, (int)Math.Round(((Border)element).CornerRadius.TopLeft));
                    }
                    else
                    {
                        CornerRadius cornerRadius = GetOverlayCornerRadius(element);
                        CombineRegions(fullRgn, matrix, element, (int)Math.Round(cornerRadius.TopLeft));
                    }
                }
            }
        }
        
        /// <summary>
        /// Both overlay corners are converted to panel coordinates and scaled to device pixels. The
        /// host's panel offset is then subtracted, giving positions relative to the host window.
        /// </summary>
        private void CombineRegions(IntPtr fullRgn, Matrix matrix, FrameworkElement element, int radius)
        {
            Point lowerBoundChild = matrix.Transform(element.TranslatePoint(new Point(0, 0), this));
            Point upperBoundChild = matrix.Transform(element.TranslatePoint(new Point(element.ActualWidth, element.ActualHeight), this));

            Point lowerBoundHwndHost = m_HwndHost.TranslatePoint(new Point(0, 0), this);

            int lowerBoundChildX = (int)Math.Round(lowerBoundChild.X - lowerBoundHwndHost.X);
            int lowerBoundChildY = (int)Math.Round(lowerBoundChild.Y - lowerBoundHwndHost.Y);
            int upperBoundChildX = (int)Math.Round(upperBoundChild.X - lowerBoundHwndHost.X);
            int upperBoundChildY = (int)Math.Round(upperBoundChild.Y - lowerBoundHwndHost.Y);
            IntPtr childRgn;

            // A zero radius gives a plain rectangular hole.
            if (radius == 0)
            {
                childRgn = GDI32.CreateRectRgn(
                    lowerBoundChildX,
                    lowerBoundChildY,
                    upperBoundChildX,
                    upperBoundChildY
                    );
            }
            else
            {
                // CreateRoundRectRgn takes the width and height of the corner ellipse, so the
                // radius is doubled. For example, TopLeft 4 becomes 8, which at scale 1.5 is a
                // 12x12 ellipse.
                radius *= 2;

                Point radiusPoint = matrix.Transform(new Point(radius, radius));
                // The rounded hole extends one pixel further to the right and bottom than the
                // rectangular one.
                childRgn = GDI32.CreateRoundRectRgn(
                    lowerBoundChildX,
                    lowerBoundChildY,
                    upperBoundChildX + 1,
                    upperBoundChildY + 1,
                    (int)radiusPoint.X,
                    (int)radiusPoint.Y
                    );
            }

            // The overlay's area is subtracted from the full region, and the temporary child
            // region is freed because CombineRgn does not keep it.
            GDI32.CombineRgn(fullRgn, fullRgn, childRgn, 4 /* RGN_DIFF */);
            GDI32.DeleteObject(childRgn);
        }
    }
}
