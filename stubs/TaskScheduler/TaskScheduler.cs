// Stands in for the old Task Scheduler 1.0 library (namespace TaskScheduler: ScheduledTasks, Task, RunOnceTrigger,
// TaskFlags). It keeps each job as "<name>.job" (an XML file: program, parameters, account, flags, run times) in the
// folder TVCENTER_TASKSDIR names, else LocalApplicationData/WELTETIX/Tasks. Nothing here starts the program or wakes the PC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TaskScheduler
{
    [Flags]
    public enum TaskFlags { Interactive = 0x1, RunOnlyIfLoggedOn = 0x2000, SystemRequired = 0x1000 }

    public abstract class Trigger { internal abstract DateTime Begin { get; } }

    public class RunOnceTrigger : Trigger
    {
        readonly DateTime m_Time;
        public RunOnceTrigger(DateTime runTime) { m_Time = runTime; }
        internal override DateTime Begin { get { return m_Time; } }
    }

    public class TriggerList : List<Trigger> { }

    public class Task
    {
        readonly string m_File;
        string m_Account;
        internal Task(string file) { m_File = file; Triggers = new TriggerList(); Parameters = ""; }
        public string ApplicationName { get; set; }
        public string Parameters { get; set; }
        public TaskFlags Flags { get; set; }
        public TriggerList Triggers { get; private set; }
        /// <summary>
        /// The password is ignored and Save writes only the account name. The Task Scheduler
        /// library passes both to the scheduler so the task runs under that account.
        /// </summary>
        public void SetAccountInformation(string accountName, string password) { m_Account = accountName; }
        public void Save()
        {
            new XElement("Job", new XAttribute("Application", ApplicationName ?? ""), new XAttribute("Parameters", Parameters ?? ""),
                new XAttribute("Account", m_Account ?? ""), new XAttribute("Flags", Flags),
                Triggers.Select(t => new XElement("RunOnce", t.Begin.ToString("o")))).Save(m_File);
        }
    }

    public class ScheduledTasks
    {
        readonly string m_Dir;
        public ScheduledTasks()
        {
            m_Dir = Environment.GetEnvironmentVariable("TVCENTER_TASKSDIR");
            if (string.IsNullOrEmpty(m_Dir))
                m_Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WELTETIX", "Tasks");
            Directory.CreateDirectory(m_Dir);
        }
        string FileOf(string name) { return Path.Combine(m_Dir, name + ".job"); }
        public string[] GetTaskNames() { return Directory.GetFiles(m_Dir, "*.job").Select(Path.GetFileName).ToArray(); }
        public Task CreateTask(string name)
        {
            if (File.Exists(FileOf(name))) throw new ArgumentException("The task exists: " + name);
            return new Task(FileOf(name));
        }
        public bool DeleteTask(string name)
        {
            if (!File.Exists(FileOf(name))) return false;
            File.Delete(FileOf(name));
            return true;
        }
    }
}
