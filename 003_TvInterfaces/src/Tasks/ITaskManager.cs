using System;
using System.Collections.Generic;
using WELTETIX.TV.Events;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.Tasks
{
	/// <summary>
	/// Add and Update report through IEditInfo instead of throwing on conflicts with other tasks.
	/// </summary>
	public interface ITaskManager
  {
    // add new task, recording, alarm, or event
    IEditInfo  Add(ITask task, EditOptions options);
    // update existing task, recording, alarm, or event
    IEditInfo  Update(ITask task, EditOptions options);

    // stop task/recording in progress
    void Stop(long taskId);
    // remove task, recording, alarm, or event
    void Remove(long taskId);

    // lists
    event DataChangedEventHandler  TaskListChanged;
    /// <summary>
    /// TaskStateChanged is raised per task; list membership changes go through TaskListChanged.
    /// </summary>
    event EventHandlerT<ITask>  TaskStateChanged;

    // query by user
    IList<ITask>    GetTasks(Type type, TaskState state, DateTime startTime, DateTime endTime);
    // query by daemon
    ITask           GetTask(long taskId);

    // scheduling
    DateTime        NextExecutionTime { get; }
    /// <summary>
    /// Executor object name and arguments are settable; NextExecutionTime and SchedulerPrerollTime
    /// are read-only.
    /// </summary>
    bool            CanShutdown { get; }
    string          SchedulerExecutorObject { get; set; }
    object[]        SchedulerExecutorArgs { get; set; }
    TimeSpan        SchedulerPrerollTime { get; }
  }
}
