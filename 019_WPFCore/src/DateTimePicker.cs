/*
 * A WPF control holding a nullable DateTime that is kept inside optional MinDateTime and
 * MaxDateTime bounds. The static constructor registers three dependency properties and a bubbling
 * routed event. Coercion callbacks clamp values, and change callbacks re-run coercion whenever a
 * bound moves. Any change of the effective DateTime, including one caused by clamping, is reported
 * through DateTimeChanged with the old and new values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;


namespace WELTETIX.WPFCore
{
	[DefaultEvent("DateTimeChanged")]
    [DefaultProperty("DateTime")]
	public class DateTimePicker:Control
	{
		#region ctor
		static DateTimePicker()
        {
            // Registered once per type. Bubbling lets an ancestor handle DateTimeChanged from any
            // picker below it.
            DateTimeChangedEvent = EventManager.RegisterRoutedEvent("DateTimeChanged", RoutingStrategy.Bubble,
                                                                         typeof(RoutedPropertyChangedEventHandler<DateTime?>), typeof(DateTimePicker));
            // Binds two-way by default and pushes to the source on each change rather than on
            // focus loss. Every assigned value passes through OnCoerceDateTime first, so the
            // stored value can differ from the one that was set.
            DateTimeProperty = DependencyProperty.Register(
                "DateTime",
                typeof(DateTime?),
                typeof(DateTimePicker),                
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDateTimeChanged, OnCoerceDateTime, true, UpdateSourceTrigger.PropertyChanged));
            // MinDateTime has no coercion of its own and may be set above MaxDateTime. That
            // conflict is resolved by coercing MaxDateTime up to it.
            MinDateTimeProperty = DependencyProperty.Register(
                "MinDateTime",
                typeof(DateTime?),
                typeof(DateTimePicker),
                new FrameworkPropertyMetadata(null, OnMinDateTimeChanged));
            MaxDateTimeProperty = DependencyProperty.Register(
                "MaxDateTime",
                typeof(DateTime?),
                typeof(DateTimePicker),
                new FrameworkPropertyMetadata(null, OnMaxDateTimeChanged, OnCoerceMaxDateTime));
            // Makes the control look up its default style under its own type key instead of the
            // one for Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker),
                                                     new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }
		#endregion

		#region Event

        public static readonly RoutedEvent DateTimeChangedEvent;

        [Category("Behavior")]
        public event RoutedPropertyChangedEventHandler<DateTime?> DateTimeChanged
        {
            add { AddHandler(DateTimeChangedEvent, value); }
            remove { RemoveHandler(DateTimeChangedEvent, value); }
        }

		#endregion Event

        #region DateTime
        public static readonly DependencyProperty DateTimeProperty;
        public DateTime? DateTime
        {
            get { return (DateTime?)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }
        #endregion DateTime

        #region MinDateTime
        public static readonly DependencyProperty MinDateTimeProperty;
        public DateTime? MinDateTime
        {
            get { return (DateTime?)GetValue(MinDateTimeProperty); }
            set { SetValue(MinDateTimeProperty, value); }
        }
        #endregion MinDateTime

        #region MaxDateTime
        public static readonly DependencyProperty MaxDateTimeProperty;
        public DateTime? MaxDateTime
        {
            get { return (DateTime?)GetValue(MaxDateTimeProperty); }
            set { SetValue(MaxDateTimeProperty, value); }
        }
        #endregion MaxDateTime

        #region OnDateTimeChanged

        private static void OnDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker ctrl = (DateTimePicker)d;
            ctrl.OnDateTimeChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }

        /// <summary>
        /// Virtual so a subclass can react before or instead of raising the event; overriding
        /// without calling the base suppresses DateTimeChanged. Reached only when the effective
        /// value really changes, so setting the same value again raises nothing.
        /// </summary>
        protected virtual void OnDateTimeChanged(DateTime? oldValue, DateTime? newValue)
        {
            RoutedPropertyChangedEventArgs<DateTime?> e = new RoutedPropertyChangedEventArgs<DateTime?>(oldValue, newValue);
            e.RoutedEvent = DateTimeChangedEvent;
            RaiseEvent(e);
        }

        #endregion OnDateTimeChanged

        #region OnMinDateTimeChanged

        /// <summary>
        /// Order matters: MaxDateTime is re-coerced first so it is not below the new minimum, then
        /// DateTime is clamped against both bounds. Example: Max 09:00 and DateTime 11:00, then Min
        /// is set to 10:00. Max becomes 10:00 first, so DateTime is clamped to 10:00; in the other
        /// order it would be clamped to the stale 09:00.
        /// </summary>
        private static void OnMinDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker ctrl = (DateTimePicker)d;
            ctrl.CoerceValue(MaxDateTimeProperty);
            ctrl.CoerceValue(DateTimeProperty);
        }

        #endregion OnMinDateTimeChanged

        #region OnMaxDateTimeChanged

        /// <summary>
        /// Moving the upper bound only needs DateTime clamped again, since the lower bound is not
        /// affected.
        /// </summary>
        private static void OnMaxDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker ctrl = (DateTimePicker)d;            
            ctrl.CoerceValue(DateTimeProperty);
        }

        #endregion OnMaxDateTimeChanged

        #region OnCoerceMaxDateTime

        /// <summary>
        /// Keeps MaxDateTime at or above MinDateTime by returning the minimum when a lower maximum
        /// is set. A null on either side leaves the value as given.
        /// </summary>
        private static object OnCoerceMaxDateTime(DependencyObject d, object value)
        {
            DateTimePicker ctrl = (DateTimePicker)d;
            DateTime? newValue = (DateTime?)value;
            DateTime? min = ctrl.MinDateTime;
            if (min != null && newValue != null && newValue.Value < min.Value)
            {
                return min;
            }
            return value;
        }

        #endregion OnCoerceMaxDateTime

        #region OnCoerceDateTime

        /// <summary>
        /// Clamps a non-null value into the range, checking the minimum first; null stays null so
        /// the picker can be empty. Example: with Min 1 Jan and Max 31 Jan, 5 Feb becomes 31 Jan
        /// and 20 Dec becomes 1 Jan. A missing bound is not checked.
        /// </summary>
        private static object OnCoerceDateTime(DependencyObject d, object value)
        {
            DateTimePicker ctrl = (DateTimePicker)d;
            DateTime? newValue = (DateTime?)value;
            if (newValue != null)
            {
                DateTime? min = ctrl.MinDateTime;
                DateTime? max = ctrl.MaxDateTime;
                if (min != null && newValue.Value < min.Value)
                {
                    newValue = min;
                }
                else if (max != null && newValue.Value > max.Value)
                {
                    newValue = max;
                }
            }
            return newValue;
        }

        #endregion OnCoerceDateTime
	}	
}
