/*
 * Provides an editable date control that splits a nullable DateTime into Day, Month and Year
 * fields shown in three numeric text boxes, with a popup calendar for picking a date. DateTime is
 * the master value: its change callback copies its parts into Day, Month and Year under a guard
 * flag. Edits to a single part rebuild DateTime, clipped to MinDateTime and MaxDateTime, and queue
 * a later refresh when the edit could not be applied as typed. Opening the calendar pushes
 * DateTime into it, and a pick in it writes DateTime back and closes the popup. While the popup is
 * open, the control holds mouse capture so a click outside closes it; arrow keys and the mouse
 * wheel step the field that has focus or is under the mouse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Globalization;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Editable DateTime picker with a Calendar for selection of a date.
    /// </summary>
    [TemplatePart(Name = "PART_TextBoxYear", Type = typeof(DateTimeTextBox))]
    [TemplatePart(Name = "PART_TextBoxMonth", Type = typeof(DateTimeTextBox))]
    [TemplatePart(Name = "PART_TextBoxDay", Type = typeof(DateTimeTextBox))]
    [TemplatePart(Name = "PART_Calendar", Type = typeof(CalendarControl))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(CalendarControl))]
    public class DatePicker : Control
    {
        /// <summary>
        /// Day, month and year text boxes from the template; each is null until OnApplyTemplate
        /// finds a matching part, and every use checks for null.
        /// </summary>
        private DateTimeTextBox m_TextBoxDay;
        private DateTimeTextBox m_TextBoxMonth;
        private DateTimeTextBox m_TextBoxYear;

        /// <summary>
        /// The calendar and popup parts; OnApplyTemplate unhooks the old instances' events before
        /// taking new ones, so a reapplied template does not leave duplicate handlers.
        /// </summary>
        private CalendarControl m_CalendarControl;
        private Popup m_Popup;

        #region Dependency properties

        /// <summary>
        /// Identifies the <see cref="DateTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DateTimeProperty =
            DependencyProperty.Register("DateTime",
                                        typeof(DateTime?),
                                        typeof(DatePicker),
                                        new FrameworkPropertyMetadata(
                                            null,
                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            OnDateTimeChanged,
                                            OnCoerceDateTime,
                                            true, // is animation prohibited
                                            UpdateSourceTrigger.PropertyChanged
                                            )
                                        );

        /// <summary>
        /// Nullable date value, coerced by OnCoerceDateTime into the MinDateTime..MaxDateTime
        /// range. It binds two-way by default and pushes to the source on every change; null means
        /// no date, and Day, Month and Year then read 0.
        /// </summary>
        public DateTime? DateTime
        {
            get { return (DateTime?)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="MinDateTimeProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinDateTimeProperty =
            DependencyProperty.Register("MinDateTime",
                                        typeof(DateTime?),
                                        typeof(DatePicker),
                                        new FrameworkPropertyMetadata(null, OnMinDateTimeChanged));

        /// <summary>
        /// Lower bound; changing it re-coerces MaxDateTime first, because the maximum's coercion
        /// reads the minimum, and then DateTime.
        /// </summary>
        public DateTime? MinDateTime
        {
            get { return (DateTime?)GetValue(MinDateTimeProperty); }
            set { SetValue(MinDateTimeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="MaxDateTimeProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxDateTimeProperty =
            DependencyProperty.Register("MaxDateTime",
                                        typeof(DateTime?),
                                        typeof(DatePicker),
                                        new FrameworkPropertyMetadata(
                                            null,
                                            OnMaxDateTimeChanged,
                                            OnCoerceMaxDateTime)
                                        );

        /// <summary>
        /// Upper bound; its coercion lifts a value below MinDateTime up to the minimum, so a range
        /// is never inverted.
        /// </summary>
        public DateTime? MaxDateTime
        {
            get { return (DateTime?)GetValue(MaxDateTimeProperty); }
            set { SetValue(MaxDateTimeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="HasCalendarProperty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasCalendarProperty =
            DependencyProperty.RegisterAttached("HasCalendar",
                                                typeof(bool),
                                                typeof(DatePicker),
                                                new FrameworkPropertyMetadata((bool)true,
                                                FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Registered as an inherited attached property, so a value set on a container flows down
        /// to descendant elements unless they override it.
        /// </summary>
        public bool HasCalendar
        {
            get { return (bool)GetValue(HasCalendarProperty); }
            set { SetValue(HasCalendarProperty, value); }
        }

        /// <summary>
        /// Static accessor for the attached form; throws ArgumentNullException for a null element
        /// instead of failing inside GetValue.
        /// </summary>
        public static bool GetHasCalendar(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (bool)element.GetValue(HasCalendarProperty);
        }

        public static void SetHasCalendar(DependencyObject element, bool hasCalendar)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(HasCalendarProperty, hasCalendar);
        }
        
        /// <summary>
        /// Identifies the <see cref="IsCalendarOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCalendarOpenProperty =
            DependencyProperty.Register("IsCalendarOpen",
                                        typeof(bool),
                                        typeof(DatePicker),
                                        new FrameworkPropertyMetadata(false, OnIsCalendarOpenChanged));

        /// <summary>
        /// Opening refreshes the calendar from DateTime in OnIsCalendarOpenChanged; closing is
        /// driven by calendar selection, the keys in OnKeyDown and losing mouse capture.
        /// </summary>
        public bool IsCalendarOpen
        {
            get { return (bool)GetValue(IsCalendarOpenProperty); }
            set { SetValue(IsCalendarOpenProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Day"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DayProperty =
                DependencyProperty.Register("Day",
                                            typeof(int),
                                            typeof(DatePicker),
                                            new FrameworkPropertyMetadata(0,
                                                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                OnDayChanged)
                                                );

        /// <summary>
        /// Day of month mirrored from DateTime; 0 while DateTime is null. Setting it from outside
        /// goes through OnDayChanged, which rebuilds DateTime.
        /// </summary>
        public int Day
        {
            get { return (int)GetValue(DayProperty); }
            set { SetValue(DayProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Month"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MonthProperty =
                DependencyProperty.Register("Month",
                                            typeof(int),
                                            typeof(DatePicker),
                                            new FrameworkPropertyMetadata(0,
                                                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                OnMonthChanged)
                                                );

        public int Month
        {
            get { return (int)GetValue(MonthProperty); }
            set { SetValue(MonthProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Year"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty YearProperty =
                DependencyProperty.Register("Year",
                                            typeof(int),
                                            typeof(DatePicker),
                                            new FrameworkPropertyMetadata(0,
                                                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                OnYearChanged)
                                                );

        public int Year
        {
            get { return (int)GetValue(YearProperty); }
            set { SetValue(YearProperty, value); }
        }

        #endregion

        /// <summary>
        /// Points the default style key at this type, so the theme style for DatePicker supplies
        /// the template with the PART_ elements.
        /// </summary>
        static DatePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DatePicker), new FrameworkPropertyMetadata(typeof(DatePicker)));
        }

        /// <summary>
        /// The culture's short date pattern is read once here, so field order and digit formats are
        /// fixed for the control's lifetime.
        /// </summary>
        public DatePicker()
        {
            Init();
        }

        #region Public properties

        /// <summary>
        /// Read from the current culture on every get, unlike the position indexes, which Init
        /// fixes at construction.
        /// </summary>
        public string DateSeparator
        {
            get
            {
                return DateTimeFormatInfo.CurrentInfo.DateSeparator;
            }
        }

        /// <summary>
        /// Day's slot in the date layout: twice its section index in the short date pattern, so
        /// fields take even slots 0, 2, 4 and the odd numbers between them stay free.
        /// </summary>
        public int PositionIndexDay { get; private set; }

        public int PositionIndexMonth { get; private set; }

        public int PositionIndexYear { get; private set; }

        #endregion

        #region Call backs

        private static void OnDateTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((DatePicker)sender).UpdateDateTime();
        }

        /// <summary>
        /// A user edit of Day recomposes DateTime. It is skipped while UpdateDateTime is writing
        /// the parts, and ignored when DateTime is null, since there is nothing to combine with.
        /// </summary>
        private static void OnDayChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var datePicker = (DatePicker)sender;
            if (datePicker.IsInDateTimeChange)
            {
                return;
            }

            bool clipped = false;
            if (datePicker.DateTime != null)
            {
                DateTime dateTime = datePicker.DateTime.Value;
                try
                {
                    // An invalid combination throws, e.g. day 31 with month 2, and is caught
                    // below. Only year through second are carried over, so sub-second parts of the
                    // old value are not kept.
                    var newDateTime = new DateTime(dateTime.Year, dateTime.Month, datePicker.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
                    datePicker.DateTime = datePicker.GetClippedDateTime(newDateTime, out clipped);
                }
                catch
                {
                    clipped = true;
                }
            }
            // Worked case: DateTime is 2020-03-20, the maximum is 2020-03-20, and the user types
            // day 25. The value clips back to 2020-03-20, DateTime does not change, and no change
            // callback resets Day. The queued UpdateDateTime puts 20 back in the field; it also
            // restores the field after a caught exception.
            if (clipped)
            {
                datePicker.UpdateDateTimeInvoked();
            }
        }

        /// <summary>
        /// Same scheme as OnDayChanged with the month replaced: e.g. changing the month to 2 while
        /// the day is 30 throws and the fields are refreshed from the unchanged DateTime.
        /// </summary>
        private static void OnMonthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var datePicker = (DatePicker)sender;
            if (datePicker.IsInDateTimeChange)
            {
                return;
            }

            bool clipped = false;
            if (datePicker.DateTime != null)
            {
                DateTime dateTime = datePicker.DateTime.Value;
                try
                {
                    var newDateTime = new DateTime(dateTime.Year, datePicker.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
                    datePicker.DateTime = datePicker.GetClippedDateTime(newDateTime, out clipped);
                }
                catch
                {
                    clipped = true;
                }
            }
            if (clipped)
            {
                datePicker.UpdateDateTimeInvoked();
            }
        }

        /// <summary>
        /// Same scheme with the year replaced: e.g. 2020-02-29 with year 2021 throws, because 2021
        /// has no Feb 29, and the fields are then restored.
        /// </summary>
        private static void OnYearChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var datePicker = (DatePicker)sender;
            if (datePicker.IsInDateTimeChange)
            {
                return;
            }

            bool clipped = false;
            if (datePicker.DateTime != null)
            {
                DateTime dateTime = datePicker.DateTime.Value;
                try
                {
                    var newDateTime = new DateTime(datePicker.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
                    datePicker.DateTime = datePicker.GetClippedDateTime(newDateTime, out clipped);
                }
                catch
                {
                    clipped = true;
                }
            }
            if (clipped)
            {
                datePicker.UpdateDateTimeInvoked();
            }
        }

        /// <summary>
        /// The order matters: the maximum is re-coerced against the new minimum before DateTime is
        /// clamped against both.
        /// </summary>
        private static void OnMinDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var datePicker = (DatePicker)d;

            datePicker.CoerceValue(MaxDateTimeProperty);
            datePicker.CoerceValue(DateTimeProperty);
        }

        private static void OnMaxDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var datePicker = (DatePicker)d;

            datePicker.CoerceValue(DateTimeProperty);
        }

        /// <summary>
        /// WPF keeps the requested maximum as the base value. With Min 2020-05-01, setting Max to
        /// 2020-04-01 gives an effective 2020-05-01, and lowering Min below April later lets the
        /// requested April date take effect again.
        /// </summary>
        private static object OnCoerceMaxDateTime(DependencyObject d, object value)
        {
            var datePicker = (DatePicker)d;

            var maximum = (DateTime?)value;

            var minimum = (DateTime?)datePicker.MinDateTime;
            if (minimum != null && maximum != null && maximum.Value < minimum.Value)
            {
                return minimum;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// The minimum is checked first; since MaxDateTime is itself coerced to be at least the
        /// minimum, the two branches cannot conflict. A null value passes through unchanged.
        /// </summary>
        private static object OnCoerceDateTime(DependencyObject d, object value)
        {
            var datePicker = (DatePicker)d;

            DateTime? dateTime = (DateTime?)value;
            if (dateTime != null)
            {
                DateTime? minimum = datePicker.MinDateTime;
                DateTime? maximum = datePicker.MaxDateTime;
                if (minimum.HasValue && dateTime.Value < minimum.Value)
                {
                    dateTime = minimum;
                }
                else if (maximum.HasValue && dateTime.Value > maximum.Value)
                {
                    dateTime = maximum;
                }
            }

            return dateTime;
        }

        /// <summary>
        /// Acts only on opening. It scrolls the calendar to the month of DateTime and selects that
        /// date; with no date or no calendar part, the calendar keeps its own state.
        /// </summary>
        private static void OnIsCalendarOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var datePicker = (DatePicker)d;
            if ((bool)e.NewValue)
            {
                if (datePicker.m_CalendarControl != null)
                {
                    if (datePicker.DateTime != null)
                    {
                        datePicker.m_CalendarControl.CurrentMonth = datePicker.DateTime.Value;
                        // The flag makes OnCalendarControlSelectedDateChanged return early, so
                        // this programmatic selection neither rewrites DateTime nor sets
                        // IsCalendarOpen back to false.
                        datePicker.IgnoreSelectionChanged = true;
                        datePicker.m_CalendarControl.SelectedDate = datePicker.DateTime.Value;
                        datePicker.IgnoreSelectionChanged = false;
                    }
                }
            }
        }

        #endregion

        #region Code

        /// <summary>
        /// Splits the short date pattern at the first character of the culture's separator and
        /// classifies each section by the letter it contains. E.g. "dd.MM.yyyy" with "." gives day
        /// at 0 as "dd", month at 2 as "MM", year at 4 as "yyyy". A section without d, M or y is
        /// skipped.
        /// </summary>
        private void Init()
        {
            var dateTimeInfo = DateTimeFormatInfo.CurrentInfo;
            string dateFormat = dateTimeInfo.ShortDatePattern;
            string[] dateSections = dateFormat.Split(new char[] { dateTimeInfo.DateSeparator.ToCharArray()[0] });

            for (int i = 0; i < dateSections.Length; i++)
            {
                if (dateSections[i].Contains("d"))
                {
                    this.PositionIndexDay = 2*i;
                    DayFormat = dateSections[i];
                }
                else if (dateSections[i].Contains("M"))
                {
                    this.PositionIndexMonth = 2 * i;
                    MonthFormat = dateSections[i];
                }
                else if (dateSections[i].Contains("y"))
                {
                    this.PositionIndexYear = 2 * i;
                    YearFormat = dateSections[i];
                }
            }
        }

        /// <summary>
        /// Configures whichever text box parts exist: day limited to 1..31 and month to 1..12, both
        /// two characters wide. The year has a minimum of 1 and no maximum, and its width is the
        /// pattern length but at least 2, e.g. "yyyy" gives 4 and "yy" gives 2.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_TextBoxDay = GetTemplateChild("PART_TextBoxDay") as DateTimeTextBox;
            if (m_TextBoxDay != null)
            {
                m_TextBoxDay.MinValue = 1;
                m_TextBoxDay.MaxValue = 31;
                m_TextBoxDay.MaxLength = 2;
                m_TextBoxDay.NumberFormat = GetNumberFormat(DayFormat);
                m_TextBoxDay.MinWidthDigits = 2;
            }
            m_TextBoxMonth = GetTemplateChild("PART_TextBoxMonth") as DateTimeTextBox;
            if (m_TextBoxMonth != null)
            {
                m_TextBoxMonth.MinValue = 1;
                m_TextBoxMonth.MaxValue = 12;
                m_TextBoxMonth.MaxLength = 2;
                m_TextBoxMonth.NumberFormat = GetNumberFormat(MonthFormat);
                m_TextBoxMonth.MinWidthDigits = 2;
            }
            m_TextBoxYear = GetTemplateChild("PART_TextBoxYear") as DateTimeTextBox;
            if (m_TextBoxYear != null)
            {
                m_TextBoxYear.MinValue = 1;
                m_TextBoxYear.MaxLength = Math.Max(2, YearFormat.Length);
                m_TextBoxYear.NumberFormat = GetNumberFormat(YearFormat);
                m_TextBoxYear.MinWidthDigits = Math.Max(2, YearFormat.Length);
            }

            if (m_CalendarControl != null)
            {
                m_CalendarControl.SelectedDateChanged -= OnCalendarControlSelectedDateChanged;
            }
            m_CalendarControl = GetTemplateChild("PART_Calendar") as CalendarControl;
            if (m_CalendarControl != null)
            {
                m_CalendarControl.SelectedDateChanged += OnCalendarControlSelectedDateChanged;
            }

            if (m_Popup != null)
            {
                m_Popup.Opened -= OnPopupOpened;
                m_Popup.Closed -= OnPopupClosed;
            }
            m_Popup = GetTemplateChild("PART_Popup") as Popup;
            if (m_Popup != null)
            {
                m_Popup.Opened += OnPopupOpened;
                m_Popup.Closed += OnPopupClosed;
            }
        }

        /// <summary>
        /// Set only around the programmatic selection in OnIsCalendarOpenChanged, to tell that
        /// selection apart from a user pick.
        /// </summary>
        private bool IgnoreSelectionChanged { get; set; }

        /// <summary>
        /// A user pick goes through ReplaceDate on the existing value when there is one; otherwise
        /// the picked value is used directly. In both cases the popup then closes, even when the
        /// new selection is null.
        /// </summary>
        private void OnCalendarControlSelectedDateChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
        {
            if (IgnoreSelectionChanged)
            {
                return;
            }
            if (e.NewValue != null)
            {
                if (DateTime != null)
                {
                    this.DateTime = this.DateTime.Value.ReplaceDate(e.NewValue.Value);
                }
                else
                {
                    this.DateTime = e.NewValue;
                }
            }
            IsCalendarOpen = false;
        }

        private void OnPopupOpened(object sender, EventArgs e)
        {
            // SubTree capture routes mouse input anywhere on screen to this control while the
            // calendar shows, which is how outside clicks are detected in OnMouseDown.
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void OnPopupClosed(object sender, EventArgs e)
        {
            // Releases only a capture this control still holds, so a capture taken by some other
            // element is left alone.
            if (IsMouseCaptured)
            {
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// Runs when this control loses capture. If nothing now holds it, or the event's source is
        /// not inside this control, the calendar closes. Otherwise a descendant took it, and
        /// SubTree capture is taken back so outside clicks are still seen.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            if (Mouse.Captured != this)
            {
                if ((Mouse.Captured == null) || !IsAncestorOf(e.OriginalSource as DependencyObject))
                {
                    IsCalendarOpen = false;
                }
                else
                {
                    Mouse.Capture(this, CaptureMode.SubTree);
                }
            }
        }

        /// <summary>
        /// With capture held, a click that is not over the calendar releases capture.
        /// OnLostMouseCapture then sees no captured element and sets IsCalendarOpen to false.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (Mouse.Captured == this)
            {
                if ((m_CalendarControl != null) && !m_CalendarControl.IsMouseOver)
                {
                    Mouse.Capture(null);
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Builds a standard .NET integer format from the pattern section length: "dd" gives "D2",
        /// which pads 5 to "05", and "d" gives "D1", which pads nothing.
        /// </summary>
        private string GetNumberFormat(string format)
        {
            return string.Format("D{0}", format.Length);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!IsCalendarOpen)
            {
                if ((e.Key == Key.Up) || (e.Key == Key.Down))
                {
                    // If the calendar isn't open we handle the Up and Down keys differently.
                    // Normally they would change the calendar selection, but here we want them to change the
                    // DatePickerTextBox.
                    if (e.Key == Key.Up)
                    {
                        OnIncrease();
                    }
                    else
                    {
                        OnDecrease();
                    }
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// With the calendar open, Escape, Return and Tab only close it; the event is marked
        /// handled so it goes no further.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsCalendarOpen)
            {
                if ((e.Key == Key.Escape) || (e.Key == Key.Return) || (e.Key == Key.Tab))
                {
                    IsCalendarOpen = false;
                    e.Handled = true;
                    return;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Math.Sign turns any wheel delta into one step, e.g. 120 gives +1 and -240 gives -1. The
        /// first field under the mouse, checked as day, month then year, is the one stepped.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (m_TextBoxDay != null && m_TextBoxDay.IsMouseOver)
            {
                HandleIncDecDay(Math.Sign(e.Delta));
                return;
            }
            if (m_TextBoxMonth != null && m_TextBoxMonth.IsMouseOver)
            {
                HandleIncDecMonth(Math.Sign(e.Delta));
                return;
            }
            if (m_TextBoxYear != null && m_TextBoxYear.IsMouseOver)
            {
                HandleIncDecYear(Math.Sign(e.Delta));
                return;
            }
        }

        /// <summary>
        /// Steps the field that holds keyboard focus, checked as day, month then year; with none
        /// focused, nothing happens.
        /// </summary>
        private void OnIncrease()
        {
            if (m_TextBoxDay != null && m_TextBoxDay.IsKeyboardFocusWithin)
            {
                HandleIncDecDay(1);
                return;
            }
            if (m_TextBoxMonth != null && m_TextBoxMonth.IsKeyboardFocusWithin)
            {
                HandleIncDecMonth(1);
                return;
            }
            if (m_TextBoxYear != null && m_TextBoxYear.IsKeyboardFocusWithin)
            {
                HandleIncDecYear(1);
                return;
            }
        }

        private void OnDecrease()
        {
            if (m_TextBoxDay != null && m_TextBoxDay.IsKeyboardFocusWithin)
            {
                HandleIncDecDay(-1);
                return;
            }
            if (m_TextBoxMonth != null && m_TextBoxMonth.IsKeyboardFocusWithin)
            {
                HandleIncDecMonth(-1);
                return;
            }
            if (m_TextBoxYear != null && m_TextBoxYear.IsKeyboardFocusWithin)
            {
                HandleIncDecYear(-1);
                return;
            }
        }

        /// <summary>
        /// Steps the whole DateTime, so day 31 plus one rolls into the next month. Overflow past
        /// DateTime's range throws and is swallowed, leaving the value as it was; a null DateTime
        /// is not stepped.
        /// </summary>
        private void HandleIncDecDay(int delta)
        {
            try
            {
                if (DateTime != null)
                {
                    DateTime = GetClippedDateTime(DateTime.Value.AddDays(delta));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// AddMonths keeps the day where it can and otherwise uses the month's last day, e.g. Jan
        /// 31 plus one month is Feb 28 or 29; the result is then clipped to the range.
        /// </summary>
        private void HandleIncDecMonth(int delta)
        {
            try
            {
                if (DateTime != null)
                {
                    DateTime = GetClippedDateTime(DateTime.Value.AddMonths(delta));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// AddYears maps Feb 29 to Feb 28 in a non-leap year; exceptions at the edges of DateTime's
        /// range are swallowed like the other step methods.
        /// </summary>
        private void HandleIncDecYear(int delta)
        {
            try
            {
                if (DateTime != null)
                {
                    DateTime = GetClippedDateTime(DateTime.Value.AddYears(delta));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clips the <see cref="DateTime"/> value against the <see cref="MinDateTime"/> and 
        /// <see cref="MaxDateTime"/> properties.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="clipped">true if the requested date time was out of range and was clipped</param>
        /// <returns></returns>
        private DateTime GetClippedDateTime(DateTime dateTime, out bool clipped)
        {
            // Preset to true so both early returns report clipping; only a value that passes both
            // checks resets it. E.g. with Min 2020-01-01, an input of 2019-12-31 returns
            // 2020-01-01 with clipped true.
            clipped = true;

            if (MinDateTime != null)
            {
                if (dateTime < MinDateTime.Value)
                {
                    return MinDateTime.Value;
                }
            }
            if (MaxDateTime != null)
            {
                if (dateTime > MaxDateTime.Value)
                {
                    return MaxDateTime.Value;
                }
            }

            clipped = false;
            return dateTime;
        }

        /// <summary>
        /// Overload for callers that do not need to know whether clipping happened.
        /// </summary>
        private DateTime GetClippedDateTime(DateTime dateTime)
        {
            bool dummy;
            return GetClippedDateTime(dateTime, out dummy);
        }

        /// <summary>
        /// Queues UpdateDateTime on the dispatcher instead of calling it directly. The field
        /// refresh then runs after the current property change callback has returned and its value
        /// has settled.
        /// </summary>
        private void UpdateDateTimeInvoked()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateDateTime));
        }

        /// <summary>
        /// Copies DateTime into the three fields with the guard set. Without it, going from
        /// 2020-01-31 to 2020-02-29 would set Day 29 while Month is still 1, and OnDayChanged would
        /// rebuild DateTime from that mixed state.
        /// </summary>
        private void UpdateDateTime()
        {
            IsInDateTimeChange = true; 

            if (DateTime != null)
            {
                var dateTime = DateTime.Value;
                Day = dateTime.Day;
                Month = dateTime.Month;
                Year = dateTime.Year;
            }
            else
            {
                Day = 0;
                Month = 0;
                Year = 0;
            }

            IsInDateTimeChange = false; 
        }

        /// <summary>
        /// Guard read by OnDayChanged, OnMonthChanged and OnYearChanged so writes made by
        /// UpdateDateTime do not feed back into DateTime.
        /// </summary>
        private bool IsInDateTimeChange { get; set; }

        /// <summary>
        /// Pattern section for the day, e.g. "dd"; only its length is used, to pick the text box's
        /// digit format.
        /// </summary>
        private string DayFormat { get; set; } 

        private string MonthFormat { get; set; } 

        /// <summary>
        /// Pattern section for the year; its length sets the year box's format, width and maximum
        /// length, with a floor of 2.
        /// </summary>
        private string YearFormat { get; set; } 

        #endregion
    }
}
