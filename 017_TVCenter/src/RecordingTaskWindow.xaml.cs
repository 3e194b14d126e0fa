/*
 * Edits one recording task in a dialog whose XAML binds to the window itself. The constructor
 * copies the task's values into dependency properties, and their change callbacks keep start, end,
 * duration, expiry bounds and the EPG entry consistent. The start and end offsets are bound
 * two-way straight to the task, and the chosen channel is written to it when the selector closes.
 * Every other field is copied back only in OnOK, which validates the input and then adds or
 * updates the task through TaskManager.Global, handling overlaps. A DispatcherTimer refreshes the
 * shown date while the window is open.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using WELTETIX.Misc;
using WELTETIX.Misc.IO;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Record;
using WELTETIX.TV.Tasks;
using WELTETIX.Translation;
using WELTETIX.WPFCore;

using MessageBox = WELTETIX.WPFCore.MessageBox;
using Util = WELTETIX.Misc.Util;


namespace TvApp
{
  public partial class RecordingTaskWindow : StandardDialog
  {
    #region Dependency properties

    /// <summary>
    /// The code-behind assigns this only after passing the text through ValidateDisplayName.
    /// </summary>
    public static readonly DependencyProperty DisplayNameProperty =
        DependencyProperty.Register("DisplayName", typeof(string), typeof(RecordingTaskWindow),
        new UIPropertyMetadata(null));

    /// <summary>
    /// Coerced into MinStartDateTime..MaxStartDateTime; each change moves EndDateTime, the end
    /// bounds, MinExpireDate and the EPG entry.
    /// </summary>
    public static readonly DependencyProperty StartDateTimeProperty =
        DependencyProperty.Register("StartDateTime", typeof(DateTime), typeof(RecordingTaskWindow),
        new FrameworkPropertyMetadata(DateTime.Now, OnStartDateTimeChanged, OnCoerceStartDateTime));

    /// <summary>
    /// Each change recomputes Duration from StartDateTime, with a floor of one minute.
    /// </summary>
    public static readonly DependencyProperty EndDateTimeProperty =
        DependencyProperty.Register("EndDateTime", typeof(DateTime), typeof(RecordingTaskWindow),
        new FrameworkPropertyMetadata(DateTime.Now, OnEndDateTimeChanged));

    /// <summary>
    /// Set by OnStartDateTimeChanged to start plus SettingsBag.RecordingTaskDurationMin.
    /// </summary>
    public static readonly DependencyProperty MinEndDateTimeProperty =
        DependencyProperty.Register("MinEndDateTime", typeof(DateTime), typeof(RecordingTaskWindow),
        new UIPropertyMetadata(DateTime.MinValue));

    public static readonly DependencyProperty MaxEndDateTimeProperty =
        DependencyProperty.Register("MaxEndDateTime", typeof(DateTime), typeof(RecordingTaskWindow),
        new UIPropertyMetadata(DateTime.MaxValue));

    /// <summary>
    /// DateTime.MaxValue is passed through unchanged by OnOK; any other date is stored as the last
    /// millisecond of that day.
    /// </summary>
    public static readonly DependencyProperty ExpireDateProperty = DependencyProperty.Register("ExpireDate",
      typeof (DateTime), typeof (RecordingTaskWindow), new UIPropertyMetadata(DateTime.MaxValue));

    public static readonly DependencyProperty MinExpireDateProperty = DependencyProperty.Register("MinExpireDate",
      typeof (DateTime), typeof (RecordingTaskWindow), new UIPropertyMetadata(DateTime.Now));

    /// <summary>
    /// OnDaysOfWeekChanged raises this to at least the number of selected weekdays.
    /// </summary>
    public static readonly DependencyProperty ExpireCountProperty = DependencyProperty.Register("ExpireCount",
      typeof (int), typeof (RecordingTaskWindow), new FrameworkPropertyMetadata(1));

    public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration",
      typeof (TimeSpan), typeof (RecordingTaskWindow), new FrameworkPropertyMetadata(TimeSpan.Zero, OnDurationChanged));

    public static readonly DependencyProperty EpgEntryCurrentProperty = DependencyProperty.Register("EpgEntryCurrent",
      typeof(IEpgEntry), typeof(RecordingTaskWindow), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// True only when the current EPG entry spans the present moment in UTC.
    /// </summary>
    public static readonly DependencyProperty HasEpgProgressProperty = DependencyProperty.Register("HasEpgProgress",
      typeof (bool), typeof (RecordingTaskWindow), new UIPropertyMetadata(false));

    public static readonly DependencyProperty DateStringProperty = DependencyProperty.Register("DateString",
      typeof (string), typeof (RecordingTaskWindow), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ShutDownTypeProperty = DependencyProperty.Register("ShutdownType",
      typeof(ShutdownType), typeof(RecordingTaskWindow), new FrameworkPropertyMetadata(ShutdownType.NoShutdown));

    /// <summary>
    /// While CanEdit is false, any later change is reverted to false asynchronously.
    /// </summary>
    public static readonly DependencyProperty IsRecurrentProperty = DependencyProperty.Register("IsRecurrent",
      typeof(bool), typeof(RecordingTaskWindow), new FrameworkPropertyMetadata(false, OnIsRecurrentChanged));

    public static readonly DependencyProperty RecurrenceModeProperty = DependencyProperty.Register("RecurrenceMode",
        typeof(RecurrenceMode), typeof(RecordingTaskWindow), new UIPropertyMetadata(RecurrenceMode.Weekly));

    public static readonly DependencyProperty ExpireModeProperty = DependencyProperty.Register("ExpireMode",
      typeof (ExpireMode), typeof (RecordingTaskWindow), new UIPropertyMetadata(ExpireMode.Always));

    /// <summary>
    /// A bit set where bit n is DayOfWeek n, so Sunday is 1 and Monday is 1 &lt;&lt; 1 = 2.
    /// </summary>
    public static readonly DependencyProperty DaysOfWeekProperty = DependencyProperty.Register("DaysOfWeek",
      typeof(DaysOfWeek), typeof(RecordingTaskWindow), new UIPropertyMetadata(DaysOfWeek.None, OnDaysOfWeekChanged));

    public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval",
      typeof(int), typeof(RecordingTaskWindow), new UIPropertyMetadata(1));

    /// <summary>
    /// False when the task is Running or Pending.
    /// </summary>
    public static readonly DependencyProperty CanEditProperty = DependencyProperty.Register("CanEdit",
      typeof(bool), typeof(RecordingTaskWindow), new UIPropertyMetadata(true));

    #endregion

    #region Private fields

    /// <summary>
    /// Computed once in the constructor and not refreshed later, although the timer keeps ticking
    /// while the dialog is open.
    /// </summary>
    private DateTime m_MinStartDateTime;
    private DateTime m_MaxStartDateTime;
    private TimeSpan m_MinDuration;
    private TimeSpan m_MaxDuration;
    /// <summary>
    /// Filled lazily by WeekDays.
    /// </summary>
    private DayOfWeek[] m_WeekDays;
    /// <summary>
    /// Only Daily and Weekly are offered, although the task may hold another mode.
    /// </summary>
    private RecurrenceModeList m_RecurrenceModeList = new RecurrenceModeList(new RecurrenceMode[] { RecurrenceMode.Daily, RecurrenceMode.Weekly });
    private ExpireModeList m_ExpireModeList = new ExpireModeList();
    private ShutdownTypesList m_ShutdownTypesList = new ShutdownTypesList();
    /// <summary>
    /// Edited in place: the offsets and the channel reach it at once, while the remaining fields
    /// are written only in OnOK.
    /// </summary>
    private IRecordingTask m_Task;
    /// <summary>
    /// Created on the first Loaded event and stopped in OnClosed.
    /// </summary>
    private DispatcherTimer m_Timer;

    #endregion

    #region ctor

    public RecordingTaskWindow(IRecordingTask task)
    {
      InitializeComponent();
      Loaded += OnLoaded;
      DataContext = this; // registered for binding;

      // The command parameter carries the weekday to flip; see OnToggleDayOfWeek.
      CommandBindings.Add(new CommandBinding(CmdToggleDayOfWeek, OnToggleDayOfWeek));

      m_Task = task;

      m_TextBoxTitle.KeyFilter = RegularExpression.CreateKeyFileName();
      // May be null when the source is not an IChannelBase.
      IChannelBase channel = task.Settings.Source as IChannelBase;
      m_ButtonChannel.Content = ChannelHelper.Channel2DisplayName(channel);

      m_MinStartDateTime = DateTime.Now.AddMinutes(1).CeilingMinute();
      m_MaxStartDateTime = new DateTime(2099, 12, 31, 23, 59, 59);

      m_MinDuration = SettingsBag.RecordingTaskDurationMin;
      m_MaxDuration = SettingsBag.RecordingTaskDurationMax;

      // The pickers write straight into the task's StartOffset and EndOffset properties, not into
      // window properties.
      SetBinding_TimeSpan(task, "StartOffset", m_TimeSpanPickerStartOffset);
      m_TimeSpanPickerStartOffset.MaxTimeSpan = SettingsBag.RecordingTaskOffsetMax;
      SetBinding_TimeSpan(task, "EndOffset", m_TimeSpanPickerEndOffset);
      m_TimeSpanPickerEndOffset.MaxTimeSpan = SettingsBag.RecordingTaskOffsetMax;

      // m_Task and m_MinStartDateTime must already be set here, because the StartDateTime coercion
      // reads both. Order matters: setting StartDateTime makes EndDateTime equal start plus the
      // still-zero Duration, which is floored to one minute. Setting Duration afterwards then
      // moves EndDateTime to start plus the real duration.
      DisplayName = ValidateDisplayName(m_Task.DisplayName);
      StartDateTime = m_Task.RealStartTime;
      Duration = m_Task.RealDuration;

      RecurrenceMode = m_Task.RecurrenceMode;
      // A task with no days gets today's bit; on a Wednesday (DayOfWeek 3) that is 1 << 3 = 8.
      DaysOfWeek = m_Task.DaysOfWeek != DaysOfWeek.None
        ? m_Task.DaysOfWeek
        : (DaysOfWeek)(1 << (int)DateTime.Now.DayOfWeek);
      Interval = m_Task.Interval;
      ExpireMode = m_Task.ExpireMode;
      ExpireDate = m_Task.ExpireDate;
      ExpireCount = m_Task.ExpireCount;
      ShutdownType = m_Task.ShutdownType;
      // This runs while CanEdit still holds its default of true, so the task's own value survives.
      // The revert in OnIsRecurrentChanged applies only to changes made after CanEdit is set
      // below.
      IsRecurrent = m_Task.IsRecurrent;

      DateString = DateTime.Now.ToLongDateString();
      CanEdit = task.State != TaskState.Running && task.State != TaskState.Pending;
    }

    #endregion

    #region Public properties

    public string DisplayName
    {
      get { return (string)GetValue(DisplayNameProperty); }
      set { SetValue(DisplayNameProperty, value); }
    }

    public DateTime MinStartDateTime
    {
      get { return m_MinStartDateTime; }
    }

    public DateTime MaxStartDateTime
    {
      get { return m_MaxStartDateTime; }
    }

    public DateTime StartDateTime
    {
      get { return (DateTime)GetValue(StartDateTimeProperty); }
      set { SetValue(StartDateTimeProperty, value); }
    }

    public DateTime EndDateTime
    {
      get { return (DateTime)GetValue(EndDateTimeProperty); }
      set { SetValue(EndDateTimeProperty, value); }
    }

    public DateTime MinEndDateTime
    {
      get { return (DateTime)GetValue(MinEndDateTimeProperty); }
      set { SetValue(MinEndDateTimeProperty, value); }
    }

    public DateTime MaxEndDateTime
    {
      get { return (DateTime)GetValue(MaxEndDateTimeProperty); }
      set { SetValue(MaxEndDateTimeProperty, value); }
    }

    public DateTime ExpireDate
    {
      get { return (DateTime)GetValue(ExpireDateProperty); }
      set { SetValue(ExpireDateProperty, value); }
    }

    public DateTime MinExpireDate
    {
      get { return (DateTime)GetValue(MinExpireDateProperty); }
      set { SetValue(MinExpireDateProperty, value); }
    }

    public int ExpireCount
    {
      get { return (int)GetValue(ExpireCountProperty); }
      set { SetValue(ExpireCountProperty, value); }
    }

    public TimeSpan Duration
    {
      get { return (TimeSpan)GetValue(DurationProperty); }
      set { SetValue(DurationProperty, value); }
    }

    public TimeSpan MinDuration
    {
      get { return m_MinDuration; }
    }

    public TimeSpan MaxDuration
    {
      get { return m_MaxDuration; }
    }

    public IEpgEntry EpgEntryCurrent
    {
      get { return (IEpgEntry)GetValue(EpgEntryCurrentProperty); }
      set { SetValue(EpgEntryCurrentProperty, value); }
    }

    public bool HasEpgProgress
    {
      get { return (bool)GetValue(HasEpgProgressProperty); }
      set { SetValue(HasEpgProgressProperty, value); }
    }

    public string DateString
    {
      get { return (string)GetValue(DateStringProperty); }
      set { SetValue(DateStringProperty, value); }
    }

    public ShutdownType ShutdownType
    {
      get { return (ShutdownType)GetValue(ShutDownTypeProperty); }
      set { SetValue(ShutDownTypeProperty, value); }
    }

    public ShutdownTypesList ShutdownTypesList
    {
      get { return m_ShutdownTypesList; }
    }

    public bool IsRecurrent
    {
      get { return (bool)GetValue(IsRecurrentProperty); }
      set { SetValue(IsRecurrentProperty, value); }
    }

    /// <summary>
    /// The revert is queued through the dispatcher rather than set inside this callback, so the
    /// current change finishes first. The queued false fires this callback again with CanEdit still
    /// false, which queues one more false. Because that value is unchanged, no further callback
    /// follows and the loop ends.
    /// </summary>
    private static void OnIsRecurrentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      RecordingTaskWindow win = (RecordingTaskWindow)d;

      if (win.CanEdit == false)
      {
        win.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
          (Util.EventHandlerT)delegate
          {
            win.IsRecurrent = false;
          });
      }
    }

    public RecurrenceMode RecurrenceMode
    {
      get { return (RecurrenceMode)GetValue(RecurrenceModeProperty); }
      set { SetValue(RecurrenceModeProperty, value); }
    }

    public RecurrenceModeList RecurrenceModeList
    {
      get { return m_RecurrenceModeList; }
    }

    public ExpireMode ExpireMode
    {
      get { return (ExpireMode)GetValue(ExpireModeProperty); }
      set { SetValue(ExpireModeProperty, value); }
    }

    public ExpireModeList ExpireModeList
    {
      get { return m_ExpireModeList; }
    }

    /// <summary>
    /// Orders the seven days starting from the current culture's first weekday. For example, with
    /// Monday (1) first, i = 6 gives (1 + 6) % 7 = 0, so Sunday comes last. The array is cached on
    /// the first read, so later culture changes are not reflected.
    /// </summary>
    public DayOfWeek[] WeekDays
    {
      get
      {
        if (m_WeekDays == null)
        {
          m_WeekDays = new DayOfWeek[7];
          DayOfWeek start = DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;
          for (int i = 0; i < 7; ++i)
          {
            DayOfWeek weekDay = (DayOfWeek)(((int)start + i) % 7);
            m_WeekDays[i] = weekDay;
          }
        }

        return m_WeekDays;
      }
    }

    public DaysOfWeek DaysOfWeek
    {
      get { return (DaysOfWeek)GetValue(DaysOfWeekProperty); }
      set { SetValue(DaysOfWeekProperty, value); }
    }

    public int Interval
    {
      get { return (int)GetValue(IntervalProperty); }
      set { SetValue(IntervalProperty, value); }
    }

    public bool CanEdit
    {
      get { return (bool)GetValue(CanEditProperty); }
      set { SetValue(CanEditProperty, value); }
    }

    /// <summary>
    /// Binds the picker's TimeSpan two-way to the given property path on source.
    /// </summary>
    private Binding SetBinding_TimeSpan(object source, string path, TimeSpanPicker picker)
    {
      Binding binding = new Binding(path);
      binding.Source = source;
      binding.Mode = BindingMode.TwoWay;

      picker.SetBinding(TimeSpanPicker.TimeSpanProperty, binding);

      return binding;
    }

    #endregion

    #region Public commands

    /// <summary>
    /// The parameter must be a boxed DayOfWeek or int, because OnToggleDayOfWeek unboxes it with a
    /// cast to int.
    /// </summary>
    public static RoutedCommand CmdToggleDayOfWeek = new RoutedCommand();

    #endregion

    #region Private properties

    /// <summary>
    /// Set while one of the end/duration callbacks writes the other property, so the mutual updates
    /// stop after one step.
    /// </summary>
    private bool IsInTimeChange { get; set; }

    #endregion

    #region Private methods

    /// <summary>
    /// For a missing or non-TV channel the EPG display is cleared. Otherwise the local start is
    /// converted to UTC for EpgHelper.GetNearEpg, and the found entry's UTC times are compared
    /// against DateTime.UtcNow.
    /// </summary>
    private void UpdateEpgForStartTime(DateTime startTime)
    {
      var channel = m_Task.Settings.Source as IChannelBase;

      if (channel == null || channel.ChannelType != ChannelType.Tv)
      {
        EpgEntryCurrent = null;
        HasEpgProgress = false;
        return;
      }

      IEpgEntry entry, near;
      EpgHelper.GetNearEpg(channel, startTime.ToUniversalTime(), out entry, out near);
      EpgEntryCurrent = entry;
      HasEpgProgress = entry != null && entry.StartTime <= DateTime.UtcNow && entry.EndTime >= DateTime.UtcNow;
    }

    /// <summary>
    /// The null check keeps repeated Loaded events from creating a second timer.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (m_Timer == null)
      {
        m_Timer = new DispatcherTimer();
        m_Timer.Interval = TimeSpan.FromSeconds(10);
        m_Timer.Tick += OnTimerTick;
        m_Timer.IsEnabled = true;
      }
    }

    /// <summary>
    /// Disabling the timer stops further ticks from updating the closed window.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      if (m_Timer != null)
      {
        m_Timer.IsEnabled = false;
        m_Timer = null;
      }

      base.OnClosed(e);
    }

    /// <summary>
    /// Flips one bit. With Mon|Wed = 2|8 = 10, toggling Wednesday (3) finds bit 8 set and leaves 10
    /// &amp; ~8 = 2.
    /// </summary>
    private void OnToggleDayOfWeek(object sender, ExecutedRoutedEventArgs e)
    {
      DaysOfWeek daysOfWeek = DaysOfWeek;
      DaysOfWeek value = (DaysOfWeek)(1 << (int)e.Parameter);

      if ((daysOfWeek & value) == 0)
        DaysOfWeek = daysOfWeek | value;
      else
        DaysOfWeek = daysOfWeek & ~value;
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
      DateString = DateTime.Now.ToLongDateString();
    }

    /// <summary>
    /// Keeps the duration fixed and moves the end: a start of 20:00 with 90 minutes gives an end of
    /// 21:30, and moving the start to 21:00 gives 22:30. The EndDateTime assignment re-enters
    /// OnEndDateTimeChanged, which derives the same duration unless it falls below one minute.
    /// </summary>
    private static void OnStartDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      RecordingTaskWindow window = (RecordingTaskWindow)d;

      DateTime start = (DateTime)e.NewValue;
      window.MinEndDateTime = start + SettingsBag.RecordingTaskDurationMin;
      window.MaxEndDateTime = start + SettingsBag.RecordingTaskDurationMax;
      window.EndDateTime = start + window.Duration;
      window.MinExpireDate = start.Date;
      window.UpdateEpgForStartTime(start);
    }

    /// <summary>
    /// A start in the past is raised to MinStartDateTime only for tasks that are not Running or
    /// Pending, so a task already recording keeps its real start. A start after MaxStartDateTime is
    /// always capped.
    /// </summary>
    private static object OnCoerceStartDateTime(DependencyObject d, object value)
    {
      RecordingTaskWindow window = (RecordingTaskWindow)d;

      DateTime start = (DateTime)value;
      if (start < window.MinStartDateTime && (window.m_Task == null || (window.m_Task.State != TaskState.Running && window.m_Task.State != TaskState.Pending)))
        return window.MinStartDateTime;
      if (start > window.MaxStartDateTime)
        return window.MaxStartDateTime;
      return value;
    }

    /// <summary>
    /// An end before the start yields a one-minute Duration. For example, start 20:00 and end 19:50
    /// give -10 minutes, which becomes 1. EndDateTime itself keeps the entered value, because the
    /// guard stops OnDurationChanged from recomputing it.
    /// </summary>
    private static void OnEndDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      RecordingTaskWindow window = (RecordingTaskWindow)d;

      DateTime end = (DateTime)e.NewValue;
      if (window.IsInTimeChange == true)
        return;

      window.IsInTimeChange = true;
      TimeSpan duration = end.Subtract(window.StartDateTime);
      if (duration.TotalMinutes < 1)
        duration = TimeSpan.FromMinutes(1);
      window.Duration = duration;
      window.IsInTimeChange = false;
    }

    /// <summary>
    /// Derives EndDateTime as StartDateTime plus the new duration. The guard prevents
    /// OnEndDateTimeChanged from recomputing the duration in turn.
    /// </summary>
    private static void OnDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      RecordingTaskWindow window = (RecordingTaskWindow)d;

      TimeSpan duration = (TimeSpan)e.NewValue;
      if (window.IsInTimeChange == true)
        return;

      window.IsInTimeChange = true;
      window.EndDateTime = window.StartDateTime + duration;
      window.IsInTimeChange = false;
    }

    /// <summary>
    /// Counts the set bits 0 to 6 and only ever raises ExpireCount. For example, Mon|Wed|Fri gives
    /// 3, lifting a count of 1 to 3, while clearing days never lowers it.
    /// </summary>
    private static void OnDaysOfWeekChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      RecordingTaskWindow window = (RecordingTaskWindow)d;

      DaysOfWeek daysOfWeek = (DaysOfWeek)e.NewValue;
      int cnt = 0;
      for (int i = 0; i <= 6; i++)
        if ((daysOfWeek & (DaysOfWeek)(1 << i)) != 0)
          cnt++;
      if (cnt > window.ExpireCount)
        window.ExpireCount = cnt;
    }

    /// <summary>
    /// Opens a channel popup centred on the channel button; the selection is applied in
    /// OnChannelSelectorViewClosed.
    /// </summary>
    private void OnButtonChannel_Click(object sender, RoutedEventArgs e)
    {
      ChannelSelectorView view = new ChannelSelectorView(m_Task.Settings.Source as IChannelBase);
      view.DoCheckAvailability = false;
      view.Width = 200;
      view.Height = 300;
      view.Placement = PlacementMode.Center;
      view.PlacementTarget = m_ButtonChannel;
      view.Closed += OnChannelSelectorViewClosed;
      view.IsOpen = true;
    }

    /// <summary>
    /// Reads EpgEntryCurrent without a null check, so it may only run while an entry is set. The
    /// start is changed only for editable tasks and is never set earlier than now: at 20:10, an
    /// entry that began at 20:00 gives a start of 20:10. The end and title always follow the entry.
    /// </summary>
    private void OnButtonEpgCurrentClicked(object sender, RoutedEventArgs e)
    {
      if (m_Task.State != TaskState.Running && m_Task.State != TaskState.Pending)
      {
        DateTime start = EpgEntryCurrent.StartTime.ToLocalTime();
        m_DateTimePickerStart.DateTime = start > DateTime.Now ? start : DateTime.Now;
      }
      m_DateTimePickerEnd.DateTime = EpgEntryCurrent.EndTime.ToLocalTime();
      DisplayName = ValidateDisplayName(EpgEntryCurrent.Title);
    }

    /// <summary>
    /// The new channel, possibly null, is written straight into the task. The title follows the
    /// channel only if it still equals the old channel's validated name: a title still reading
    /// "Channel A" becomes "Channel B", while a title the user typed is kept.
    /// </summary>
    private void OnChannelSelectorViewClosed(object sender, EventArgs e)
    {
      IChannelBase oldChannel = m_Task.Settings.Source as IChannelBase;
      IChannelBase newChannel = ((ChannelSelectorView)sender).CurrentChannel;
      string oldName = oldChannel != null ? ChannelHelper.Channel2DisplayName(oldChannel) : null;
      string newName = newChannel != null ? ChannelHelper.Channel2DisplayName(newChannel) : null;

      m_Task.Settings.Source = newChannel;
      m_ButtonChannel.Content = newName;
      UpdateEpgForStartTime(StartDateTime);

      if (DisplayName == ValidateDisplayName(oldName))
        DisplayName = ValidateDisplayName(newName);
    }

    /// <summary>
    /// A null name stays null; anything else goes through FileHelper.ValidateFilename with "_" as
    /// the second argument.
    /// </summary>
    private string ValidateDisplayName(string name)
    {
      if (name == null)
        return null;

      return FileHelper.ValidateFilename(name, "_");
    }

    /// <summary>
    /// Returns false on every validation failure, CTRL preview or declined overlap. It returns true
    /// after a successful save, and also when the task has no source, in which case nothing is
    /// validated or saved.
    /// </summary>
    protected override bool OnOK()
    {
      if (m_Task.Settings.Source == null)
        return true;

      if (string.IsNullOrEmpty(DisplayName))
      {
        MessageBox.Show(this, Translator.Global.Localize("RecordingTask.SelectTitle"));
        return false;
      }

      // A weekly recurrence with no weekdays selected is rejected; a daily recurrence ignores
      // DaysOfWeek here.
      if (IsRecurrent && RecurrenceMode == RecurrenceMode.Weekly && DaysOfWeek == DaysOfWeek.None)
      {
        MessageBox.Show(this, Translator.Global.Localize("RecordingTask.SelectDayOfWeek"));
        return false;
      }

      m_Task.DisplayName = DisplayName;
      // The start is passed through CeilingMinute before it is stored.
      m_Task.RealStartTime = StartDateTime.CeilingMinute();
      m_Task.RealDuration = Duration;
      m_Task.ShutdownType = ShutdownType;
      m_Task.IsRecurrent = IsRecurrent;
      m_Task.RecurrenceMode = RecurrenceMode;
      m_Task.DaysOfWeek = DaysOfWeek;
      m_Task.Interval = Interval;
      m_Task.ExpireMode = ExpireMode;
      m_Task.ExpireCount = ExpireCount;
      // A chosen date D becomes D at 23:59:59.999, so recordings on D itself still fall before the
      // expiry.
      m_Task.ExpireDate = ExpireDate == DateTime.MaxValue ? DateTime.MaxValue : ExpireDate.Date.AddDays(1).AddMilliseconds(-1);

      // An Id of -1 marks a task that is not yet known to TaskManager; only such tasks get
      // InitialStartTime, and they are added rather than updated.
      if (m_Task.Id == -1)
        m_Task.InitialStartTime = m_Task.RealStartTime;

      // Show the execution times if CTRL is pressed when OK button
      // is clicked
      if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
      {
        // The task fields have already been overwritten above, so the view shows the edited
        // schedule, but nothing is passed to TaskManager.
        ExecutionTimesView view = new ExecutionTimesView(m_Task);
        StandardDialog dialog = StandardDialog.CreateForFixedContent("Execution times", view, this);
        dialog.StandardDialogButtons = StandardDialogButtons.Close;
        dialog.ShowDialog();
        return false;
      }

      // remove epg data
      m_Task.Settings.EpgData = null;
      // The first attempt uses EditOptions.None, so any overlap is reported instead of accepted.
      IEditInfo result = m_Task.Id == -1 ? TaskManager.Global.Add(m_Task, EditOptions.None) : TaskManager.Global.Update(m_Task, EditOptions.None);

      // For overlaps that involve only the offsets, the user is asked and, on Yes, the same Add or
      // Update is repeated with AcceptConflicts.
      if (result.Result == EditResult.SuccessWithConflictsWithOffsets)
      {
        string message = Translator.Global.Localize("RecordingTask.OverlappingOffsets");
        MessageBoxResult dialogResult =
            MessageBox.Show(
                this,
                message,
                Translator.Global.Localize("App.Caption"),
                MessageBoxButton.YesNo);

        if (dialogResult != MessageBoxResult.Yes)
          return false;

        result = m_Task.Id == -1 ? TaskManager.Global.Add(m_Task, EditOptions.AcceptConflicts) : TaskManager.Global.Update(m_Task, EditOptions.AcceptConflicts);
      }

      // Any result still not Success, including that of the retry, lists each conflicting task as
      // its short start date and time, end time and name.
      if (result.Result != EditResult.Success)
      {
        string message = Translator.Global.Localize("RecordingTask.OverlappingTasks") + "\r\n";
        foreach (IRecordingTask task in result.Conflicts)
        {
          message += String.Format("\r\n{0} - {1} : {2}", task.RealStartTime.ToString("g"), task.RealEndTime.ToString("t"), task.DisplayName);
        }

        MessageBox.Show(
          this,
          message,
          Translator.Global.Localize("App.Caption"));
        return false;
      }
      return true;
    }

    #endregion
  }
}
