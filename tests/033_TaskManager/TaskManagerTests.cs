/*
 * Tests the task scheduler. One test checks recurrence arithmetic on a lone task. The others start
 * a TaskManager whose stored tasks, job file and log all live in a per-test temporary folder, add
 * tasks relative to the current time, and poll until the manager's timer has acted. They then
 * check task states and results, the job file and the log, and that a second manager started over
 * the same folder reloads the same tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Tasks;
using Xunit;

namespace Tests.TaskManagerTests
{
    /// <summary>
    /// A concrete BaseTask with no behaviour of its own; the configuration argument is ignored.
    /// </summary>
    public class PlainTask : BaseTask
    {
        public PlainTask(IConfiguration configuration) { }
    }

    public class TaskManagerTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tvc-tasks-" + Guid.NewGuid().ToString("N"));
        readonly InitData m_Init;

        public TaskManagerTests()
        {
            Directory.CreateDirectory(m_Dir);
            // The environment variable and both settings folders point at the temporary folder, so
            // the job file, the log and the stored task list land there.
            Environment.SetEnvironmentVariable("TVCENTER_TASKSDIR", m_Dir);
            m_Init = new InitData { AppSettingsFolder = m_Dir, UserSettingsFolder = m_Dir };
        }
        /// <summary>
        /// A failed delete is ignored so that cleanup cannot fail a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(m_Dir, true); } catch (IOException) { } }

        TaskManager Start()
        {
            // TaskManager is created through its non-public constructor with a single null
            // argument, giving each call its own instance.
            var tm = (TaskManager)Activator.CreateInstance(typeof(TaskManager), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { null }, null);
            // The executor object and arguments are set before Initialize, and the job file
            // written later must contain "-tasks".
            tm.SchedulerExecutorObject = "TVCenter.exe";
            tm.SchedulerExecutorArgs = new object[] { "-tasks" };
            tm.Initialize(m_Init);
            return tm;
        }

        static PlainTask Task(string name, DateTime start, TimeSpan duration)
        {
            return new PlainTask(null) { DisplayName = name, StartTime = start, EndTime = start + duration, Flags = TaskFlags.IgnoreSetStartTime };
        }

        /// <summary>
        /// Polls every 50 ms for at most 400 rounds, about 20 seconds. On timeout it returns
        /// quietly, so the asserts that follow report the failure.
        /// </summary>
        static void WaitFor(Func<bool> done) { for (int i = 0; i < 400 && !done(); i++) Thread.Sleep(50); }

        [Fact]
        public void RecurringTaskExecutionTimes()
        {
            PlainTask t = Task("News", new DateTime(2026, 1, 5, 20, 0, 0), TimeSpan.FromMinutes(15));
            t.IsRecurrent = true;
            t.RecurrenceMode = RecurrenceMode.Daily;
            t.Interval = 2;
            t.ExpireMode = ExpireMode.Count;
            t.ExpireCount = 3;
            // Every 2 days from day 5 with a count of 3 gives days 5, 7 and 9. Asked from day 6,
            // the next run is day 7 at the same 20:00 start.
            Assert.Equal(new[] { 5, 7, 9 }, t.GetExecutionTimes(new DateTime(2026, 1, 1), new DateTime(2026, 2, 1)).Select(d => d.Day).ToArray());
            Assert.Equal(new DateTime(2026, 1, 7, 20, 0, 0), t.GetNextExecutionTime(new DateTime(2026, 1, 6)));

            t.RecurrenceMode = RecurrenceMode.Weekly;
            t.DaysOfWeek = DaysOfWeek.Monday | DaysOfWeek.Friday;
            t.ExpireMode = ExpireMode.ExpireDate;
            t.ExpireDate = new DateTime(2026, 1, 20);
            // In this month days 5, 12 and 19 are Mondays and days 9 and 16 are Fridays. The next
            // Friday, day 23, lies past the expire date, and the count of 3 no longer applies
            // because ExpireMode changed.
            Assert.Equal(new[] { 5, 9, 12, 16, 19 }, t.GetExecutionTimes(new DateTime(2026, 1, 1), new DateTime(2026, 2, 1)).Select(d => d.Day).ToArray());
        }

        [Fact]
        public void EachMissedRecurrenceOfADailyTaskGetsItsOwnId()
        {
            TaskManager tm = Start();
            // Starting two days and one hour ago and repeating daily gives three occurrences
            // already over, about 49, 25 and 1 hours back.
            PlainTask daily = Task("Daily", DateTime.Now.AddDays(-2).AddHours(-1), TimeSpan.FromMinutes(10));
            daily.IsRecurrent = true;
            daily.RecurrenceMode = RecurrenceMode.Daily;
            tm.Add(daily, EditOptions.None);
            Func<IList<ITask>> missed = () => tm.GetTasks(typeof(ITask), TaskState.Missed, DateTime.MinValue, DateTime.MaxValue);
            WaitFor(() => missed().Count == 3);
            Assert.Equal(3, missed().Select(t => t.Id).Distinct().Count());
            tm.Terminate(m_Init);
        }

        [Fact]
        public void TimerPreparesRunsAndFinishesATaskMarksAPastOneMissedAndTheListReloads()
        {
            TaskManager tm = Start();
            var states = new List<TaskState>();
            // Only state changes of "Now" are kept. The handler locks the list because it may be
            // called on a thread other than the test's.
            tm.TaskStateChanged += t => { if (t.DisplayName == "Now") lock (states) states.Add(t.State); };
            // "Past" ended an hour ago, "Now" runs from 1 to 5 seconds from now, and "Later" is a
            // day away.
            long missedId = tm.Add(Task("Past", DateTime.Now.AddHours(-2), TimeSpan.FromHours(1)), EditOptions.None).TaskId;
            long nowId = tm.Add(Task("Now", DateTime.Now.AddSeconds(1), TimeSpan.FromSeconds(4)), EditOptions.None).TaskId;
            long laterId = tm.Add(Task("Later", DateTime.Now.AddDays(1), TimeSpan.FromHours(1)), EditOptions.None).TaskId;
            string job = Path.Combine(m_Dir, "WELTETIX.TV.TaskManager.job");
            // Waits until the job file is complete, treating an IOException while the file is
            // being written as "not yet".
            WaitFor(() => { try { return File.ReadAllText(job).Contains("</Job>"); } catch (IOException) { return false; } });

            Assert.Contains("-tasks", File.ReadAllText(job));
            // "Now" must pass through Prepared, Running and Done in exactly that order.
            Assert.Equal(new[] { TaskState.Prepared, TaskState.Running, TaskState.Done }, states.ToArray());
            Assert.Equal(TaskResult.Succeeded, tm.GetTask(nowId).Result);
            Assert.Equal(TaskState.Missed, tm.GetTask(missedId).State);
            Assert.Equal(TaskResult.Skipped, tm.GetTask(missedId).Result);
            Assert.Equal(TaskState.Scheduled, tm.GetTask(laterId).State);
            // With the other two tasks done or missed, NextExecutionTime is the start of "Later".
            Assert.Equal(tm.GetTask(laterId).StartTime, tm.NextExecutionTime);
            Assert.Contains("Run task Now", File.ReadAllText(Path.Combine(m_Dir, "TaskManager(1).log")));

            tm.Terminate(m_Init);
            TaskManager again = Start();
            // Undefined lets every state through, so dump lists all tasks, and the joined fields
            // must match between the first manager and the reloaded one.
            Func<TaskManager, string[]> dump = m => m.GetTasks(typeof(ITask), TaskState.Undefined, DateTime.MinValue, DateTime.MaxValue)
                .Select(t => string.Join("|", t.Id, t.DisplayName, t.StartTime.ToString("s"), t.EndTime.ToString("s"), t.State, t.Result, t.Flags)).ToArray();
            Assert.Equal(dump(tm), dump(again));
            Assert.Equal(3, dump(again).Length);
            // The removal shows up in the very next list.
            again.Remove(laterId);
            Assert.Equal(2, dump(again).Length);
            again.Terminate(m_Init);
        }
    }
}
