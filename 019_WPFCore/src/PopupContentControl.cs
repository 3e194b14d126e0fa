using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// A base class for a content control with a popup whose visibility depends on IsPopupOpen --
    /// it is triggered by mouse-over.  Template includes a popup with name=PART_Popup.
    /// </summary>
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    public class PopupContentControl : HeaderedContentControl
    {
        public PopupContentControl()
        {
        }
        
        #region Dependency properties
        /// <summary>
        /// Dependency property for PopupPlacement.
        /// </summary>
        public static readonly DependencyProperty PopupPlacementProperty = DependencyProperty.Register(
                "PopupPlacement", typeof(PlacementMode), typeof(PopupContentControl), new UIPropertyMetadata(PlacementMode.Center));
        public static readonly DependencyProperty PopupHorizontalOffsetProperty = DependencyProperty.Register(
                "PopupHorizontalOffset", typeof(double), typeof(PopupContentControl), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty PopupVerticalOffsetProperty = DependencyProperty.Register(
                "PopupVerticalOffset", typeof(double), typeof(PopupContentControl), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty PopupAnimationProperty = DependencyProperty.Register(
                "PopupAnimation", typeof(PopupAnimation), typeof(PopupContentControl), new UIPropertyMetadata(PopupAnimation.Fade));
        /// <summary>
        /// Dependency property for IsPopupOpen.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
                "IsPopupOpen", typeof(bool), typeof(PopupContentControl),
                new UIPropertyMetadata(false, null, new CoerceValueCallback(OnCoerceIsPopupOpen)));
        public static readonly DependencyProperty IsPopupOpenOnEnterEnabledProperty = DependencyProperty.Register(
                "IsPopupOpenOnEnterEnabled", typeof(bool), typeof(PopupContentControl), new UIPropertyMetadata(true));
        /// <summary>
        /// Dependency property for PopupOpenDelay
        /// </summary>
        public static readonly DependencyProperty PopupOpenDelayProperty = DependencyProperty.Register(
                "PopupOpenDelay", typeof(TimeSpan), typeof(PopupContentControl), new UIPropertyMetadata(TimeSpan.FromMilliseconds(200)));
        #endregion
        #region Static constructor
        /// <summary>
        /// Static constructor
        /// </summary>
        static PopupContentControl()
        {
            // Makes the theme style keyed on this type apply, which supplies the template holding
            // PART_Popup.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupContentControl),
                                                                  new FrameworkPropertyMetadata(typeof(PopupContentControl)));
        }
        #endregion
        #region Properties
        /// <summary>
        /// The way the popup is anchored, e.g. to the popup or the mouse position.  
        /// See also PopupHorizontalOffset and PopupVerticalOffset for finer positioning.
        /// </summary>
        public PlacementMode PopupPlacement
        {
            get
            {
                return (PlacementMode)GetValue(PopupPlacementProperty);
            }
            set
            {
                SetValue(PopupPlacementProperty, value);
            }
        }
        /// <summary>
        /// Number to add to the x-coord of the popup (in addition to
        /// the effect of PopupPlacement.
        /// </summary>
        public double PopupHorizontalOffset
        {
            get
            {
                return (double)GetValue(PopupHorizontalOffsetProperty);
            }
            set
            {
                SetValue(PopupHorizontalOffsetProperty, value);
            }
        }
        /// <summary>
        /// Number to add to the y-coord of the popup (in addition to
        /// the effect of PopupPlacement.
        /// </summary>
        public double PopupVerticalOffset
        {
            get
            {
                return (double)GetValue(PopupVerticalOffsetProperty);
            }
            set
            {
                SetValue(PopupVerticalOffsetProperty, value);
            }
        }
        /// <summary>
        /// Animation for closing and opening popup.
        /// </summary>
        public PopupAnimation PopupAnimation
        {
            get
            {
                return (PopupAnimation)GetValue(PopupAnimationProperty);
            }
            set
            {
                SetValue(PopupAnimationProperty, value);
            }
        }
        /// <summary>
        /// Whether or not the popup is open.
        /// </summary>
        public bool IsPopupOpen
        {
            get
            {
                return (bool)GetValue(IsPopupOpenProperty);
            }
            set
            {
                SetValue(IsPopupOpenProperty, value);
            }
        }
        /// <summary>
        /// Whether or not the popup will open when the mouse enter the control.
        /// </summary>
        public bool IsPopupOpenOnEnterEnabled
        {
            get
            {
                return (bool)GetValue(IsPopupOpenOnEnterEnabledProperty);
            }
            set
            {
                SetValue(IsPopupOpenOnEnterEnabledProperty, value);
            }
        }
        /// <summary>
        /// The delay between the popup opening and the mouse entering the
        /// control.
        /// </summary>
        public TimeSpan PopupOpenDelay
        {
            get
            {
                return (TimeSpan)GetValue(PopupOpenDelayProperty);
            }
            set
            {
                SetValue(PopupOpenDelayProperty, value);
            }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Locate the help popup.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Null when the template has no Popup named PART_Popup; all popup wiring below is then
            // skipped and Popup stays null.
            m_Popup = GetTemplateChild("PART_Popup") as Popup;
            if (m_Popup != null)
            {
                // Anchors placement and offsets to this control rather than the popup's default
                // target.
                m_Popup.PlacementTarget = this;
                // Only consulted when the popup's Placement is Custom.
                m_Popup.CustomPopupPlacementCallback = OnCustomPlacePopup;
                m_Popup.MouseLeave += OnPopupMouseLeave;
                // Marks presses inside the popup as handled so handlers further along the route
                // skip them.
                m_Popup.MouseDown += OnPopupMouseDown;
            }
        }
        /// <summary>
        /// The Popup object.
        /// </summary>
        protected Popup Popup
        {
            get
            {
                return m_Popup;
            }
        }
        // Popup object
        Popup m_Popup;
        /// <summary>
        /// Callback to place the popup. Position it to the left
        /// or right depending on available space.
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        protected virtual CustomPopupPlacement[] OnCustomPlacePopup(
                Size popupSize, Size targetSize, Point offset)
        {
            // Null gives no custom positions; subclasses override to place the popup.
            return null;
        }
        /// <summary>
        /// Called just before the popup is opened.  Can override
        /// in order to set popup position.
        /// </summary>
        protected virtual void WillOpenPopup()
        {
        }
        #endregion
        #region Dependency Property callbacks
        /// <summary>
        /// Coerces IsOpen
        /// </summary>
        public static object OnCoerceIsPopupOpen(DependencyObject d, object baseValue)
        {
            // Runs on every coercion of true, including while already open, so overrides of
            // WillOpenPopup should tolerate repeated calls.
            if ((bool)baseValue)
            {
                ((PopupContentControl)d).WillOpenPopup();
            }
            // The value is never changed here; coercion serves only as a hook before opening.
            return baseValue;
        }
        #endregion
        #region Event handlers
        /// <summary>
        /// Mark mouse presses inside the popup as handled.
        /// </summary>
        private void OnPopupMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Turn off popup if the mouse leaves the popup while the popup is
        /// open.
        /// </summary>
        private void OnPopupMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the popup closes it just as leaving the control does.
            IsPopupOpen = false;
        }
        /// <summary>
        /// Perform this operation whenever the mouse cursor enters this control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // A disabled control, or one with opening on enter switched off, never opens or starts
            // the timer.
            if (IsEnabled && IsPopupOpenOnEnterEnabled)
            {
                TimeSpan interval = PopupOpenDelay;
                // A zero delay opens at once without creating a timer.
                if (interval.TotalMilliseconds == 0)
                {
                    IsPopupOpen = true;
                }
                else
                {
                    // The timer is created once and reused. Its interval is read only here, so a
                    // later change to PopupOpenDelay does not reach an existing timer.
                    if (m_DelayTimer == null)
                    {
                        m_DelayTimer = new DispatcherTimer();
                        m_DelayTimer.Interval = interval;
                        m_DelayTimer.Tick += (sender, ea) =>
                            {
                                // Focus comes before opening so that Escape, handled in OnKeyDown,
                                // reaches this control while the popup is shown.
                                Focus();
                                IsPopupOpen = true;
                                // Stopping after the first tick opens the popup once per mouse
                                // enter instead of every interval.
                                m_DelayTimer.Stop();
                                return;
                            };
                        m_DelayTimer.Start();
                    }
                    else
                    {
                        // Restarting starts the full delay again from this entry.
                        m_DelayTimer.Start();
                    }
                }
            }
        }
        // Used to delay the opening of the dialog
        DispatcherTimer m_DelayTimer;

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Stops a pending open so the popup cannot appear after the mouse has already left.
            if (m_DelayTimer != null)
            {
                m_DelayTimer.Stop();
            }
            // Closes the popup even when it was opened by setting IsPopupOpen directly.
            IsPopupOpen = false;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape)
            {
                IsPopupOpen = false;
                // Handled so an enclosing element does not act on the same Escape.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Override to focus this element when the left button is clicked.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Focus is taken before base handling so later key presses, Escape included, reach
            // this control.
            Focus();
            base.OnMouseLeftButtonDown(e);
        }
        #endregion
    }
}
