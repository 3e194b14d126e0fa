/*
 * Provides a WPF month calendar control that wraps a templated MonthCalendar part, feeds it a
 * 42-entry grid of CalendarDate items and keeps its selection in step with the SelectedDate
 * property. Changes to CurrentMonth, MinDate or MaxDate regenerate the grid in place through
 * UpdateVisibleDays. Selection travels both ways: a click in MonthCalendar writes SelectedDate,
 * and an outside change to SelectedDate is pushed back through RestoreSelection. The private state
 * flags stop these two paths from feeding each other while one is running. PageUp, PageDown and
 * the mouse wheel move CurrentMonth one month at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Threading;
using WELTETIX.WPFCore.Controls.Calendar;
using WELTETIX.Misc.Util;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Both parts are optional; every use of m_DayHeader and m_MonthCalendar checks for null, so a
    /// template without them still applies.
    /// </summary>
    [TemplatePart(Name = "PART_DayHeader", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "PART_MonthCalendar", Type = typeof(MonthCalendar))]
    public class CalendarControl : Control
    {
        /// <summary>
        /// Default item templates built on first need and then shared by every instance that leaves
        /// DayTemplate or DayHeaderTemplate unset.
        /// </summary>
        private static DataTemplate s_MonthCalendarDayTemplate;
        private static DataTemplate s_DayHeaderTemplate;
        /// <summary>
        /// This same array is the default value of DayNamesProperty, and the static constructor
        /// fills it afterwards, so every instance sees the names computed from the culture that is
        /// current when the type is initialised.
        /// </summary>
        private static string[] s_DayNames = new string[7];

        private MonthCalendar m_MonthCalendar;
        private ItemsControl m_DayHeader;
        /// <summary>
        /// Created lazily and then kept as the same instance, so MonthCalendar's ItemsSource stays
        /// bound to one collection while its items are rewritten in place.
        /// </summary>
        private ObservableCollection<CalendarDate> m_VisibleDays = null;
        /// <summary>
        /// Re-entrancy guards for the CurrentMonth and selection handlers, read and written only
        /// through GetStateFlag and SetStateFlag.
        /// </summary>
        private StateFlags m_StateFlags;

        /// <summary>
        /// Bound at class level in RegisterCommands: PageDown executes this command and PageUp
        /// executes CmdGotoNextMonth.
        /// </summary>
        public static RoutedCommand CmdGotoPreviousMonth = new RoutedCommand("CmdGotoPreviousMonth", typeof(CalendarControl));
        public static RoutedCommand CmdGotoNextMonth = new RoutedCommand("CmdGotoNextMonth", typeof(CalendarControl));

        [Flags]
        private enum StateFlags
        {
            /// <summary>
            /// Set while OnCurrentMonthChanged rebuilds the grid, so selection changes raised by
            /// that rebuild are ignored by OnMonthCalendarSelectionChanged.
            /// </summary>
            IsInMonthChange = 1,
            /// <summary>
            /// Set while OnMonthCalendarSelectionChanged writes SelectedDate, so
            /// OnSelectedDateChanged does not push that value back into MonthCalendar.
            /// </summary>
            IsInMonthCalendarSelectionChange = 2
        }

        #region Events

        public event RoutedPropertyChangedEventHandler<DateTime> CurrentMonthChanged
        {
            add { AddHandler(CurrentMonthChangedEvent, value); }
            remove { RemoveHandler(CurrentMonthChangedEvent, value); }
        }
        public static readonly RoutedEvent CurrentMonthChangedEvent = EventManager.RegisterRoutedEvent("CurrentMonthChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<DateTime>), typeof(CalendarControl));

        public event RoutedPropertyChangedEventHandler<DateTime?> SelectedDateChanged
        {
            add { AddHandler(SelectedDateChangedEvent, value); }
            remove { RemoveHandler(SelectedDateChangedEvent, value); }
        }
        public static readonly RoutedEvent SelectedDateChangedEvent = EventManager.RegisterRoutedEvent("SelectedDateChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<DateTime?>), typeof(CalendarControl));

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Null means no date is selected; the property may hold a date from any month, not only
        /// CurrentMonth.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(CalendarControl), new FrameworkPropertyMetadata(null, OnSelectedDateChanged));

        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        /// <summary>
        /// The DateTime.Now default is read once, when this metadata is created at type
        /// initialisation. The value is clamped to MinDate..MaxDate by OnCoerceCurrentMonth, and
        /// only its year and month decide which grid is shown.
        /// </summary>
        public static readonly DependencyProperty CurrentMonthProperty = DependencyProperty.Register("CurrentMonth", typeof(DateTime), typeof(CalendarControl), new FrameworkPropertyMetadata(DateTime.Now, OnCurrentMonthChanged, OnCoerceCurrentMonth));

        public DateTime CurrentMonth
        {
            get { return (DateTime)GetValue(CurrentMonthProperty); }
            set { SetValue(CurrentMonthProperty, value); }
        }

        /// <summary>
        /// Raising MinDate also re-coerces MaxDate and CurrentMonth, so both stay at or above it.
        /// </summary>
        public static readonly DependencyProperty MinDateProperty = DependencyProperty.Register("MinDate", typeof(DateTime), typeof(CalendarControl), new UIPropertyMetadata(DateTime.MinValue, OnMinDateChanged));

        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        /// <summary>
        /// Coerced so it never falls below MinDate; DateTime.MaxValue as default leaves the upper
        /// end open.
        /// </summary>
        public static readonly DependencyProperty MaxDateProperty = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(CalendarControl), new UIPropertyMetadata(DateTime.MaxValue, OnMaxDateChanged, OnCoerceMaxDate));

        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        public static readonly DependencyProperty DayContainerStyleProperty = DependencyProperty.Register("DayContainerStyle", typeof(Style), typeof(CalendarControl), new FrameworkPropertyMetadata(null, OnDayContainerStyleChanged));

        public Style DayContainerStyle
        {
            get { return (Style)GetValue(DayContainerStyleProperty); }
            set { SetValue(DayContainerStyleProperty, value); }
        }

        public static readonly DependencyProperty DayTemplateProperty = DependencyProperty.Register("DayTemplate", typeof(DataTemplate), typeof(CalendarControl), new FrameworkPropertyMetadata(null, OnDayTemplateChanged));

        public DataTemplate DayTemplate
        {
            get { return (DataTemplate)GetValue(DayTemplateProperty); }
            set { SetValue(DayTemplateProperty, value); }
        }

        public static readonly DependencyProperty DayHeaderTemplateProperty = DependencyProperty.Register("DayHeaderTemplate", typeof(DataTemplate), typeof(CalendarControl), new FrameworkPropertyMetadata(null, OnDayHeaderTemplateChanged));

        public DataTemplate DayHeaderTemplate
        {
            get { return (DataTemplate)GetValue(DayHeaderTemplateProperty); }
            set { SetValue(DayHeaderTemplateProperty, value); }
        }

        public static readonly DependencyProperty DayNamesProperty = DependencyProperty.Register("DayNames", typeof(string[]), typeof(CalendarControl), new UIPropertyMetadata(s_DayNames));

        /// <summary>
        /// Read-only from outside: there is no setter, and the value stays the shared array filled
        /// by GenerateDefaultDayNames.
        /// </summary>
        public string[] DayNames
        {
            get { return (string[])GetValue(DayNamesProperty); }
        }

        #endregion

        #region Routed Command Handlers

        private static void CanExecuteGotoPreviousMonth(object sender, CanExecuteRoutedEventArgs e)
        {
            CalendarControl monthCalendar = (CalendarControl)sender;
            e.CanExecute = true;
        }

        /// <summary>
        /// Moves back one month; the result is then clamped by CurrentMonth coercion, so at MinDate
        /// the command leaves the month where it is.
        /// </summary>
        private static void ExecuteGotoPreviousMonth(object sender, ExecutedRoutedEventArgs e)
        {
            CalendarControl monthCalendar = (CalendarControl)sender;
            monthCalendar.GotoMonthDelta(-1);
        }

        private static void CanExecuteGotoNextMonth(object sender, CanExecuteRoutedEventArgs e)
        {
            CalendarControl monthCalendar = (CalendarControl)sender;
            e.CanExecute = true;
        }

        private static void ExecuteGotoNextMonth(object sender, ExecutedRoutedEventArgs e)
        {
            CalendarControl monthCalendar = (CalendarControl)sender;
            monthCalendar.GotoMonthDelta(+1);
        }

        #endregion

        #region Dependency Property Handlers

        /// <summary>
        /// MaxDate is coerced before CurrentMonth because CurrentMonth's coercion clamps against
        /// MaxDate, which has to be valid first.
        /// </summary>
        private static void OnMinDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalendarControl calendar = (CalendarControl)d;

            calendar.CoerceValue(MaxDateProperty);
            calendar.CoerceValue(CurrentMonthProperty);

            // Only refresh the calendar if the new MinDate actually affects the months displayed
            if (((DateTime)e.OldValue).IsSameYearMonth(calendar.CurrentMonth) || ((DateTime)e.NewValue).IsSameYearMonth(calendar.CurrentMonth))
                calendar.UpdateVisibleDays();
        }

        /// <summary>
        /// The grid is rebuilt only when the old or new MaxDate falls in the month on screen, since
        /// IsSelectable flags are recomputed only during that rebuild.
        /// </summary>
        private static void OnMaxDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalendarControl calendar = (CalendarControl)d;

            calendar.CoerceValue(CurrentMonthProperty);

            // Only refresh the calendar if the new MaxDate actually affects the months displayed
            if (((DateTime)e.OldValue).IsSameYearMonth(calendar.CurrentMonth) || ((DateTime)e.NewValue).IsSameYearMonth(calendar.CurrentMonth))
                calendar.UpdateVisibleDays();
        }

        /// <summary>
        /// Example: with MinDate at the start of a year, a requested MaxDate earlier than that is
        /// replaced by MinDate itself, giving a one-day range.
        /// </summary>
        private static object OnCoerceMaxDate(DependencyObject d, object value)
        {
            CalendarControl calendar = (CalendarControl)d;
            DateTime requestedMaxDate = (DateTime)value;

            // MaxDate can never be less than MinDate
            DateTime minDate = calendar.MinDate;

            if (requestedMaxDate < minDate)
                return minDate;

            return value;
        }

        /// <summary>
        /// Runs after coercion has settled the new month. When year or month differs, it suppresses
        /// selection feedback, rebuilds the 42 grid entries and reapplies SelectedDate to the new
        /// grid before clearing the flag.
        /// </summary>
        private static void OnCurrentMonthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalendarControl calendar = (CalendarControl)d;
            DateTime oldValue = (DateTime)e.OldValue;
            DateTime newValue = (DateTime)e.NewValue;

            // If only the day component has changed, there is no need to update the MonthCalendar.Days property
            if (oldValue.IsSameYearMonth(newValue) == false)
            {
                // Used to prevent SelectedDate from being reset to null or some other selection
                // when the visible days are being generated
                calendar.SetStateFlag(StateFlags.IsInMonthChange, true);

                // Save selection, since it gets reset by the following group of actions
                // 1. Setting MonthCalendar.Day causes selection to be cleared (Day may have become visible or invisible)
                // 2. Setting ItemsSource also causes selection to be cleared
                calendar.RememberSelection();

                // Repopulate Days collection
                calendar.UpdateVisibleDays();

                // Restore selection.  Make selection visible/invisible if out/in of current MonthCalendar.Days
                calendar.RestoreSelection();

                // Cleared only after RestoreSelection, so the selection changes it causes are also
                // ignored by OnMonthCalendarSelectionChanged.
                calendar.SetStateFlag(StateFlags.IsInMonthChange, false);
            }

            // Raised for every CurrentMonth change, including ones that only move the day within
            // the same month.
            calendar.OnCurrentMonthChanged(oldValue, newValue);
        }

        /// <summary>
        /// Override point for subclasses; it bubbles CurrentMonthChangedEvent with the old and new
        /// values.
        /// </summary>
        protected virtual void OnCurrentMonthChanged(DateTime oldValue, DateTime newValue)
        {
            RoutedPropertyChangedEventArgs<DateTime> args = new RoutedPropertyChangedEventArgs<DateTime>(oldValue, newValue);
            args.RoutedEvent = CurrentMonthChangedEvent;
            RaiseEvent(args);
        }

        /// <summary>
        /// Compares full DateTime values, so with a MinDate in mid-month a request for the first of
        /// that month comes back as MinDate itself.
        /// </summary>
        private static object OnCoerceCurrentMonth(DependencyObject d, object value)
        {
            CalendarControl calendar = (CalendarControl)d;
            DateTime requestedCurrentMonth = (DateTime)value;

            // CurrentMonth cannot be less than MinDate
            if (requestedCurrentMonth < calendar.MinDate)
                return calendar.MinDate;

            // CurrentMonth cannot be greater than MaxDate
            if (requestedCurrentMonth > calendar.MaxDate)
                return calendar.MaxDate;

            return requestedCurrentMonth;
        }

        /// <summary>
        /// When the change comes from the user picking a day in MonthCalendar, that control already
        /// shows the selection, so RestoreSelection is skipped and only the event is raised.
        /// </summary>
        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CalendarControl calendar = (CalendarControl)d;

            if (calendar.GetStateFlag(StateFlags.IsInMonthCalendarSelectionChange) == false)
            {
                calendar.RestoreSelection();
            }

            calendar.OnSelectedDateChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }

        /// <summary>
        /// Override point for subclasses; it bubbles SelectedDateChangedEvent with the old and new
        /// values.
        /// </summary>
        protected virtual void OnSelectedDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            RoutedPropertyChangedEventArgs<DateTime?> args = new RoutedPropertyChangedEventArgs<DateTime?>(oldValue, newValue);
            args.RoutedEvent = SelectedDateChangedEvent;
            RaiseEvent(args);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Template re-application can swap in a new MonthCalendar part, so handlers on the
        /// previous part are detached first to stop it still writing SelectedDate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (m_MonthCalendar != null)
            {
                m_MonthCalendar.LayoutUpdated -= OnMonthCalendarLayoutUpdated;
                m_MonthCalendar.SelectionChanged -= OnMonthCalendarSelectionChanged;
                m_MonthCalendar = null;
            }

            // The as-cast leaves the field null if the part is missing or of another type; the
            // remaining code then skips MonthCalendar work.
            m_MonthCalendar = this.GetTemplateChild("PART_MonthCalendar") as MonthCalendar;

            if (m_MonthCalendar != null)
            {
                // use visible days as the items source collection so that CalendarControl's
                // ItemSource collection *appears* to be exactly the same as MonthCalendar's
                m_MonthCalendar.ItemsSource = VisibleDays;

                // update day template of MonthCalendar
                RefreshDayTemplate();

                // Handlers are attached after ItemsSource is set, so any selection reset caused by
                // assigning ItemsSource does not reach OnMonthCalendarSelectionChanged.
                m_MonthCalendar.LayoutUpdated += OnMonthCalendarLayoutUpdated;
                m_MonthCalendar.SelectionChanged += OnMonthCalendarSelectionChanged;
            }

            m_DayHeader = this.GetTemplateChild("PART_DayHeader") as ItemsControl;

            if (m_DayHeader != null)
                RefreshDayHeaderTemplate();

            // SelectedDate may have been set before a template existed, when RestoreSelection
            // returned early, so it is applied to the new part here.
            RestoreSelection();
        }

        /// <summary>
        /// Runs in the preview phase, so the wheel changes the month even when a child element
        /// would handle the wheel itself.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            // Math.Sign turns any wheel delta into -1, 0 or +1: scrolling forward (positive delta)
            // shows the next month, and a zero delta only resets CurrentMonth to the first of its
            // month.
            GotoMonthDelta(Math.Sign(e.Delta));
        }

        /// <summary>
        /// Turns a user selection in MonthCalendar into SelectedDate; selection changes caused by a
        /// month rebuild are ignored so they cannot overwrite SelectedDate.
        /// </summary>
        private void OnMonthCalendarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GetStateFlag(StateFlags.IsInMonthChange))
                return;

            SetStateFlag(StateFlags.IsInMonthCalendarSelectionChange, true);

            // Update your SelectedDate property according to the two related properties
            // SelectedDays and MonthCalendar.SelectedItem

            if (m_MonthCalendar.SelectedItem == null)
            {
                // Deselecting in MonthCalendar clears SelectedDate as well.
                SelectedDate = null;
            }
            else
            {
                // If the currently selected date ISN'T null then we are overwriting just the day portion
                // of the date.

                if (SelectedDate != null)
                    SelectedDate = ((DateTime)SelectedDate).ReplaceDate(((CalendarDate)m_MonthCalendar.SelectedItem).Date);
                else
                    SelectedDate = ((CalendarDate)m_MonthCalendar.SelectedItem).Date;

                // Need to scroll the calendar to new month if it applies to the selected item
                int monthDelta = CurrentMonth.CompareYearMonth((DateTime)SelectedDate);

                // Picking a grey filler day from a neighbouring month scrolls to that month. The
                // scroll is posted to the Dispatcher so it runs after this handler has returned
                // and the flag is cleared, since changing CurrentMonth rebuilds the grid and
                // selection from within it.
                if (monthDelta != 0)
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new EventHandlerT(() => GotoMonthDelta(monthDelta)));
            }

            SetStateFlag(StateFlags.IsInMonthCalendarSelectionChange, false);
        }

        private void OnMonthCalendarLayoutUpdated(object sender, EventArgs e)
        {

        }
        #endregion

        #region Fields

        /// <summary>
        /// OverrideMetadata runs before RegisterCommands, as RegisterCommands requires.
        /// </summary>
        static CalendarControl()
        {
            OverrideMetadata();
            RegisterCommands();
            // Fills the array that DayNamesProperty already holds as its default, so the names
            // appear without setting the property again.
            GenerateDefaultDayNames();
        }

        /// <summary>
        /// Any change to DayContainerStyle triggers the same rebuild of item templates as a change
        /// to DayTemplate.
        /// </summary>
        private static void OnDayContainerStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CalendarControl)d).RefreshDayTemplate();
        }

        private static void OnDayTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CalendarControl)d).RefreshDayTemplate();
        }

        private static void OnDayHeaderTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CalendarControl)d).RefreshDayHeaderTemplate();
        }

        private void RememberSelection()
        {
            
        }

        /// <summary>
        /// Selects the CalendarDate that matches SelectedDate when that date lies in CurrentMonth;
        /// otherwise MonthCalendar's selection is cleared.
        /// </summary>
        private void RestoreSelection()
        {
            // The order of events are very important to keep SelectedDay and SelectedDate in synch
            
            // Get out of here if we haven't generated the visual tree yet
            if (m_MonthCalendar == null)
                return;

            // Because of this month test, a selected date shown only as a filler day of an
            // adjacent month is not highlighted.
            if (SelectedDate != null && CurrentMonth.IsSameYearMonth((DateTime)SelectedDate))
            {
                DateTime test = (DateTime)SelectedDate;

                // Compares by year, month and day only, so a time part on SelectedDate does not
                // stop a match.
                foreach (CalendarDate day in VisibleDays)
                {
                    if (day.Date.IsSameYearMonthDay(test))
                    {
                        // Sets the same CalendarDate instance held in VisibleDays, which is what
                        // MonthCalendar's ItemsSource contains.
                        m_MonthCalendar.SelectedItem = day;
                        m_MonthCalendar.ItemContainerGenerator.ContainerFromItem(day);
                        return;
                    }
                }
            }

            // Reached when SelectedDate is null, lies outside CurrentMonth, or has no matching
            // entry in the grid.
            m_MonthCalendar.SelectedItem = null;
        }

        /// <summary>
        /// Clears with AND-NOT so other bits in m_StateFlags keep their values.
        /// </summary>
        private void SetStateFlag(StateFlags flag, bool set)
        {
            if (set == true)
                m_StateFlags |= flag;
            else
                m_StateFlags = m_StateFlags & ~flag;
        }

        /// <summary>
        /// Tests that every bit of flag is set, not just any of them.
        /// </summary>
        private bool GetStateFlag(StateFlags flag)
        {
            return (m_StateFlags & flag) == flag;
        }
        
        /// <summary>
        /// Does nothing until the MonthCalendar part exists; OnApplyTemplate calls it again once
        /// the part is found.
        /// </summary>
        private void RefreshDayTemplate()
        {
            if (m_MonthCalendar != null)
            {
                // If no day template has been set, create a default template
                // that simply binds the control to the day number.

                if (DayTemplate == null)
                {
                    // Built once on first need, then reused by every instance: a TextBlock bound
                    // to Date.Day of each CalendarDate, giving the day number.
                    if (s_MonthCalendarDayTemplate == null)
                    {
                        FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
                        factory.SetBinding(TextBlock.TextProperty, new Binding("Date.Day"));

                        s_MonthCalendarDayTemplate = new DataTemplate();
                        s_MonthCalendarDayTemplate.VisualTree = factory;
                    }

                    m_MonthCalendar.ItemTemplateSelector = null;
                    m_MonthCalendar.ItemTemplate = s_MonthCalendarDayTemplate;
                }
                else
                {
                    m_MonthCalendar.ItemTemplate = DayTemplate;
                }
            }
        }

        /// <summary>
        /// Does nothing until the PART_DayHeader part exists; OnApplyTemplate calls it again once
        /// the part is found.
        /// </summary>
        private void RefreshDayHeaderTemplate()
        {
            if (m_DayHeader != null)
            {
                if (DayHeaderTemplate == null)
                {
                    if (s_DayHeaderTemplate == null)
                    {
                        FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
                        // An empty path binds to the item itself, so each header item, such as a
                        // day name string, is shown centred as its own text.
                        factory.SetBinding(TextBlock.TextProperty, new Binding(""));
                        factory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);

                        s_DayHeaderTemplate = new DataTemplate();
                        s_DayHeaderTemplate.VisualTree = factory;
                    }

                    m_DayHeader.ItemTemplateSelector = null;
                    m_DayHeader.ItemTemplate = s_DayHeaderTemplate;
                }
                else
                {
                    m_DayHeader.ItemTemplate = DayHeaderTemplate;
                }
            }
        }

        /// <summary>
        /// Built on first read from the current month and culture; the setter replaces the field
        /// without updating MonthCalendar's ItemsSource.
        /// </summary>
        private ObservableCollection<CalendarDate> VisibleDays
        {
            get
            {
                if (m_VisibleDays == null)
                    m_VisibleDays = CreateVisibleDays(CurrentMonthFirstDate, CurrentMonthLastDate, FirstDayOfWeek);

                return m_VisibleDays;
            }

            set { m_VisibleDays = value; }
        }

        /// <summary>
        /// Rebuilds the grid for the current CurrentMonth, MinDate and MaxDate.
        /// </summary>
        private void UpdateVisibleDays()
        {
            // First build: a new collection is created and handed to MonthCalendar as ItemsSource,
            // if that part exists.
            if (m_VisibleDays == null)
            {
                // create a new observable collection, and update the visuals
                m_VisibleDays = CreateVisibleDays(CurrentMonthFirstDate, CurrentMonthLastDate, FirstDayOfWeek);

                if (m_MonthCalendar != null)
                    m_MonthCalendar.ItemsSource = VisibleDays;
            }
            else
            {
                // Later builds keep the existing CalendarDate instances and copy new values into
                // them index by index, so MonthCalendar keeps its item containers and ItemsSource.
                // This needs the new list to be at least as long as the old one; both normally
                // hold 42 entries.
                ObservableCollection<CalendarDate> dates = CreateVisibleDays(CurrentMonthFirstDate, CurrentMonthLastDate, FirstDayOfWeek);
                
                for (int i=0; i < m_VisibleDays.Count; i++)
                    m_VisibleDays[i].InternalUpdate(dates[i]);
            }
        }
        
        /// <summary>
        /// Example: on the 31st of a month, delta +1 first normalises to the 1st and then adds one
        /// month, giving the 1st of the next month, which is then clamped by CurrentMonth coercion.
        /// </summary>
        private void GotoMonthDelta(int delta)
        {
            DateTime firstMonthDay = new DateTime(CurrentMonth.Year, CurrentMonth.Month, 1);
            DateTime gotoMonth = firstMonthDay.AddMonths(delta);

            CurrentMonth = gotoMonth;
        }
        #endregion

        #region Calendar Generation

        #region Properties

        /// <summary>
        /// Taken from the thread's current culture on each read, unlike the day names, which are
        /// fixed at type initialisation.
        /// </summary>
        private DayOfWeek FirstDayOfWeek
        {
            get { return DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek; }
        }

        private DateTime CurrentMonthFirstDate
        {
            get { return new DateTime(CurrentMonth.Year, CurrentMonth.Month, 1); }
        }

        /// <summary>
        /// The last millisecond of the month; the fallback covers the last month DateTime can hold,
        /// where adding a month throws.
        /// </summary>
        private DateTime CurrentMonthLastDate
        {
            get
            {
                try
                {
                    return CurrentMonthFirstDate.AddMonths(1).AddMilliseconds(-1);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return DateTime.MaxValue;
                }
            }
        }
        #endregion

        #region Calendar Generation

        /// <summary>
        /// Builds the grid from leadingDate to trailingDate inclusive. With firstDate as the 1st of
        /// the month, leading is firstDate minus an offset k from 1 to 7, and trailing is firstDate
        /// plus 41 minus k, so the grid always holds 42 days.
        /// </summary>
        private ObservableCollection<CalendarDate> CreateVisibleDays(DateTime firstDate, DateTime lastDate, DayOfWeek firstDayOfWeek)
        {
            ObservableCollection<CalendarDate> dates = new ObservableCollection<CalendarDate>();

            DateTime leadingDate = CalculateLeadingDate(firstDate, firstDayOfWeek);
            DateTime trailingDate = CalculateTrailingDate(firstDate, lastDate, firstDayOfWeek);

            // Example: a month starting on a Friday with weeks starting on Sunday gives k = 5, so
            // leading is 5 days before the 1st and trailing is 36 days after it; 36 + 5 + 1 = 42
            // days.
            int totalDays = trailingDate.Subtract(leadingDate).Days + 1;

            for (int i = 0; i < totalDays; i++)
            {
                CalendarDate day = new CalendarDate(leadingDate.AddDays(i));
                // lastDate is the month's last millisecond and each generated date is at midnight,
                // so the final day of the month still counts as in the month.
                day.IsOtherMonth = day.Date < firstDate || day.Date > lastDate;
                // Days outside MinDate..MaxDate stay in the grid but are marked not selectable;
                // the check is made only at generation time.
                day.IsSelectable = day.Date.IsWithInRangeDateOnly(MinDate, MaxDate);

                dates.Add(day);
            }

            return dates;
        }

        /// <summary>
        /// endDate sits in the same month as startDate in every call here, so the offset computed
        /// below equals the leading offset and the two ends together span 42 days.
        /// </summary>
        private DateTime CalculateTrailingDate(DateTime startDate, DateTime endDate, DayOfWeek firstDayOfWeek)
        {
            try
            {
                DateTime endOfCalendar = new DateTime(endDate.Year, endDate.Month, 1);

                // nDaysBeforeFirstDate counts how many days before the start of the month of currentDate
                // that have to be on the calendar to ensure that the leading date is at the start of the week.  
                int nDaysBeforeFirstDate = CalculatePreviousMonthDays(startDate, endOfCalendar, firstDayOfWeek);

                // Each calendar must alway have 42 days on it (to maintain consistent height for all months).  Calculate
                // the offset from the start of the calendar, nDaysBeforeFirstDate days count as fillers from previous months
                // and 1 day to get last day of the month
                return endOfCalendar.AddDays(42 - nDaysBeforeFirstDate - 1);
            }
            catch (ArgumentOutOfRangeException) // Approximation of max date supported by DateTime class
            {
                // Reached when adding days runs past the end of DateTime's range in its last
                // month.
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Subtracting the offset lands on firstDayOfWeek, since the offset is the distance back
        /// from the 1st to that weekday, or a full week when the 1st already falls on it.
        /// </summary>
        private DateTime CalculateLeadingDate(DateTime startDate, DayOfWeek firstDayOfWeek)
        {
            try
            {
                // We don't solve for leading date directly.  Instead we count how many fillers from the previous
                // month we need to make sure that the firstDate is a firstDayOfWeek then decrement offset number
                // of days off of the firstDate to get the leading date.
                int offsetFromFirstDate = CalculatePreviousMonthDays(startDate, startDate, firstDayOfWeek);

                return startDate.AddDays(-offsetFromFirstDate);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Reached in the first month of DateTime's range, where going back runs below its
                // minimum.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns a value from 1 to 7, never 0, so every grid shows at least one filler day from
        /// the previous month.
        /// </summary>
        private int CalculatePreviousMonthDays(DateTime startDate, DateTime currentDate, DayOfWeek firstDayOfWeek)
        {
            int nPreviousMonthDays;

            // If the month starts on the first day of the week, a full week of the previous month is shown
            if (currentDate.Year == startDate.Year && currentDate.Month == startDate.Month && currentDate.DayOfWeek == firstDayOfWeek)
                nPreviousMonthDays = 7;
            else
            {
                // Number of days between the first day of the week and the day of week of currentDate, in the range [0,6]
                nPreviousMonthDays = ((int)currentDate.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
            }

            // Example: a month starting on Wednesday (3) with Monday (1) as first weekday gives (3
            // - 1 + 7) % 7 = 2 filler days; starting on Monday gives 7 instead of 0.
            return nPreviousMonthDays;
        }

        #endregion

        #endregion

        #region Initialization

        private static void RegisterCommands()
        {
            // Must invoke OverrideMetaData() before calling RegisterClassCommandBinding and RegisterClassInputBinding

            CommandManager.RegisterClassCommandBinding(typeof(CalendarControl), new CommandBinding(CmdGotoPreviousMonth, ExecuteGotoPreviousMonth, CanExecuteGotoPreviousMonth));
            // Class-level bindings apply to every CalendarControl. The second binding, on
            // MonthCalendar, applies to every MonthCalendar, and its command routes up to this
            // control's class command binding.
            CommandManager.RegisterClassInputBinding(typeof(CalendarControl), new InputBinding(CmdGotoPreviousMonth, new KeyGesture(Key.PageDown)));

            // Fix odd interaction with underlying MonthCalendar that eats the normal paging key binding
            CommandManager.RegisterClassInputBinding(typeof(MonthCalendar), new InputBinding(CmdGotoPreviousMonth, new KeyGesture(Key.PageDown)));

            CommandManager.RegisterClassCommandBinding(typeof(CalendarControl), new CommandBinding(CmdGotoNextMonth, ExecuteGotoNextMonth, CanExecuteGotoNextMonth));
            CommandManager.RegisterClassInputBinding(typeof(CalendarControl), new InputBinding(CmdGotoNextMonth, new KeyGesture(Key.PageUp)));

            // Fix odd interaction with underlying MonthCalendar that eats the normal paging key binding
            CommandManager.RegisterClassInputBinding(typeof(MonthCalendar), new InputBinding(CmdGotoNextMonth, new KeyGesture(Key.PageUp)));
        }

        /// <summary>
        /// The control itself takes no tab stop; Tab enters its content once, arrow keys stay
        /// inside, and its default style is looked up under its own type key.
        /// </summary>
        private static void OverrideMetadata()
        {
            IsTabStopProperty.OverrideMetadata(typeof(CalendarControl), new FrameworkPropertyMetadata(BooleanBoxes.FalseBox));
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(CalendarControl), new FrameworkPropertyMetadata(KeyboardNavigationMode.Contained));
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(CalendarControl), new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CalendarControl), new FrameworkPropertyMetadata(typeof(CalendarControl)));
        }

        /// <summary>
        /// Rotates the week so index 0 is the culture's first weekday. Example: with Monday (1)
        /// first, i = 6 gives (1 + 6) % 7 = 0, which is Sunday, at the end.
        /// </summary>
        private static void GenerateDefaultDayNames()
        {
            DateTimeFormatInfo currentInfo = DateTimeFormatInfo.CurrentInfo;
            DayOfWeek firstDayOfWeek = DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;

            // apply cultural customizations to days of the week
            for (int i = 0; i < 7; i++)
            {
                DayOfWeek day = (DayOfWeek)(((int)firstDayOfWeek + i) % 7);

                s_DayNames[i] = currentInfo.GetAbbreviatedDayName(day);
            }
        }
        #endregion

    }
}
