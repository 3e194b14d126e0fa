using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Reflection;
using System.Globalization;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Represents a control that provides a scroll bar with Auto-ToolTips.
    /// </summary>
    public class ScrollBar : System.Windows.Controls.Primitives.ScrollBar
    {
        #region AutoToolTipPlacement

        /// <summary>
        /// Identifies the AutoToolTipPlacement dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoToolTipPlacementProperty;
        /// <summary>
        /// Identifies the AutoToolTipContent dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoToolTipContentProperty;

        static ScrollBar()
        {
            // The default is None, so no ToolTip appears until a placement is set.
            AutoToolTipPlacementProperty = DependencyProperty.Register("AutoToolTipPlacement"
                                                                        , typeof(AutoToolTipPlacement)
                                                                        , typeof(ScrollBar)
                                                                        , new FrameworkPropertyMetadata(AutoToolTipPlacement.None)
                                                                        , new ValidateValueCallback(OnValidateAutoToolTipPlacement));
            AutoToolTipContentProperty = DependencyProperty.Register("AutoToolTipContent"
                                                                        , typeof(object)
                                                                        , typeof(ScrollBar)
                                                                        , new FrameworkPropertyMetadata(null));

            // Class handlers receive the Thumb drag events that bubble up from the thumb inside
            // the template, for every instance of this class.
            EventManager.RegisterClassHandler(typeof(ScrollBar), Thumb.DragStartedEvent, new DragStartedEventHandler(OnThumbDragStarted));
            EventManager.RegisterClassHandler(typeof(ScrollBar), Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnThumbDragDelta));
            EventManager.RegisterClassHandler(typeof(ScrollBar), Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnThumbDragCompleted));
        }

        /// <summary>
        /// Gets or sets the placement of the automatic ToolTips.
        /// </summary>
        public AutoToolTipPlacement AutoToolTipPlacement
        {
            get { return (AutoToolTipPlacement)GetValue(AutoToolTipPlacementProperty); }
            set { SetValue(AutoToolTipPlacementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content of the automatic ToolTips.
        /// </summary>
        public object AutoToolTipContent
        {
            get { return GetValue(AutoToolTipContentProperty); }
            set { SetValue(AutoToolTipContentProperty, value); }
        }

        /// <summary>
        /// Gets the placement of the automatic ToolTip for a specified framework element.
        /// </summary>
        /// <param name="element">The framework element from which to get the placement of the automatic ToolTip.</param>
        /// <returns>One of the enumeration values that specifies the placement of the automatic ToolTip.</returns>
        public static AutoToolTipPlacement GetAutoToolTipPlacement(DependencyObject element)
        {
            // These accessors accept any DependencyObject, not only a ScrollBar. A null element
            // throws.
            if (element == null)
                throw new ArgumentNullException("element");

            return (AutoToolTipPlacement)element.GetValue(AutoToolTipPlacementProperty);
        }

        /// <summary>
        /// Sets the placement of the automatic ToolTip for a specified framework element.
        /// </summary>
        /// <param name="element">The framework element from which to set the placement of the automatic ToolTip.</param>
        /// <param name="placement">One of the enumeration values that specifies the placement of the automatic ToolTip.</param>
        public static void SetAutoToolTipPlacement(DependencyObject element, AutoToolTipPlacement placement)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(AutoToolTipPlacementProperty, placement);
        }

        /// <summary>
        /// Gets the content of the automatic ToolTip for a specified framework element.
        /// </summary>
        /// <param name="element">The framework element from which to get the content of the automatic ToolTip.</param>
        /// <returns>The content of the automatic ToolTip.</returns>
        public static object GetAutoToolTipContent(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return element.GetValue(AutoToolTipContentProperty);
        }

        /// <summary>
        /// Sets the content of the automatic ToolTip for a specified framework element.
        /// </summary>
        /// <param name="element">The framework element from which to set the the content of the automatic ToolTip.</param>
        /// <param name="content">The content of the automatic ToolTip.</param>
        public static void SetAutoToolTipContent(DependencyObject element, object content)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(AutoToolTipContentProperty, content);
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes
        /// (such as a rebuilding layout pass) call ApplyTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_autoToolTip != null)
            {
                // A rebuilt template brings a new Track and Thumb, so the cached ToolTip is
                // retargeted. With no Track, the target becomes null.
                _autoToolTip.PlacementTarget = Track != null ? Track.Thumb : null;
            }
        }

        #endregion

        #region Private Methods

        private static bool OnValidateAutoToolTipPlacement(object o)
        {
            AutoToolTipPlacement value = (AutoToolTipPlacement)o;

            // This rejects integers cast to AutoToolTipPlacement that are not one of its three
            // named values.
            return (value == AutoToolTipPlacement.None || value == AutoToolTipPlacement.TopLeft || value == AutoToolTipPlacement.BottomRight);
        }

        #region Event Handlers

        private static void OnThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            // For a class handler, sender is the ScrollBar instance that the event reached.
            ScrollBar scrollBar = sender as ScrollBar;

            if (scrollBar != null)
            {
                scrollBar.OnThumbDragStarted(e);
            }
        }

        /// <summary>
        /// Invoked when the Thumb.DragStarted event occurs.
        /// </summary>
        protected virtual void OnThumbDragStarted(DragStartedEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;

            // With placement None, the thumb's ToolTip is left alone and nothing is cached.
            if (thumb != null && AutoToolTipPlacement != AutoToolTipPlacement.None)
            {
                // Cache the Thumb's original ToolTip
                _thumbOriginalToolTip = thumb.ToolTip;

                // Update the auto tooltip
                if (_autoToolTip == null)
                {
                    _autoToolTip = new ToolTip();
                    _autoToolTip.Placement = PlacementMode.Custom;
                    _autoToolTip.PlacementTarget = thumb;
                    _autoToolTip.CustomPopupPlacementCallback = AutoToolTipCustomPlacementCallback;
                }

                // The ToolTip is assigned to the thumb before it is opened, so it opens against
                // that thumb.
                thumb.ToolTip = _autoToolTip;

                // The content is bound rather than copied, so changes to AutoToolTipContent during
                // the drag show up at once.
                Binding bindingContent = new Binding("AutoToolTipContent");
                bindingContent.Source = this;
                _autoToolTip.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, bindingContent);
                _autoToolTip.IsOpen = true;

                // Reposition the popup on the thumb
                RepositionPopup(_autoToolTip.Parent as Popup);
            }
        }

        private static void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            ScrollBar scrollBar = sender as ScrollBar;

            if (scrollBar != null)
            {
                scrollBar.OnThumbDragDelta(e);
            }
        }

        /// <summary>
        /// Invoked when the Thumb.DragDelta event occurs.
        /// </summary>
        protected virtual void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            Thumb originalSource = e.OriginalSource as Thumb;

            // Only the thumb of this bar's own Track is handled during the drag.
            if (Track != null && originalSource == Track.Thumb && AutoToolTipPlacement != AutoToolTipPlacement.None)
            {
                // The ToolTip is created here only if no drag start has created it yet. Its
                // content is bound the same way as at drag start.
                if (_autoToolTip == null)
                {
                    _autoToolTip = new ToolTip();
                    Binding bindingContent = new Binding("AutoToolTipContent");
                    bindingContent.Source = this;
                    _autoToolTip.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, bindingContent);
                }

                if (originalSource.ToolTip != _autoToolTip)
                {
                    originalSource.ToolTip = _autoToolTip;
                }

                if (!_autoToolTip.IsOpen)
                {
                    _autoToolTip.IsOpen = true;
                }

                // Reposition the popup on the thumb.
                RepositionPopup(_autoToolTip.Parent as Popup);
            }
        }

        private static void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            ScrollBar scrollBar = sender as ScrollBar;

            if (scrollBar != null)
            {
                scrollBar.OnThumbDragCompleted(e);
            }
        }

        /// <summary>
        /// Invoked when the Thumb.DragCompleted event occurs.
        /// </summary>
        protected virtual void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;

            if (thumb != null && AutoToolTipPlacement != AutoToolTipPlacement.None)
            {
                if (_autoToolTip != null)
                {
                    // The ToolTip is only closed, not discarded, so later drags reuse it.
                    _autoToolTip.IsOpen = false;
                }

                thumb.ToolTip = _thumbOriginalToolTip;
            }
        }

        #endregion

        private void RepositionPopup(Popup popup)
        {
            if (popup == null)
                return;

            if (_sPopupRepositonMethodInfo == null)
            {
                // Popup exposes no public way to move an open popup, so its non-public Reposition
                // method is looked up by reflection. A failed lookup leaves the field null, so it
                // is tried again on the next call, and repositioning is silently skipped.
                _sPopupRepositonMethodInfo = popup.GetType().GetMethod("Reposition", BindingFlags.NonPublic | BindingFlags.Instance);
            }

            if (_sPopupRepositonMethodInfo != null)
            {
                _sPopupRepositonMethodInfo.Invoke(popup, null);
            }
        }

        private CustomPopupPlacement[] AutoToolTipCustomPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            switch (AutoToolTipPlacement)
            {
                case AutoToolTipPlacement.TopLeft:
                    // The popup is centred on the thumb along the bar's axis. For example, a thumb
                    // 20 wide and a popup 60 wide give x = (20 - 60) * 0.5 = -20. A y of
                    // -popupHeight puts the popup just above the thumb.
                    if (Orientation == Orientation.Horizontal)
                        return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point((targetSize.Width - popupSize.Width) * 0.5, -popupSize.Height), PopupPrimaryAxis.Horizontal) };
                    else
                        return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point(-popupSize.Width, (targetSize.Height - popupSize.Height) * 0.5), PopupPrimaryAxis.Vertical) };

                case AutoToolTipPlacement.BottomRight:
                    if (Orientation == Orientation.Horizontal)
                        return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point((targetSize.Width - popupSize.Width) * 0.5, targetSize.Height), PopupPrimaryAxis.Horizontal) };
                    else
                        return new CustomPopupPlacement[] { new CustomPopupPlacement(new Point(targetSize.Width, (targetSize.Height - popupSize.Height) * 0.5), PopupPrimaryAxis.Vertical) };
            }

            // None, or any other value, gives no candidate positions.
            return new CustomPopupPlacement[] { };
        }

        private string GetAutoToolTipNumber()
        {
            // CurrentInfo may be read-only, and setting a property on it would throw, so a
            // writable clone is changed instead.
            NumberFormatInfo nfi = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();
            nfi.NumberDecimalDigits = 0;

            // "N" with zero decimals rounds and adds the culture's group separators. For example,
            // 1234.6 becomes "1,235" where the comma is the group separator.
            return Value.ToString("N", nfi);
        }

        #endregion

        #region Local Variables

        private ToolTip _autoToolTip;
        private object _thumbOriginalToolTip;
        /// <summary>
        /// Static, so one lookup result is shared by every ScrollBar instance.
        /// </summary>
        private static MethodInfo _sPopupRepositonMethodInfo;

        #endregion
    }

}
