/*
 * Holds the shared state and behaviour of a scheduled task on top of the timing data from
 * TimeInformation. Each settable property raises PropertyChanged only when its value really
 * changes, and State also fires StateChanged. Serialize writes every property as an XML attribute,
 * and Deserialize reads them back through the same setters. CopyFrom copies another task's
 * properties and can subscribe to that task's change events so that later changes are mirrored
 * here by reflection. Prepare, Run and Stop move State through Prepare, Running and Finished.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;

namespace WELTETIX.TV.Tasks
{
  public abstract class BaseTask : TimeInformation, ITask, ITimeInformation, ITaskInternal
  {
    #region protected members

    /// <summary>
    /// -1 marks a task that has no Id yet; IsValid tests for exactly this value.
    /// </summary>
    protected long m_Id = -1L;
    protected string m_DisplayName;
    protected string m_Description;
    protected ShutdownType m_ShutdownType;
    protected TaskState m_State = TaskState.Waiting;
    /// <summary>
    /// No setter is exposed for progress, so it changes only through this field and stays 0 until
    /// something writes it.
    /// </summary>
    protected double m_Progress;
    protected TaskResult m_Result;
    protected TaskFlags m_Flags;

    #endregion

    #region ITask Members

    public virtual long Id
    {
      get => m_Id;
      set
      {
        if (m_Id == value)
          return;
        m_Id = value;
        OnPropertyChanged("Id");
      }
    }

    public virtual string DisplayName
    {
      get => m_DisplayName;
      set
      {
        if (m_DisplayName == value)
          return;
        m_DisplayName = value;
        OnPropertyChanged("DisplayName");
      }
    }

    public virtual string Description
    {
      get => m_Description;
      set
      {
        if (m_Description == value)
          return;
        m_Description = value;
        OnPropertyChanged("Description");
      }
    }

    public ShutdownType ShutdownType
    {
      get => m_ShutdownType;
      set
      {
        if (m_ShutdownType == value)
          return;
        m_ShutdownType = value;
        OnPropertyChanged("ShutdownType");
      }
    }

    public virtual TaskFlags Flags
    {
      get => m_Flags;
      set
      {
        if (m_Flags == value)
          return;
        m_Flags = value;
        OnPropertyChanged("Flags");
      }
    }

    public virtual double Progress => m_Progress;

    public virtual TaskResult Result
    {
      get => m_Result;
      set
      {
        if (m_Result == value)
          return;
        m_Result = value;
        OnPropertyChanged("Result");
        // StateText shows the translated Result once State is Finished, so a Result change must
        // also refresh anything bound to StateText.
        OnPropertyChanged("StateText");
      }
    }

    public virtual TaskState State
    {
      get => m_State;
      set
      {
        if (m_State == value)
          return;
        m_State = value;
        OnPropertyChanged("State");
        OnPropertyChanged("StateText");
        // StateChanged is raised after both property notifications, so handlers already see the
        // new State and StateText; the task itself is passed as the argument.
        if (StateChanged != null)
          StateChanged(this);
      }
    }

    public virtual string StateText
    {
      get
      {
        // For example, a Finished task shows its translated Result, while a Running task shows its
        // translated State.
        string state = State == TaskState.Finished
                         ? TranslatorHelper.EnumGetValue(typeof(TaskResult), Result)
                         : TranslatorHelper.EnumGetValue(typeof(TaskState), State);
        return state;
      }
    }

    public virtual bool IsValid => m_Id != -1L;

    public virtual void Serialize(XmlWriter writer)
    {
      // write our properties
      writer.WriteAttributeString("Id", Id.ToString());
      writer.WriteAttributeString("DisplayName", DisplayName);
      writer.WriteAttributeString("Description", Description);
      writer.WriteAttributeString("ShutdownType", ShutdownType.ToString());

      // Dates use the invariant culture, and Deserialize parses them with the same culture, so the
      // text round-trips whatever the machine's locale; enums are written by name, which is what
      // Enum.Parse reads back.
      writer.WriteAttributeString("StartTime", StartTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteAttributeString("EndTime", EndTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteAttributeString("IsRecurrent", IsRecurrent.ToString());
      writer.WriteAttributeString("RecurrenceMode", RecurrenceMode.ToString());
      writer.WriteAttributeString("Interval", Interval.ToString());
      writer.WriteAttributeString("DaysOfWeek", DaysOfWeek.ToString());
      writer.WriteAttributeString("ExpireMode", ExpireMode.ToString());
      writer.WriteAttributeString("ExpireCount", ExpireCount.ToString());
      writer.WriteAttributeString("InitialStartTime", InitialStartTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteAttributeString("ExpireDate", ExpireDate.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteAttributeString("ExecutionCount", ExecutionCount.ToString());
      writer.WriteAttributeString("LastExecutionTime", LastExecutionTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteAttributeString("Result", Result.ToString());
      writer.WriteAttributeString("State", State.ToString());
      writer.WriteAttributeString("Flags", Flags.ToString());

      // Two skip dates give "d1|d2|", which is trimmed to "d1|d2"; an empty list writes no
      // attribute at all.
      string skip = String.Empty;
      foreach (DateTime dt in SkipExecutionTimes)
        skip = skip + dt.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|";
      if (!String.IsNullOrEmpty(skip))
        writer.WriteAttributeString("SkipExecutionTimes", skip.TrimEnd('|'));
    }

    public virtual void Deserialize(XmlReader reader)
    {
      // Every attribute is optional: a missing one leaves the property at its current value. A
      // malformed value makes its Parse call throw, and properties assigned before it keep their
      // new values.
      string att = reader.GetAttribute("Id");
      if (att != null)
        Id = Int64.Parse(att);
      att = reader.GetAttribute("DisplayName");
      if (att != null)
        DisplayName = att;
      att = reader.GetAttribute("Description");
      if (att != null)
        Description = att;
      att = reader.GetAttribute("ShutdownType");
      if (att != null)
        ShutdownType = (ShutdownType)Enum.Parse(typeof(ShutdownType), att);

      // StartTime is set before EndTime because the StartTime setter shifts an existing EndTime to
      // keep the old duration; the EndTime assignment that follows restores the stored end.
      att = reader.GetAttribute("StartTime");
      if (att != null)
        StartTime = DateTime.Parse(att, System.Globalization.CultureInfo.InvariantCulture);
      att = reader.GetAttribute("EndTime");
      if (att != null)
        EndTime = DateTime.Parse(att, System.Globalization.CultureInfo.InvariantCulture);
      att = reader.GetAttribute("IsRecurrent");
      if (att != null)
        IsRecurrent = Boolean.Parse(att);
      att = reader.GetAttribute("RecurrenceMode");
      if (att != null)
        RecurrenceMode = (RecurrenceMode)Enum.Parse(typeof(RecurrenceMode), att);
      att = reader.GetAttribute("Interval");
      if (att != null)
        Interval = int.Parse(att);
      att = reader.GetAttribute("DaysOfWeek");
      if (att != null)
        DaysOfWeek = (DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), att);
      att = reader.GetAttribute("ExpireMode");
      if (att != null)
        ExpireMode = (ExpireMode)Enum.Parse(typeof(ExpireMode), att);
      att = reader.GetAttribute("ExpireCount");
      if (att != null)
        ExpireCount = Int32.Parse(att);
      att = reader.GetAttribute("InitialStartTime");
      if (att != null)
        InitialStartTime = DateTime.Parse(att, System.Globalization.CultureInfo.InvariantCulture);
      att = reader.GetAttribute("ExpireDate");
      if (att != null)
        ExpireDate = DateTime.Parse(att, System.Globalization.CultureInfo.InvariantCulture);
      att = reader.GetAttribute("LastExecutionTime");
      if (att != null)
        LastExecutionTime = DateTime.Parse(att, System.Globalization.CultureInfo.InvariantCulture);
      att = reader.GetAttribute("ExecutionCount");
      if (att != null)
        ExecutionCount = Int32.Parse(att);
      att = reader.GetAttribute("Result");
      if (att != null)
        Result = (TaskResult)Enum.Parse(typeof(TaskResult), att);
      att = reader.GetAttribute("State");
      // State is assigned through its property, so loading a task raises StateChanged just as Run
      // or Stop would.
      if (att != null)
        State = (TaskState)Enum.Parse(typeof(TaskState), att);
      att = reader.GetAttribute("Flags");
      if (att != null)
        Flags = (TaskFlags)Enum.Parse(typeof(TaskFlags), att);
      // Parsed dates are appended to the existing list without clearing it first, unlike in
      // CopyFrom.
      att = reader.GetAttribute("SkipExecutionTimes");
      if (!String.IsNullOrEmpty(att))
        foreach (string dt in att.Split('|'))
          SkipExecutionTimes.Add(DateTime.Parse(dt, System.Globalization.CultureInfo.InvariantCulture));
    }

    // Note that this copy is potentially shallow, please use with caution
    public virtual void CopyFrom(ITask other, bool bStayInSync)
    {
      // Every value goes through its setter, so each real change raises its own notifications.
      // StartTime is copied before EndTime for the same reason as in Deserialize. When bStayInSync
      // is true, this task also subscribes to other's PropertyChanged, and OnTaskPropertyChanged
      // then mirrors later changes.
      Id = other.Id;
      DisplayName = other.DisplayName;
      Description = other.Description;
      ShutdownType = other.ShutdownType;
      StartTime = other.StartTime;
      EndTime = other.EndTime;
      IsRecurrent = other.IsRecurrent;
      RecurrenceMode = other.RecurrenceMode;
      Interval = other.Interval;
      DaysOfWeek = other.DaysOfWeek;
      InitialStartTime = other.InitialStartTime;
      ExpireMode = other.ExpireMode;
      ExpireDate = other.ExpireDate;
      ExpireCount = other.ExpireCount;
      ExecutionCount = other.ExecutionCount;
      LastExecutionTime = other.LastExecutionTime;
      Result = other.Result;
      State = other.State;
      Flags = other.Flags;
      // The list is cleared and refilled with other's entries, so this task keeps its own list
      // rather than sharing other's.
      SkipExecutionTimes.Clear();
      foreach (DateTime skip in other.SkipExecutionTimes)
        SkipExecutionTimes.Add(skip);

      // Although this shouldn't really be considered semantically part of copy,
      // keep in sync to save us having to write 2 copy methods
      if (bStayInSync)
        (other as INotifyPropertyChanged).PropertyChanged += OnTaskPropertyChanged;
    }

    /// <summary>
    /// Raised by the State setter with this task as the argument whenever State actually changes.
    /// </summary>
    public event EventHandlerT<ITask> StateChanged;

    #endregion

    #region private methods

    /// <summary>
    /// Looks up the changed property by name on this task's own type. If that property is writable,
    /// it reads the value from the sender and assigns it here through the setter, which raises this
    /// task's own notification in turn. Names with no writable property here, such as StateText or
    /// NextExecutionTime, are ignored.
    /// </summary>
    private void OnTaskPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Keep our copy synced whenever the original changes
      PropertyInfo prop = GetType().GetProperty(e.PropertyName);
      if (prop != null && prop.CanWrite)
      {
        object value = prop.GetValue(sender, null); // note null index
        prop.SetValue(this, value, null);  // note null index
      }
    }

    #endregion

    /// <summary>
    /// Prepare, Run and Stop change State only through its setter, so each step raises
    /// StateChanged.
    /// </summary>
    public virtual void Prepare() => State = TaskState.Prepare;

    public virtual void Run()
    {
      // State changes before LastExecutionTime is stamped with local time, so StateChanged
      // handlers still see the previous execution time.
      State = TaskState.Running;
      LastExecutionTime = DateTime.Now;
    }

    public virtual void Stop() => State = TaskState.Finished;
  }
}
