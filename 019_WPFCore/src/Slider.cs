using System;
using System.Windows;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Inherits from <see cref="T:System.Windows.Controls.Slider"/> and adds several useful properties:
    /// <list type="bullet">
    /// <item><see cref="P:Slider.BeginDrag"/>: Allows custom code to be executed when the user <b>starts</b> dragging the thumb</item>
    /// <item><see cref="P:Slider.EndDrag"/>: Allows custom code to be executed when the user <b>stops</b> dragging the thumb</item>
    /// <item><see cref="P:Slider.IsSnapToValueEnabled"/>: Allows the slider to "snap" to predefined "favorite" values (see <see cref="F:SnapToValueList"/> and <see cref="P:Slider.SnapToValueRange"/>)</item>
    /// <item><see cref="P:Slider.AutoToolTipContent"/>: Allows custom tooltips to be automatically shown/hidden</item>
    /// <item><see cref="P:Slider.Command"/>: Allows Commands to be bound to the slider</item>
    /// <item><see cref="P:Slider.BeginDragCommand"/>: Allows custom code to be executed through Commands when the user <b>starts</b> dragging the thumb</item>
    /// <item><see cref="P:Slider.EndDragCommand"/>: Allows custom code to be executed through Commands when the user <b>stops</b> dragging the thumb</item>
    /// </list>
    /// </summary>
    public class Slider : System.Windows.Controls.Slider
    {
        #region Command

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(Slider), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Gets or sets the command to be executed repetitively while the slider is being dragged.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty BeginDragCommandProperty = DependencyProperty.Register("BeginDragCommand", typeof(ICommand), typeof(Slider), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Gets or sets the command to be executed when the user starts to drag the slider.
        /// </summary>
        public ICommand BeginDragCommand
        {
            get { return (ICommand)GetValue(BeginDragCommandProperty); }
            set { SetValue(BeginDragCommandProperty, value); }
        }

        public static readonly DependencyProperty EndDragCommandProperty = DependencyProperty.Register("EndDragCommand", typeof(ICommand), typeof(Slider), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Gets or sets the command to be executed when the user completes dragging the slider.
        /// </summary>
        public ICommand EndDragCommand
        {
            get { return (ICommand)GetValue(EndDragCommandProperty); }
            set { SetValue(EndDragCommandProperty, value); }
        }

        #endregion

        #region BeginDrag

        /// <summary>
        /// Occurs when the user starts dragging the thumb.
        /// </summary>
        public EventHandler BeginDrag;

        /// <summary>
        /// Read-only for callers; only the thumb drag overrides below set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsDraggingPropertyKey = DependencyProperty.RegisterReadOnly("IsDragging", typeof(bool), typeof(Slider), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsDraggingProperty = IsDraggingPropertyKey.DependencyProperty;
        /// <summary>
        /// Gets a value indicating whether the thumb of the slider is being dragged.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            private set { SetValue(IsDraggingPropertyKey, value); }
        }

        #endregion

        #region EndDrag
        /// <summary>
        /// Occurs when the user completes dragging the thumb.
        /// </summary>
        public EventHandler EndDrag;
        #endregion

        #region AutoToolTipContent
        /// <summary>
        /// Identifies the Slider.AutoToolTipContent dependency property.
        /// When this property is set, a ToolTip containing the property value is displayed next to the slider whenever the user is dragging the slider.
        /// </summary>
        public static readonly DependencyProperty AutoToolTipContentProperty = DependencyProperty.Register("AutoToolTipContent", typeof(string), typeof(Slider), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Gets or sets the auto tool tip content.
        /// </summary>
        public string AutoToolTipContent
        {
            get { return (string)GetValue(AutoToolTipContentProperty); }
            set { SetValue(AutoToolTipContentProperty, value); }
        }

        private ToolTip m_AutoToolTip;
        /// <summary>
        /// Reads the base Slider's private "_autoToolTip" field by reflection. While that field
        /// holds null the lookup is repeated on every access; once a tooltip is found it is cached.
        /// </summary>
        private ToolTip AutoToolTip
        {
            get
            {
                if (m_AutoToolTip == null)
                {
                    FieldInfo field = typeof(System.Windows.Controls.Slider).GetField(
                        "_autoToolTip",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                    m_AutoToolTip = field.GetValue(this) as ToolTip;
                }
                return m_AutoToolTip;
            }
        }

        #endregion

        #region SnapToValue

        /// <summary>
        /// Identifies the Slider.SnapToValueEnabled dependency property.
        /// When this property is set, the thumb will tend to "jump" (snap) to predefined values given in collection <see cref="F:SnapToValueList"/> within a given range (<see cref="F:SnapToValueRange"/>) around them.
        /// </summary>
        public static readonly DependencyProperty IsSnapToValueEnabledProperty = DependencyProperty.Register("IsSnapToValueEnabled", typeof(bool), typeof(Slider), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether to enable or disable the "snap" effect for various "hot" values. See <see cref="SnapToValueList"/>.
        /// </summary>
        public bool IsSnapToValueEnabled
        {
            get { return (bool)GetValue(IsSnapToValueEnabledProperty); }
            set { SetValue(IsSnapToValueEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies the Slider.SnapToValueRange dependency property.
        /// This dependency property defines the range (the distance from the favorite value to the right and to the left) in which the slider will jump to a <b>favorite</b> value when it is being dragged.
        /// </summary>
        public static readonly DependencyProperty SnapToValueRangeProperty = DependencyProperty.Register("SnapToValueRange", typeof(double), typeof(Slider), new FrameworkPropertyMetadata(0.5));

        /// <summary>
        /// Gets or sets the distance from the favorite value to the right and to the left in which the slider will jump to a <b>favorite</b> value when it is being dragged.
        /// </summary>
        public double SnapToValueRange
        {
            get { return (double)GetValue(SnapToValueRangeProperty); }
            set { SetValue(SnapToValueRangeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the list of <b>favorite</b> values to which it will jump.
        /// Transition to a <b>favorite</b> value works if <see cref="P:Slider.IsSnapToValueEnabled"/> is <b>True</b> <b>and</b> the current slider value is in range <see cref="F:SnapToValueRange"/> around a <b>favorite</b> value.
        /// </summary>
        public DoubleCollection SnapToValueList { get; set; }

        #endregion

        /// <summary>
        /// Snaps Value only while the thumb is being dragged and snapping is enabled. Presets are
        /// checked in list order and the first one whose open interval (preset - range, preset +
        /// range) contains the value wins, so with overlapping ranges the earlier entry takes
        /// priority. Example: range 0.5 and preset 10 turn 9.7 into 10, but 10.5 stays 10.5 because
        /// the bounds are exclusive. A range of 0 or less never snaps.
        /// </summary>
        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            Slider s = (Slider)d;
            if (s.IsSnapToValueEnabled && s.IsDragging)
            {
                double val = (double)baseValue;
                // Infinite or NaN values and a null list are returned unchanged.
                if (!double.IsInfinity(val) && !DoubleUtil.IsNaN(val) && s.SnapToValueList != null)
                {
                    foreach (double preset in s.SnapToValueList)
                    {
                        if (val > (preset - s.SnapToValueRange) && val < (preset + s.SnapToValueRange))
                            return preset;
                    }
                }
            }

            return baseValue;
        }

        static Slider()
        {
            // Adds coercion to the inherited Value property for this type. Coercion runs when
            // Value is set, so toggling IsDragging or IsSnapToValueEnabled on its own does not
            // re-snap the current value.
            RangeBase.ValueProperty.OverrideMetadata(typeof(Slider), new FrameworkPropertyMetadata((PropertyChangedCallback)null, new CoerceValueCallback(OnCoerceValue)));
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // Must be set before the base handler runs, so that any Value coercion during the drag
            // already sees IsDragging as true.
            IsDragging = true;

            // Order on drag start: BeginDrag event, then base handling, then BeginDragCommand,
            // then tooltip content.
            if (BeginDrag != null)
            {
                BeginDrag(this, EventArgs.Empty);
            }

            base.OnThumbDragStarted(e);

            ICommand command = BeginDragCommand;
            if (command != null)
            {
                // A RoutedCommand is executed with this slider as target so routing starts here;
                // other commands run with a null parameter. CanExecute is not consulted.
                if (command is RoutedCommand)
                    (command as RoutedCommand).Execute(null, this);
                else
                    command.Execute(null);
            }

            ApplyAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            // The base call moves the thumb first, so the Value passed to Command is the already
            // coerced (possibly snapped) value.
            base.OnThumbDragDelta(e);

            ICommand command = Command;
            if (command != null)
            {
                if (command is RoutedCommand)
                    (command as RoutedCommand).Execute(this.Value, this);
                else
                    command.Execute(this.Value);
            }

            // Re-applied on every delta so the custom text replaces the content the base tooltip
            // shows.
            ApplyAutoToolTipContent();
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            // Cleared before the base completes the drag, so values set from then on are no longer
            // snapped.
            IsDragging = false;

            if (EndDrag != null)
            {
                EndDrag(this, EventArgs.Empty);
            }

            base.OnThumbDragCompleted(e);

            ICommand command = EndDragCommand;
            if (command != null)
            {
                if (command is RoutedCommand)
                    (command as RoutedCommand).Execute(null, this);
                else
                    command.Execute(null);
            }
        }

        private void ApplyAutoToolTipContent()
        {
            // With AutoToolTipContent null the base tooltip content is left untouched.
            if (this.AutoToolTipContent != null && AutoToolTip != null)
            {
                AutoToolTip.Content = this.AutoToolTipContent;
                // Measuring again makes the tooltip recompute its desired size for the new
                // content.
                AutoToolTip.Measure(new System.Windows.Size(800, 600));
            }
        }
    }
}
