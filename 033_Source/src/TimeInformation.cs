/*
 * Holds a task's scheduling data and expands it into concrete execution times. A one-off schedule
 * yields StartTime when it falls inside the search range. A recurrent schedule steps a day at a
 * time from StartTime, keeping its time of day, and picks days either by a daily interval or by a
 * weekday mask. It leaves out SkipExecutionTimes and stops at ExpireDate or ExpireCount. Setters
 * that change the schedule also raise NextExecutionTime through ResetNextExecutionTime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WELTETIX.TV.Tasks
{
  public abstract class TimeInformation : INotifyPropertyChanged
  {
    #region protected members

    /// <summary>
    /// MinValue means no start has been set, and the StartTime setter shifts EndTime only when the
    /// start is not MinValue; an EndTime of MaxValue means open-ended.
    /// </summary>
    protected DateTime m_StartTime = DateTime.MinValue;
    protected DateTime m_EndTime = DateTime.MaxValue;
    protected bool m_IsRecurrent = false;
    protected RecurrenceMode m_RecurrenceMode = RecurrenceMode.Weekdays;
    protected int m_Interval = 1;
    protected DaysOfWeek m_DaysOfWeek = 0;
    protected ExpireMode m_ExpireMode;
    protected DateTime m_InitialStartTime = DateTime.MinValue;
    protected DateTime m_ExpireDate = DateTime.MaxValue;
    protected int m_ExpireCount = 0;
    protected int m_ExecutionCount = 0;
    protected DateTime m_LastExecutionTime = DateTime.MinValue;
    protected DateTime m_NextExecutionTime = DateTime.MinValue;
    /// <summary>
    /// GetExecutionTimes matches entries by exact DateTime equality, so a skip entry must carry the
    /// occurrence's date and its time of day.
    /// </summary>
    protected IList<DateTime> m_SkipExecutionTimes = new List<DateTime>();

    #endregion

    #region ITimeInformation Members

    public virtual DateTime StartTime
    {
      get => m_StartTime;
      set
      {
        if (m_StartTime == value)
          return;
        // The duration is captured before the start moves. For example, a schedule from 10:00 to
        // 11:00 whose start is set to 12:00 ends at 13:00. A first start or an open end leaves
        // EndTime as it was.
        TimeSpan duration = Duration;
        bool hasStartTime = m_StartTime != DateTime.MinValue;
        m_StartTime = value;
        if (hasStartTime && m_EndTime != DateTime.MaxValue)
          m_EndTime = m_StartTime + duration; // assume a fixed duration
        OnPropertyChanged("StartTime");
        OnPropertyChanged("EndTime");
        ResetNextExecutionTime(); // remove the pre-calculated next execution time
      }
    }

    public virtual DateTime EndTime
    {
      get => m_EndTime;
      set
      {
        if (m_EndTime == value)
          return;
        m_EndTime = value;
        OnPropertyChanged("EndTime");
        OnPropertyChanged("Duration");
      }
    }

    /// <summary>
    /// Duration is derived rather than stored; setting it moves EndTime and keeps StartTime, so a
    /// duration of 2 hours from 10:00 gives an EndTime of 12:00.
    /// </summary>
    public virtual TimeSpan Duration
    {
      get => EndTime - StartTime;
      set
      {
        if (Duration == value)
          return;
        m_EndTime = m_StartTime + value;
        OnPropertyChanged("Duration");
        OnPropertyChanged("EndTime");
      }
    }

    public virtual bool IsRecurrent
    {
      get => m_IsRecurrent;
      set
      {
        if (m_IsRecurrent != value)
        {
          m_IsRecurrent = value;
          OnPropertyChanged("IsRecurrent");
          ResetNextExecutionTime(); // remove the pre-calculated next execution time
        }
      }
    }

    public virtual RecurrenceMode RecurrenceMode
    {
      get => m_RecurrenceMode;
      set
      {
        if (m_RecurrenceMode != value)
        {
          m_RecurrenceMode = value;
          OnPropertyChanged("RecurrenceMode");
          ResetNextExecutionTime(); // remove the pre-calculated next execution time
        }
      }
    }

    public virtual int Interval
    {
      get => m_Interval;
      set
      {
        if (m_Interval == value)
          return;
        m_Interval = value;
        OnPropertyChanged("Interval");
        ResetNextExecutionTime(); // remove the pre-calculated next execution time
      }
    }

    public virtual DaysOfWeek DaysOfWeek
    {
      get => m_DaysOfWeek;
      set
      {
        if (m_DaysOfWeek == value)
          return;
        m_DaysOfWeek = value;
        OnPropertyChanged("DaysOfWeek");
        ResetNextExecutionTime(); // remove the pre-calculated next execution time
      }
    }

    public virtual ExpireMode ExpireMode
    {
      get => m_ExpireMode;
      set
      {
        if (m_ExpireMode != value)
        {
          m_ExpireMode = value;
          OnPropertyChanged("ExpireMode");
          ResetNextExecutionTime(); // remove the pre-calculated next execution time
        }
      }
    }

    public virtual DateTime InitialStartTime
    {
      get => m_InitialStartTime;
      set
      {
        if (m_InitialStartTime != value)
        {
          m_InitialStartTime = value;
          OnPropertyChanged("InitialStartTime");
        }
      }
    }

    public virtual DateTime ExpireDate
    {
      get => m_ExpireDate;
      set
      {
        if (m_ExpireDate != value)
        {
          m_ExpireDate = value;
          OnPropertyChanged("ExpireDate");
          ResetNextExecutionTime(); // remove the pre-calculated next execution time
        }
      }
    }

    public virtual int ExpireCount
    {
      get => m_ExpireCount;
      set
      {
        if (m_ExpireCount != value)
        {
          m_ExpireCount = value;
          OnPropertyChanged("ExpireCount");
          ResetNextExecutionTime(); // remove the pre-calculated next execution time
        }
      }
    }

    public virtual int ExecutionCount
    {
      get => m_ExecutionCount;
      set
      {
        if (m_ExecutionCount != value)
        {
          m_ExecutionCount = value;
          OnPropertyChanged("ExecutionCount");
        }
      }
    }

    public virtual DateTime LastExecutionTime
    {
      get => m_LastExecutionTime;
      protected set
      {
        if (m_LastExecutionTime != value)
        {
          m_LastExecutionTime = value;
          OnPropertyChanged("LastExecutionTime");
        }
      }
    }

    /// <summary>
    /// Returns MaxValue when nothing qualifies, for example for a one-off task whose StartTime is
    /// before start.
    /// </summary>
    public DateTime GetNextExecutionTime(DateTime start)
    {
      // Efficient version because only need to calculate next execution time
      IList<DateTime> times = GetExecutionTimes(start, DateTime.MaxValue, true);
      return times.Count > 0 ? times[0] : DateTime.MaxValue;
    }

    public IList<DateTime> GetExecutionTimes(DateTime searchStart, DateTime searchEnd) => GetExecutionTimes(searchStart, searchEnd, false);

    #endregion

    #region ITimeInformationInternal Members

    public IList<DateTime> SkipExecutionTimes => m_SkipExecutionTimes;

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    protected virtual void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    #region private members

    private void ResetNextExecutionTime()
    {
      m_NextExecutionTime = DateTime.MinValue;
      OnPropertyChanged("NextExecutionTime");
    }

    #endregion

    #region protected methods

    protected IList<DateTime> GetExecutionTimes(DateTime searchStart, DateTime searchEnd, bool exitOnFirstFound)
    {
      List<DateTime> times = new List<DateTime>();

      if (!IsRecurrent)
      {
        if (StartTime >= searchStart && StartTime <= searchEnd)
          times.Add(StartTime);
        return times;
      }

      // An empty weekday mask can never match a day, so the loop is skipped.
      if (RecurrenceMode == RecurrenceMode.Weekdays && DaysOfWeek == DaysOfWeek.Never)
        return times;

      // Counts every occurrence from StartTime, including those before searchStart, so ExpireCount
      // limits the whole series and not just the window. For example, a daily series from Monday
      // with ExpireCount 3, searched from Wednesday, yields only Wednesday.
      int execCount = 0;
      for (DateTime day = StartTime; day <= searchEnd; day = day.AddDays(1.0))
      {
        // The comparison includes time of day, and an occurrence exactly at ExpireDate is still
        // kept.
        if (ExpireMode == ExpireMode.ExpireDate && day > ExpireDate)
          break;
        if (ExpireMode == ExpireMode.ExpireCount && execCount >= ExpireCount)
          break;
        // Checked at the top of the next pass, so at most one time is returned in this mode.
        if (exitOnFirstFound && times.Count > 0)
          break;

        switch (RecurrenceMode)
        {
          case RecurrenceMode.Daily:
            // With Interval 2 and StartTime Monday 08:00, days 0, 2 and 4 qualify, giving Monday,
            // Wednesday and Friday at 08:00. Skipped days do not count toward ExpireCount.
            int deltaDays = day.Subtract(StartTime).Days;
            if (deltaDays % Interval != 0 || m_SkipExecutionTimes.Contains(day))
              continue;
            execCount++;
            if (day >= searchStart)
              times.Add(day);
            break;
          case RecurrenceMode.Weekdays:
            // The mask bit is 1 shifted by System.DayOfWeek, where Sunday is 0, so bit 1 selects
            // Sunday and bit 2 selects Monday. Interval is not used in this mode.
            if (((int)DaysOfWeek & (1 << (int)day.DayOfWeek)) != 0 && !m_SkipExecutionTimes.Contains(day)) // only interested in recurrence if the days match up
            {
              execCount++;
              if (day >= searchStart)
                times.Add(day);
            }
            break;
        }
      }
      return times;
    }

    #endregion
  }
}
