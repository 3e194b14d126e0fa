/*
 * Keeps a saved, start-time-ordered list of tasks and moves each one through the Scheduled,
 * Prepared, Running and Missed states from a single timer callback. Callers add, update, stop and
 * remove tasks through the public methods. These check recording conflicts against available
 * recorders, edit the shared list under its lock and then make the timer fire after 10 ms.
 * HandleTasks walks the list, prepares tasks 15 seconds early, runs and stops them, splits
 * recurrent tasks into one-shot clones, saves the list to XML and rearms the timer for the next
 * event. It also answers the lifetime manager about shutdown, and on Terminate or a requested
 * power-down it leaves a Windows scheduled task and a PVR wakeup timer set before the next task.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Timers;
using System.Threading;
using TaskScheduler;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Record;
using WELTETIX.TV.Events;
using Timer = System.Timers.Timer;
using IRecorder = WELTETIX.TV.PvrManager.IRecorder;

namespace WELTETIX.TV.Tasks
{
	/// <summary>
	/// Instances come only from CreateGlobal, since the constructor is private.
	/// </summary>
	public class TaskManager : ITaskManager, IInitializable, IDisposable, ILifeTimeManagerClient
        {
		#region Static & Constants

		/// <summary>
		/// Id of a task that is not stored yet; CheckConflicts counts such a task on top of the
		/// stored ones, because it is not in m_Tasks.
		/// </summary>
		public static long InvalidTaskId = -1;
		/// <summary>
		/// Written as the Version attribute on save; LoadFromXML skips a whole file whose version
		/// is newer, so Version 1.3 is ignored while 1.0 or a missing attribute is read.
		/// </summary>
		static readonly Version			c_XmlVersion = new Version(1,2);
		/// <summary>
		/// Size limit in bytes (1,048,576) above which Write2Log switches to the other of the two
		/// log files.
		/// </summary>
		static int                              c_MaxLogSize = 1024 * 1024;

		private const string                    c_IdTaskManager = "TaskManager";

		#endregion

		#region Variables

		private readonly string			c_SchedulerTaskName = "WELTETIX.TV.TaskManager";
		/// <summary>
		/// Lead time of the OS scheduled task before the next execution; SchedulerPrerollTime adds
		/// the wakeup-timer lead when that timer is available.
		/// </summary>
		private readonly TimeSpan		c_SchedulerPrerollTime = TimeSpan.FromMinutes(3);		// Windows Scheduler
		private readonly TimeSpan		c_WakeupTimerPrerollTime = TimeSpan.FromMinutes(3);		// Galroza PVR Wakeup Timer
		/// <summary>
		/// Tasks are prepared this long before their start, and HandleTasks wakes its timer at
		/// start minus this value for Scheduled tasks.
		/// </summary>
		private readonly TimeSpan		c_PreparePrerollTime = TimeSpan.FromSeconds(15);
		/// <summary>
		/// A failed prepare, run or stop is retried on later passes until its reference time plus
		/// the matching timeout has passed; after that the task is marked Missed with a Failure
		/// result.
		/// </summary>
		private readonly TimeSpan               c_PrepareRetryTimeout = TimeSpan.FromMinutes(3);
		private readonly TimeSpan               c_RunRetryTimeout = TimeSpan.FromMinutes(5);
		private readonly TimeSpan               c_StopRetryTimeout = TimeSpan.FromMinutes(1);

		/// <summary>
		/// Serialises HandleTasks passes with the disabling and disposal of m_Timer in Terminate.
		/// </summary>
		object				m_TimerLock = new object();
		/// <summary>
		/// Shared task list, sorted by StartTime after every insert or edit and used as its own
		/// lock; the public getters hand out copies made from these objects.
		/// </summary>
		List<ITask>			m_Tasks = new List<ITask>();
		Interop.GalrozaWakeUpTimerLib.IWakeUpTimer	m_WakeupTimer = new Interop.GalrozaWakeUpTimerLib.WakeUpTimerClass();
		IConfiguration			m_Configuration;
		/// <summary>
		/// Non-null between Initialize and Terminate; both methods use it to ignore repeated calls.
		/// </summary>
		IInitializationData		m_Config;
		string				m_XmlFilename;
		string				m_LogFilename;
		Timer				m_Timer;
		/// <summary>
		/// Application path and argument list that the OS scheduled task launches; it must be set
		/// before any scheduled task is created, or CreateScheduledTask throws.
		/// </summary>
		string				m_SchedulerExecutorObject;
		object[]			m_SchedulerExecutorArgs;

		static TaskManager		s_Global = null;

                #endregion

                #region WELTETIX.TV.ILifeTimeManagerClient

                /// <summary>
                /// Starts with keep-alive set and returns early while any recording is running or
                /// prepared. Scheduled recordings from now on only add a localized list to the
                /// shutdown message. The PC is kept alive only if one of them overlaps the next
                /// SchedulerPrerollTime, for example the next 6 minutes when the wakeup timer is
                /// available.
                /// </summary>
                public void QueryShutdown(ILifeTimeManager manager, QueryShutdownArgs args)
                {
                    // keep alive until no recording task needs the PC
                    args.WantsToKeepAlive = true;

                    // Check local recordings
                    IList<ITask> tasks = GetTasks(typeof(IRecordingTask), TaskState.Running, DateTime.MinValue, DateTime.MaxValue);
                    PTrace.D1("{0} running recording tasks", tasks.Count);
                    if (tasks.Count > 0)
                    {
                        return;
                    }

                    tasks = GetTasks(typeof(IRecordingTask), TaskState.Prepared, DateTime.MinValue, DateTime.MaxValue);
                    PTrace.D1("{0} prepared recording tasks", tasks.Count);
                    if (tasks.Count > 0)
                    {
                        return;
                    }

                    tasks = GetTasks(typeof(IRecordingTask), TaskState.Scheduled, DateTime.Now, DateTime.MaxValue);
                    PTrace.D1("{0} future recording tasks", tasks.Count);
                    if (tasks.Count > 0)
                    {
                        StringBuilder shutdownMessage = new StringBuilder();

                        shutdownMessage.Append(WELTETIX.Translation.Translator.Global.Localize("RecordingTasks.Scheduler") + "\r\n");
                        foreach (IRecordingTask task in tasks)
                        {
                            // Each entry shows the start in the general date/time format, the end
                            // in the short time format and the display name.
                            shutdownMessage.AppendFormat("\r\n{0} - {1} : {2}", task.RealStartTime.ToString("g"), task.RealEndTime.ToString("t"), task.DisplayName);
                        }

                        args.ShutdownMessage = shutdownMessage.ToString();
                    }

                    tasks = GetTasks(typeof(IRecordingTask), TaskState.Scheduled, DateTime.Now, DateTime.Now + SchedulerPrerollTime);
                    PTrace.D1("{0} upcoming recording tasks", tasks.Count);
                    if (tasks.Count > 0)
                    {
                        return;
                    }

                    args.WantsToKeepAlive = false;
                }

                #endregion

                #region Init & Dispose

                private TaskManager(IConfiguration configuration)
		{
			m_Configuration = configuration;
		}

		/// <summary>
		/// A second call throws; locking on the type keeps two concurrent calls from both creating
		/// an instance.
		/// </summary>
		public static void CreateGlobal(IConfiguration configuration)
		{
			lock(typeof(TaskManager))
			{
				if(s_Global != null)
					throw new InvalidOperationException("A global instance was already created !");
				s_Global = new TaskManager(configuration);
			}
		}

		/// <summary>
		/// Null until CreateGlobal has run.
		/// </summary>
		public static ITaskManager Global
		{
			get
			{
                            return s_Global;
			}
		}

		public void Dispose()
		{
			m_Configuration = null;
		}

		/**
		 * param: config: element "InitializationData"
		 */
		public void Initialize(IInitializationData config)
                {
                    // prevent multiple init/terminate calls

                    if (m_Config != null)
                        return;

                    // Saved tasks are loaded before the timer exists, so the first pass triggered
                    // below already sees them.
                    m_Config = config;

                    m_XmlFilename = Path.Combine(m_Config.AppSettingsFolder, "TaskManager.xml");
                    m_LogFilename = GetLogFilename(string.Empty);

                    D1("");
                    D1("Initialize");

                    LoadFromXML(m_XmlFilename);
				
                    // The OS scheduled task and wakeup timer left by the last Terminate or
                    // power-down are removed, because this process now handles the tasks with its
                    // own timer.
                    DeleteScheduledTaskAndWakeupTimer();

                    m_Timer = new Timer();
                    m_Timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);

                    // Fires the first HandleTasks pass about 10 ms from now on a timer thread.
                    TriggerHandleTasks();

                    // register with the LifeTimeManager

                    ILifeTimeManager ltm = PublicInterface.Get<ILifeTimeManager>();
                    if (ltm != null)
                    {
                        ltm.RegisterClient(this);
                    }
                }

		/// <summary>
		/// Unregistering from the lifetime manager happens before the repeat-call check, so it also
		/// runs on a second call.
		/// </summary>
		public void Terminate(IInitializationData config)
                {
                    // Unregister from the LifeTimeManager

                    ILifeTimeManager ltm = PublicInterface.Get<ILifeTimeManager>();
                    if (ltm != null)
                    {
                        ltm.PreventSuspendUnregister(c_IdTaskManager);
                        ltm.UnregisterClient(this);
                    }


                    // prevent multiple init/terminate calls

                    if (m_Config == null)
                        return;

                    m_Config = null;


                    D1("Terminate");

                    // The list is saved first. Then the timer is disabled and disposed under
                    // m_TimerLock, so a pass already in progress finishes before the timer goes
                    // away.
                    SaveToXML(m_XmlFilename);

                    lock(m_TimerLock)
                    {
                            if(m_Timer != null)
                            {
                                    m_Timer.Enabled = false;
                                    m_Timer.Dispose();
                                    m_Timer = null;
                            }
                    }

                    // Sets the OS scheduled task and PVR wakeup timer ahead of the next Scheduled
                    // task; nothing is created when no task is Scheduled, because
                    // NextExecutionTime is then MaxValue.
                    CreateScheduledTaskAndWakeupTimer(this.NextExecutionTime);
		}

		#endregion

		#region ITaskManager

		/// <summary>
		/// If CheckConflicts finds a conflict, its result is returned and nothing is stored.
		/// Otherwise the task gets an id from the current tick count, and a new instance of the
		/// same type, copied from it, is stored. The list is then resorted and a pass is triggered;
		/// the returned edit info carries the new id.
		/// </summary>
		public IEditInfo Add(ITask task, EditOptions options)
		{
			// Passed by ref because, with AdjustOffsets, CheckConflicts may zero the task's
			// offsets in place.
			EditInfo editInfo = CheckConflicts(ref task, options);
			if(editInfo.Result != EditResult.NoConflicts)
				return editInfo;
			
			ITaskInternal taskInt = task as ITaskInternal;
			taskInt.Id = DateTime.Now.Ticks;
			editInfo.TaskId = task.Id;


			lock(m_Tasks)
			{
				// BEWARE !!! m_Tasks may not contain objects implementing ITaskInternal
				// so a MISSED task may be returned !!!
				ITask t = Activator.CreateInstance(task.GetType(), new object[1] { m_Configuration }) as ITask;
				(t as ITaskInternal).CopyFrom(task, false);
				
				m_Tasks.Add(t);
				m_Tasks.Sort(CompareTasksByStartTime);
				(t as ITaskInternal).StateChanged += new EventHandlerT<ITask>(OnTaskStateChanged);

				OnTaskListChanged(this, new DataChangedEventArgs(DataChangedAction.Added, task));
			}
			TriggerHandleTasks();
			return editInfo;
		}

		/// <summary>
		/// The stored task's state is copied onto the incoming object first, so CopyFrom keeps the
		/// stored state. A stored task that was Missed is put back to Scheduled, so editing a
		/// missed task schedules it again. An unknown id changes nothing but still returns the edit
		/// info.
		/// </summary>
		public IEditInfo Update(ITask task, EditOptions options)
		{
			EditInfo editInfo = CheckConflicts(ref task, options);
			if(editInfo.Result != EditResult.NoConflicts)
				return editInfo;

			lock(m_Tasks)
			{
				ITaskInternal t = FindTask(task.Id) as ITaskInternal;
				if(t != null)
				{
					(task as ITaskInternal).State = t.State;

					t.CopyFrom(task, false);
					if (task.State == TaskState.Missed)
					{
					    t.State = TaskState.Scheduled;
					}
					m_Tasks.Sort(CompareTasksByStartTime);

                    OnTaskListChanged(this, new DataChangedEventArgs(DataChangedAction.Changed, task));
				}
			}
			TriggerHandleTasks();
			return editInfo;
		}

		/// <summary>
		/// Stops the stored task itself, not a copy; an unknown id only triggers a pass.
		/// </summary>
		public void Stop(long taskId)
		{
			lock(m_Tasks)
			{
				ITaskInternal t = FindTask(taskId) as ITaskInternal;
				if(t != null)
				{
					t.Stop();
				}
			}
			TriggerHandleTasks();
		}

		/// <summary>
		/// A running or prepared task is stopped before it is taken out of the list, and the
		/// removed object is passed in the change event.
		/// </summary>
		public void Remove(long taskId)
		{
			lock(m_Tasks)
			{
				ITask t = FindTask(taskId);
				if(t != null)
				{
					if(t.State == TaskState.Running || t.State == TaskState.Prepared)
					{
						ITaskInternal ti = t as ITaskInternal;
						if(ti != null)
							ti.Stop();
					}
					m_Tasks.Remove(t);
					
					OnTaskListChanged(this, new DataChangedEventArgs(DataChangedAction.Removed, t));
				}
			}
			TriggerHandleTasks();
		}

		public event DataChangedEventHandler TaskListChanged;
		public event WELTETIX.Misc.Util.EventHandlerT<ITask> TaskStateChanged;

                /// <summary>
                /// Same checks as QueryShutdown without the message: false while any recording is
                /// running or prepared, or while a scheduled one overlaps the next
                /// SchedulerPrerollTime.
                /// </summary>
                public bool CanShutdown
                {
                    get
                    {
                        // Check local recordings
                        IList<ITask> tasks = GetTasks(typeof(IRecordingTask), TaskState.Running, DateTime.MinValue, DateTime.MaxValue);
                        PTrace.D1("{0} running recording tasks", tasks.Count);
                        if (tasks.Count > 0)
                        {
                            return false;
                        }

                        tasks = GetTasks(typeof(IRecordingTask), TaskState.Prepared, DateTime.MinValue, DateTime.MaxValue);
                        PTrace.D1("{0} prepared recording tasks", tasks.Count);
                        if (tasks.Count > 0)
                        {
                            return false;
                        }

                        tasks = GetTasks(typeof(IRecordingTask), TaskState.Scheduled, DateTime.Now, DateTime.Now + SchedulerPrerollTime);
                        PTrace.D1("{0} upcoming recording tasks", tasks.Count);
                        if (tasks.Count > 0)
                        {
                            return false;
                        }

                        return true;
                    }
                }

		/// <summary>
		/// Filters on nominal start and end times and includes missed tasks, then returns copies
		/// made with CopyFrom's stay-in-sync flag set to true.
		/// </summary>
		public IList<ITask> GetTasks(Type type, TaskState state, DateTime startTime, DateTime endTime)
		{
			IList<ITask> tasks = GetTasks(type, state, startTime, endTime, false, false);
			return CloneTasks(tasks, true);
		}

		/// <summary>
		/// Returns a new instance of the stored task's type copied from it, or null for an unknown
		/// id.
		/// </summary>
		public ITask GetTask(long taskId)
                {
                    // BEWARE !!! m_Tasks may not contain objects implementing ITaskInternal
                    // so a MISSED task may be returned !!!
                    ITask task = FindTask(taskId);
                    if (task == null)
                        return null;
                    ITask ret = Activator.CreateInstance(task.GetType(), new object[1] {m_Configuration}) as ITask;
                    (ret as ITaskInternal).CopyFrom(task, false);

                    return ret;
                }

		/// <summary>
		/// Because the list is sorted by StartTime, this asks the first Scheduled task in that
		/// order for its next execution after now; MaxValue means that no task is Scheduled.
		/// </summary>
		public DateTime NextExecutionTime
		{
			get 
			{
			    lock(m_Tasks)
			    {
			        foreach(ITask t in m_Tasks)
					if(t.State == TaskState.Scheduled)
					    return t.GetNextExecutionTime(DateTime.Now);

				return DateTime.MaxValue;
			    }
			}
		}


		public string SchedulerExecutorObject
		{
			get { return m_SchedulerExecutorObject; }
			set { m_SchedulerExecutorObject = value; }
		}

		public object[] SchedulerExecutorArgs
		{
			get { return m_SchedulerExecutorArgs; }
			set { m_SchedulerExecutorArgs = value; }
		}

		/// <summary>
		/// 3 minutes, or 6 minutes when the PVR wakeup timer exists and is available, which matches
		/// the extra lead that CreateWakeupTimer uses.
		/// </summary>
		public TimeSpan SchedulerPrerollTime
		{
			get
			{
				TimeSpan sPreRollTime = c_SchedulerPrerollTime;
				if(m_WakeupTimer != null && m_WakeupTimer.Available)
					sPreRollTime = sPreRollTime.Add(c_WakeupTimerPrerollTime);
				return sPreRollTime;
			}
		}

		#endregion

		#region Load/Save XML

		/// <summary>
		/// Reads the Task elements under a Tasks root and creates each task from its stored
		/// assembly-qualified type name, passing the configuration to the constructor. A task that
		/// throws while loading is logged and skipped, and one that is not valid after
		/// deserializing is dropped without a log line.
		/// </summary>
		void LoadFromXML(string filename)
		{
			D1("Restoring tasks");

			if(!File.Exists(filename))
				return;

			using(XmlReader reader = XmlReader.Create(filename))
			{   
				reader.MoveToContent();
				if(!reader.IsStartElement("Tasks"))
					return;
				string version = reader.GetAttribute("Version");
				if(!string.IsNullOrEmpty(version) && c_XmlVersion < new Version(version))
					return;

				// Stops when nothing follows the root start tag.
				reader.ReadStartElement();
				if(reader.EOF)
					return;

				while(reader.IsStartElement("Task"))
				{
					try
					{
						string type = reader.GetAttribute("TypeName");
						System.Type typeLoad = Type.GetType(type);

						ITask task = Activator.CreateInstance(typeLoad, new object[] { m_Configuration }) as ITask;
						ITaskInternal taskInt = task as ITaskInternal;
						taskInt.Deserialize(reader);
						if(taskInt.IsValid)
						{
							// Tasks saved as Prepared or Running come back as Scheduled, so
							// HandleTasks prepares them again or, once their end has passed, marks
							// them Missed.
							if(taskInt.State == TaskState.Prepared || taskInt.State == TaskState.Running)
							    taskInt.State = TaskState.Scheduled;

							taskInt.StateChanged += new EventHandlerT<ITask> (OnTaskStateChanged);
							m_Tasks.Add(task);
							D1("Restored task {0}: {1} - {2}", task.DisplayName, task.StartTime, task.EndTime);
						}
					}
					catch(Exception ex)
					{
						D1("Ignore unloadable task ({0})", ex.Message);
					}
					reader.Read();
				}
				reader.ReadEndElement();
			}

			// Restored tasks are sorted once here instead of after each add.
			m_Tasks.Sort(CompareTasksByStartTime);
			D1("Restored {0} tasks", m_Tasks.Count);
		}

		/// <summary>
		/// Overwrites the file with the valid tasks only, each tagged with its assembly-qualified
		/// type name so LoadFromXML can create the same type again. The list is locked only while
		/// the tasks are written, and errors propagate to the caller.
		/// </summary>
		void SaveToXML(string filename)
		{
			D1("Saving {0} tasks", m_Tasks.Count);

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.NewLineOnAttributes = true;
			using(XmlWriter writer = XmlWriter.Create(filename, settings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("Tasks");
				writer.WriteAttributeString("Version", c_XmlVersion.ToString());

				lock(m_Tasks)
				foreach(ITask t in m_Tasks)
				{
					ITaskInternal tInt = t as ITaskInternal;
					if(tInt.IsValid)
					{
						writer.WriteStartElement("Task");
						writer.WriteAttributeString("TypeName", t.GetType().AssemblyQualifiedName);
						tInt.Serialize(writer);
						writer.WriteEndElement();
						D1("Saved task {0}: {1} - {2}", t.DisplayName, t.StartTime, t.EndTime);
					}
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			};
		}

		#endregion

		#region Task Management

		/// <summary>
		/// Only recording tasks are checked. The first pass takes every non-missed recording
		/// overlapping the task's real times, plus the task itself when it is new, and gives
		/// Conflicting if fewer recorders than tasks are found. The second pass does the same with
		/// nominal times. There, with AdjustOffsets, offsets at the overlapping edges are zeroed
		/// and NoConflicts is returned; without it the result is SameSource.
		/// </summary>
		EditInfo CheckConflicts(ref ITask task, EditOptions options)
		{
			EditInfo editInfo = new EditInfo();
			editInfo.Result = EditResult.NoConflicts;

			// Return when not a recording task
			IRecordingTask recTask = task as IRecordingTask;
			if(recTask == null)
				return editInfo;

			// Get Conflicting tasks concerning RealTime
			// (conflicts if not enough resources !)
			IList<ITask> tasks = GetTasks(typeof(IRecordingTask), TaskState.Undefined, recTask.RealStartTime, recTask.RealEndTime, true, true);
			if(task.Id == TaskManager.InvalidTaskId)
				tasks.Add(task);
			// Example: two stored recordings and a new one overlapping the same span make three
			// tasks; if only two recorders are found for their device channels, the result is
			// Conflicting with copies of the two stored tasks.
			IList<IRecorder> recorders = GetRecorders(tasks);

			// Not enough Recorders
			if(recorders.Count < tasks.Count)
			{
				tasks.Remove(task);
				editInfo.Result = EditResult.Conflicting;
				editInfo.Conflicts = CloneTasks(tasks, false);
				return editInfo;
			}

			// Get Conflicting tasks concerning StartTime & EndTime
			// (conflicts on equal source not allowed !)
			tasks = GetTasks(typeof(IRecordingTask), TaskState.Undefined, recTask.StartTime, recTask.EndTime, false, true);
			if(task.Id == TaskManager.InvalidTaskId)
				tasks.Add(task);
			recorders = GetRecorders(tasks);

			// Not enough Recorders
			if(recorders.Count < tasks.Count)
			{
					if((options & EditOptions.AdjustOffsets) != 0)
					{
						tasks.Remove(task);
						// The tasks here are the stored objects returned by the private GetTasks,
						// so their offset changes take effect in the list at once.
						foreach(IRecordingTask t in tasks)
						{
							// Example: a stored task from 20:00 to 21:00 and a new one from 20:30
							// to 22:00 take this branch, zeroing the new start offset and the
							// stored end offset. A stored task that starts before the new end and
							// ends at or after it takes the second branch, which zeroes the new
							// end offset and the stored start offset.
							if(t.StartTime <= recTask.StartTime && t.EndTime > recTask.StartTime)
							{
								// T     |-----------------|
								// R |---------|
								recTask.StartOffset = TimeSpan.Zero;
								t.EndOffset = TimeSpan.Zero;
								OnTaskListChanged(this, new DataChangedEventArgs(DataChangedAction.Changed, t));
							}
							else if(t.StartTime < recTask.EndTime && t.EndTime >= recTask.EndTime)
							{
								// T |-----------------|
								// R      |---------|
								recTask.EndOffset = TimeSpan.Zero;
								t.StartOffset = TimeSpan.Zero;
								OnTaskListChanged(this, new DataChangedEventArgs(DataChangedAction.Changed, t));
							}
						}
						return editInfo;
					}
				tasks.Remove(task);
				editInfo.Result = EditResult.SameSource;
				editInfo.Conflicts = CloneTasks(tasks, false);
				return editInfo;
			}
			
			return editInfo;
		}

		/// <summary>
		/// Collects the device channels of every recording task's source, using the channel id for
		/// a channel and the virtual channel id for a device channel. Sources of other kinds, or an
		/// id of 0, add nothing. The recorder manager is then asked once for recorders across all
		/// these channels.
		/// </summary>
		IList<IRecorder> GetRecorders(IList<ITask> tasks)
		{
			List<IChannelBase> channels = new List<IChannelBase>();
			foreach(IRecordingTask t in tasks)
			{
                            int channelId = 0;
                            IChannelBase chanBase = t.Settings.Source as IChannelBase;
                            if (chanBase is IChannel)
                            {
                                channelId = chanBase.Id;
                            }
                            else if (chanBase is IDeviceChannel)
                            {
                                channelId = (chanBase as IDeviceChannel).VirtualChannelId;
                            }

                            if (channelId != 0)
                            {
                                IList<IChannelBase> deviceChannels = m_Configuration.ChannelMapper.ChannelId2DeviceChannels(channelId);
                                channels.AddRange(deviceChannels);
                            }
			}
			const GetObjFlags flags = GetObjFlags.NoStateCheck | GetObjFlags.NoTunerCheck;
			return m_Configuration.PvrManager.GetRecorders(channels, uint.MaxValue, flags);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Orders by nominal StartTime only; List.Sort is not stable, so tasks with equal start
		/// times may change places.
		/// </summary>
		static int CompareTasksByStartTime(ITask t1, ITask t2)
		{
			return DateTime.Compare(t1.StartTime, t2.StartTime);
		}

		/// <summary>
		/// Makes a new instance of each task's runtime type, passing the configuration to the
		/// constructor, and copies the task into it with the given stay-in-sync flag. This method
		/// does not lock the list itself.
		/// </summary>
		IList<ITask> CloneTasks(IList<ITask> tasks, bool bStayInSync) 
		{
			IList<ITask> ret = new List<ITask>();
			foreach(ITask t in tasks)
			{
				// BEWARE !!! m_Tasks may not contain objects implementing ITaskInternal
				// so a MISSED task may be returned !!!
				object newtask = Activator.CreateInstance(t.GetType(), new object[1] { m_Configuration });
				(newtask as ITaskInternal).CopyFrom(t, bStayInSync);
				ret.Add(newtask as ITask);
			}
			return ret;
		}

		/// <summary>
		/// Returns the stored objects, not copies. A task matches when its type fits, its state
		/// equals the requested one (Undefined matches any), it is not Missed if bIgnoreDone is
		/// set, and its span overlaps the open interval (startTime, endTime), where MinValue and
		/// MaxValue leave a side unbounded. Example: a query for 20:00 to 21:00 finds a task from
		/// 19:00 to 20:30 but not one ending exactly at 20:00.
		/// </summary>
		IList<ITask> GetTasks(Type type, TaskState state, DateTime startTime, DateTime endTime, bool bIgnoreOffsets, bool bIgnoreDone)
		{
			lock(m_Tasks)
			{
				List<ITask> tasks = new List<ITask>();
				foreach(ITask t in m_Tasks)
				{
					DateTime tStart = t.StartTime;
					DateTime tEnd = t.EndTime;

					IRecordingTask rt = t as IRecordingTask;
					if(rt != null)
					{
						// With bIgnoreOffsets, recordings are compared by RealStartTime and
						// RealEndTime instead of their nominal times.
						if(bIgnoreOffsets)
						{
							tStart = rt.RealStartTime;
							tEnd = rt.RealEndTime;
						}
					}

					if(type.IsAssignableFrom(t.GetType()))
					if(state == TaskState.Undefined || state == t.State)
					if(bIgnoreDone == false || t.State != TaskState.Missed)
					if(startTime == DateTime.MinValue || startTime < tEnd)
					if(endTime == DateTime.MaxValue || endTime > tStart)
						tasks.Add(t);
				}
				return tasks;

			}
		}

		/// <summary>
		/// Linear search by id that returns the stored object, or null.
		/// </summary>
		ITask FindTask(long taskId)
		{
			lock(m_Tasks)
			{
				foreach(ITask t in m_Tasks)
					if(t.Id == taskId)
						return t;
				return null;
			}
		}

		#endregion

		#region Handle Tasks

		/// <summary>
		/// Trigger the handling process with a short pause
		/// (this makes it realtime !)
		/// </summary>
		void TriggerHandleTasks()
		{
                        // m_Timer will only be created after Initialised has been called!

				if(m_Timer != null)
				{
					// Restarting with a 10 ms interval replaces any later wake-up already set, and
					// HandleTasks then sets the proper interval. This does nothing before
					// Initialize or after Terminate, when m_Timer is null.
					m_Timer.Stop();
					m_Timer.Interval = 10;
					m_Timer.Start();
				}
		}

		/// <summary>
		/// Handle pending tasks
		/// </summary>
		void HandleTasks()
                {
                        // Holds m_TimerLock for the whole pass, so timer callbacks and Terminate
                        // cannot overlap it. start collects the earliest moment the timer must
                        // fire again, prep collects the earliest prepare time of a Scheduled task,
                        // and shutdown keeps the shutdown type returned by stopped tasks.
                        lock (m_TimerLock)
                        {
                            LogNewLine();
                            D1("==== HandleTasks ====");

                            DateTime start = DateTime.MaxValue;
                            DateTime prep = DateTime.MaxValue;
                            ShutdownType shutdown = ShutdownType.None;

                            // All actions needing the tasklist
                            do
                            {
                                // The list is processed again and again while the next event is
                                // less than 5 seconds away, sleeping 250 ms between passes with
                                // the list lock released. This way, events that are about to
                                // happen are handled here rather than by a new timer round.
                                lock (m_Tasks)
				{
					start = DateTime.MaxValue;
					prep = DateTime.MaxValue;

					List<ITask> tasksCreated = new List<ITask>();
					foreach(ITask task in m_Tasks)
					{
						// Handle MISSED recurrent tasks
						if(task.State == TaskState.Scheduled && task.IsRecurrent && task.EndTime < DateTime.Now)
						do
						{
							// A recurrent task whose end is in the past gets one clone per missed
							// occurrence, and each clone is marked Missed at once. Every clone
							// moves the recurrent task's start forward until its end is no longer
							// in the past or the task expires.
							ITask t = CreateClonedTask(task);
							if(t != null)
							{
								tasksCreated.Add(t);
								HandleMissedTask(t, t.StartTime, t.EndTime);
							}
						}
						while(task.EndTime < DateTime.Now && task.State == TaskState.Scheduled);

						// Determine difference between Next(Start/End)Times and (Start/End)Times of the Task
						DateTime nextStartTime = task.IsRecurrent ? task.GetNextExecutionTime(DateTime.Now) : task.StartTime;
						DateTime nextEndTime = nextStartTime == DateTime.MaxValue ? nextStartTime : nextStartTime.Add(task.Duration);

						// Determine new Timer's wakeup time
						if(task.State == TaskState.Scheduled && nextStartTime < prep)
							prep = nextStartTime - c_PreparePrerollTime;
						// Scheduled tasks wake the timer 15 seconds before their start, prepared
						// tasks at their start and running tasks at their end. Example: a
						// Scheduled task at 20:00:00 sets start and prep to 19:59:45.
						if(task.State == TaskState.Scheduled && nextStartTime < start)
							start = nextStartTime - c_PreparePrerollTime;
						if(task.State == TaskState.Prepared && nextStartTime < start)
							start = nextStartTime;
						if(task.State == TaskState.Running && nextEndTime < start)
							start = nextEndTime;

						// SCHEDULED tasks whose end time has passed become MISSED
						if(task.State == TaskState.Scheduled && nextEndTime < DateTime.Now && !task.IsRecurrent)
							HandleMissedTask(task, nextStartTime, nextEndTime);

						// Perform actions for all SCHEDULED tasks which reach their (next)StartTime
						if(task.State == TaskState.Scheduled && nextStartTime - c_PreparePrerollTime <= DateTime.Now)
						{
							// A recurrent task that reaches its prepare window is not prepared
							// itself. A one-shot clone for this occurrence is added after the
							// loop, and that clone is prepared on a later pass.
							if(task.IsRecurrent)
							{
								ITask t = CreateClonedTask(task);
								if(t != null)
									tasksCreated.Add(t);
							}
							else
							HandlePrepareTask(task, nextStartTime, nextEndTime);
						}

						// Perform actions for all PREPARED tasks which reach their (start)Time
						if(task.State == TaskState.Prepared && nextStartTime <= DateTime.Now)
						{
							// A prepared task runs once its start is reached; if the run fails,
							// the task stays Prepared and later passes try again.
							HandleRunTask(task, nextStartTime, nextEndTime);
						}

						// Perform actions for all RUNNING tasks which reach their (end)Time
						if(task.State == TaskState.Running && nextEndTime <= DateTime.Now)
						{
							// Each stopped task overwrites shutdown with its result, which is None
							// while its stop is still being retried.
							shutdown = HandleStopTask(task, nextStartTime, nextEndTime);
						}
					}

					// Handle CreatedTasks
					if(tasksCreated.Count > 0)
					{
						// Clones are checked with AdjustOffsets, which may zero offsets against
						// overlapping recordings. They are added after the foreach because the
						// list cannot change while it is being enumerated.
						foreach(ITask t in tasksCreated)
						{
							ITask tn = t;
							CheckConflicts(ref tn, EditOptions.AdjustOffsets);
							m_Tasks.Add(tn);
						}
						m_Tasks.Sort(CompareTasksByStartTime);
						OnTaskListChanged(this, new DataChangedEventArgs(DataChangedAction.Added, tasksCreated));
					}
				}

                                // Give other threads a chance to request a lock on m_Tasks

                                Thread.Sleep(250);
                            }
                            while (start < DateTime.Now + TimeSpan.FromSeconds(5));

                            // Save XML file

                            try
                            {
                                    // A failed save is logged and does not stop the timer from
                                    // being rearmed.
                                    SaveToXML(m_XmlFilename);
                            }
                            catch(Exception ex)
                            {
                                PTrace.DERR(ex.ToString());
                            }


                            // Determine Timer's new state

                            if (m_Timer != null)
                            {
                                // With no pending event the timer stays off. The loop above leaves
                                // start at least 5 seconds ahead, so the interval is positive and
                                // capped at 14 days. Example: an event at 20:00 seen at 19:30
                                // gives 1,800,000 ms.
                                if (start == DateTime.MaxValue)
                                {
                                    m_Timer.Enabled = false;
                                    D1("Set Timer OFF");
                                }
                                else
                                {
                                    if (start > DateTime.Now.AddDays(14))
                                        start = DateTime.Now.AddDays(14);
                                    m_Timer.Interval = (start - DateTime.Now).TotalMilliseconds;
                                    m_Timer.Enabled = true;
                                    D1("Set Next Timer @ {0}", start);
                                }
                            }

                            // Determine shutdowntype

                            if (shutdown != ShutdownType.None)
                            {
                                // A requested shutdown is dropped while any task at all is still
                                // running or prepared.
                                lock (m_Tasks)
				foreach(ITask t in m_Tasks)
					if(t.State == TaskState.Running || t.State == TaskState.Prepared)
					{
						D1("Ignore shutdown mode {0} due to running recording.", shutdown);
						shutdown = ShutdownType.None;
						break;
					}
			}

			// WELTETIX: If still scheduled, tell LifeTimeManager we cannot possibly shutdown

                        ILifeTimeManager weltetixLifeMan = Misc.Util.PublicInterface.Get<ILifeTimeManager>();
			// After each pass, CanShutdown decides whether a suspend block is registered with the
			// lifetime manager or removed.
			if(weltetixLifeMan != null)
			{
                            if (CanShutdown)
                            {
                                weltetixLifeMan.PreventSuspendUnregister(c_IdTaskManager);
                            }
                            else
                            {
                                weltetixLifeMan.PreventSuspendRegister(c_IdTaskManager);
                            }
			}

			// Now do instantaneous actions

			if(shutdown != ShutdownType.None && start > DateTime.Now + SchedulerPrerollTime)
			{
				// Power-down happens only when the next event is further away than
				// SchedulerPrerollTime, for example more than 6 minutes with the wakeup timer. The
				// OS scheduled task and wakeup timer are set first so the machine wakes before
				// that event.
				CreateScheduledTaskAndWakeupTimer(start);

				D1("Handle Shutdown ({0}), next time {1}", shutdown, start);
				switch(shutdown)
				{
				case ShutdownType.Shutdown:	User32.Shutdown();	break;
				case ShutdownType.Standby:	User32.Standby();	break;
				case ShutdownType.Hibernate:	User32.Hibernate();	break;
				}
				shutdown = ShutdownType.None;
			}
			else if(prep < DateTime.MaxValue && prep > DateTime.Now)
			{			      
				// With no power-down, a future prepare time gets an OS scheduled task at exactly
				// that time, without preroll; otherwise any existing one is deleted.
				D1("Handle next prepare time {0}", prep);
				CreateScheduledTask(prep, true);
			}
			else
			{
				DeleteScheduledTask();
			}
			}
		}

		/// <summary>
		/// Returns null for a non-recurrent task. The clone is a one-shot copy flagged Clone,
		/// starting at the next occurrence from the current start, with an id equal to the
		/// recurrent id plus its incremented execution count. The recurrent task then counts the
		/// execution, uses up one of its count when it expires by count, and moves its start to the
		/// next occurrence at least an hour later, or becomes Missed. Example: id 1000 with count 2
		/// gives a clone with count 3 and id 1003.
		/// </summary>
		ITask CreateClonedTask(ITask recurrentTask)
		{
			// Create clone of task
			if (!recurrentTask.IsRecurrent)
				return null;

			ITask tshift = Activator.CreateInstance(
                        recurrentTask.GetType(), new object[1] { m_Configuration }) as ITask;
			ITaskInternal ishift = (ITaskInternal)tshift;
			ishift.CopyFrom(recurrentTask, false);
			tshift.Flags |= TaskFlags.Clone;
			tshift.IsRecurrent = false;
			tshift.StartTime = recurrentTask.GetNextExecutionTime(recurrentTask.StartTime);
			tshift.ExecutionCount++;
			ishift.Id = recurrentTask.Id + tshift.ExecutionCount;
			ishift.StateChanged += new EventHandlerT<ITask>(OnTaskStateChanged);

			recurrentTask.ExecutionCount++;
			if(recurrentTask.ExpireMode == ExpireMode.Count)
				recurrentTask.ExpireCount--;

			// Get next execution time of recurrent task, after one hour after it has started
			DateTime maybeNext = recurrentTask.GetNextExecutionTime(recurrentTask.StartTime.AddHours(1.0));
			if(maybeNext == DateTime.MaxValue)
			{
				// task has expired
				ITaskInternal iorg = recurrentTask as ITaskInternal;
				if(iorg != null)
					iorg.State = TaskState.Missed;
			}
			else
			{
				recurrentTask.StartTime = maybeNext;
			}
			return tshift;
		}

		/// <summary>
		/// Marks the task Missed with result Skipped; the times are used only for the log line.
		/// </summary>
		void HandleMissedTask(ITask task, DateTime startTime, DateTime endTime)
		{
			ITaskInternal iTask = task as ITaskInternal;
			D1("MISSED task {0}: {1} - {2}", task.DisplayName, startTime, endTime);
			iTask.State = TaskState.Missed;
			iTask.Result = TaskResult.Skipped;
		}

		/// <summary>
		/// For recordings, the destination path is resolved first, and a missing resolver throws.
		/// After Prepare, a task that is not Prepared is retried on later passes until 3 minutes
		/// past its start, then marked Missed with Failure. Unless IgnoreSetStartTime is set, a
		/// prepared task's start is moved to at least 15 seconds from now.
		/// </summary>
		void HandlePrepareTask(ITask task, DateTime startTime, DateTime endTime)
		{
			IRecordingTask rtask = task as IRecordingTask;
			if(rtask != null)
			{
                            IRecordingPathResolver resolver = PublicInterface.Get<IRecordingPathResolver>();
                            if (resolver == null)
                            {
                                throw new InvalidOperationException("No IRecordingPathResolver registered");
                            }

                            rtask.Settings.Destination = resolver.GetResolvedPath(rtask);
			}

			ITaskInternal iTask = task as ITaskInternal;
			D1("Prepare task {0}: {1} - {2}  Shutdown:{3}", task.DisplayName, startTime, endTime, task.ShutdownType);
			iTask.Prepare();

			if(task.State != TaskState.Prepared)
			{
			    if (startTime + c_PrepareRetryTimeout > DateTime.Now)
			    {
			        D1("Prepare task {0} failed...retry later!", task.DisplayName);
			        return;
			    }

			    D1("Prepare task FAILED!");
			    iTask.State = TaskState.Missed;
			    iTask.Result = TaskResult.Failure;
			}

			if(task.State == TaskState.Prepared && (task.Flags & TaskFlags.IgnoreSetStartTime) == 0)
			{
				// Example: a real start of 20:00:00 seen at 19:59:50 gives acqMargin 20:00:05, so
				// the offset becomes zero and the real start moves to 20:00:05; seen at 19:59:30,
				// acqMargin is 19:59:45 and the start offset becomes 15 seconds.
				DateTime acqMargin = DateTime.Now + c_PreparePrerollTime;;
				ITvTask tvTask = task as ITvTask;
				if(tvTask != null)
				{
					// Task is a TV Task:
					// Try to keep StartOffset constant
					// StartTime may be set to Now after Recording Preperation !
					if(acqMargin >= tvTask.RealStartTime)
					{
						tvTask.StartOffset = TimeSpan.Zero;
						tvTask.RealStartTime = acqMargin;
					}
					else
					{
						TimeSpan ts = tvTask.RealStartTime - acqMargin;
						tvTask.StartOffset = ts;
					}
				}
				else
				{
					// Task is a default Task:
					task.StartTime = acqMargin;
				}

				// The end is set back to the occurrence end passed in, after the start may have
				// moved.
				task.EndTime = endTime;
			}
		}

		/// <summary>
		/// After Run, a task that is not Running is retried on later passes until 5 minutes past
		/// its start; after that it is stopped and marked Missed with Failure.
		/// </summary>
		void HandleRunTask(ITask task, DateTime startTime, DateTime endTime)
		{
			ITaskInternal iTask = task as ITaskInternal;
			D1("Run task {0}: {1} - {2}", task.DisplayName, startTime, endTime);
			iTask.Run();

			if(task.State != TaskState.Running)
			{
			    if (startTime + c_RunRetryTimeout > DateTime.Now)
			    {
				D1("Run task failed, retry later!");
				return;
			    }

			    D1("Run task FAILED!");
			    iTask.Stop();
			    iTask.State = TaskState.Missed;
			    iTask.Result = TaskResult.Failure;
			}
		}

		/// <summary>
		/// A stop is taken as done once the task is Missed. Otherwise it is retried until 1 minute
		/// past its end, then forced to Missed with Failure. The task's shutdown type is read
		/// before stopping and returned only when the stop is final; a retry returns None.
		/// </summary>
		ShutdownType HandleStopTask(ITask task, DateTime startTime, DateTime endTime)
		{
			ITaskInternal iTask = task as ITaskInternal;
			ShutdownType shutdown = task.ShutdownType;

			D1("Stop task {0}: {1} - {2}", task.DisplayName, startTime, endTime);
			iTask.Stop();

			if(task.State != TaskState.Missed)
			{
				if(endTime + c_StopRetryTimeout > DateTime.Now)
			        {
				    D1("Stop task failed, retry later!");
				    return ShutdownType.None;
				}

				D1("Stop task FAILED!");
				iTask.State = TaskState.Missed;
				iTask.Result = TaskResult.Failure;
			}

			if(task.State == TaskState.Missed && (task.Flags & TaskFlags.IgnoreSetStartTime) == 0)
			{
				// Drops the seconds and fractions from the start time, so 20:00:37.5 becomes
				// 20:00:00.
				task.StartTime = task.StartTime.Date + new TimeSpan(task.StartTime.Hour, task.StartTime.Minute, 0);
			}

			return shutdown;
		}

                #endregion

                #region Events

                /// <summary>
                /// The timer is disabled first so it does not fire again during a long pass;
                /// HandleTasks sets the new interval and enables it again.
                /// </summary>
                void OnTimerElapsed(object sender, ElapsedEventArgs e)
                {
                    m_Timer.Enabled = false;
                    HandleTasks();
                }

                void OnTaskListChanged(object sender, DataChangedEventArgs e)
		{
		    if (TaskListChanged != null)
		    {
		        TaskListChanged(sender, e);
		    }
		}

                /// <summary>
                /// When a task ends as Missed with no shutdown type of its own, the lifetime
                /// manager is asked to check for shutdown. Tasks that carry a shutdown type are
                /// left to HandleTasks.
                /// </summary>
                void OnTaskStateChanged(ITask task)
		{
		    if (TaskStateChanged != null)
		        TaskStateChanged(task);

		    // if the task changed to missed (ie has ended)
		    // call ILifetimeManager::CheckForShutdown(false) to check
		    // if the PC may shut down

		    if(task.State == TaskState.Missed && task.ShutdownType == ShutdownType.None)
		    {
			ILifeTimeManager sm = Misc.Util.PublicInterface.Get<ILifeTimeManager>();
			if(sm != null)
			{
			    sm.CheckForShutdown(false);
			}
		    }
		}
                #endregion

                #region Windows Scheduler & Wakeup Timer

		/// <summary>
		/// Both calls apply the preroll, so the OS task fires 3 minutes and the wakeup timer 6
		/// minutes before nextExecutionTime.
		/// </summary>
		void CreateScheduledTaskAndWakeupTimer(DateTime nextExecutionTime)
		{
                    CreateScheduledTask(nextExecutionTime, false);
                    CreateWakeupTimer(nextExecutionTime);
		}

                /// <summary>
                /// Creates a new Windows Scheduler task (which launches the executor object
                /// at the specified time).
                /// No preroll-time is assumed if no preroll flag is supplied
                /// and the task will simply be executed when the current
                /// time reaches nextExecutionTime.
                /// </summary>
                /// <param name="nextExecutionTime">
                /// The <see cref="DateTime"/> the task will be executed at.
                /// </param>
                /// <param name="noPreroll">
                /// <see cref="Boolean"/> indicating whether or not prerolling should occur.
                /// </param>
                void CreateScheduledTask(DateTime nextExecutionTime, bool noPreroll)
		{
			// Any earlier task of the same name is removed first, so at most one exists. The
			// arguments are joined into one parameter string, each followed by a space. If the run
			// time is already past, no trigger is added and nothing is saved.
			DeleteScheduledTask();

			// This check comes before the MaxValue check, so it throws even when no task would be
			// created.
			if(SchedulerExecutorObject == null)
				throw new Exception("ExecutorObject property not set!");

			// no new task needed if nextExecutionTime is infinite
			if(nextExecutionTime == DateTime.MaxValue)
				return;

			ScheduledTasks stasks = new ScheduledTasks();
			TaskScheduler.Task t = stasks.CreateTask(c_SchedulerTaskName);
			t.ApplicationName = SchedulerExecutorObject;
			if (SchedulerExecutorArgs!=null)
				foreach(object o in SchedulerExecutorArgs)
					t.Parameters = t.Parameters + o.ToString() + " ";
			// Add Trigger
			DateTime runTime = noPreroll ? nextExecutionTime : nextExecutionTime - c_SchedulerPrerollTime;
			if(runTime > DateTime.Now)
			{
				D1("Set Windows Scheduler @ {0}", runTime);
				t.Triggers.Add(new RunOnceTrigger(runTime));
				// Set RunAs
				string user = string.Format("{0}\\{1}",System.Environment.UserDomainName,System.Environment.UserName);
				// The task runs as the current domain user with a null password, and its flags
				// wake the system and run it only while that user is logged on.
				t.SetAccountInformation(user, null);
				// Wake computer out of sleep and run only for the logged on user
                                t.Flags = TaskScheduler.TaskFlags.SystemRequired | TaskScheduler.TaskFlags.RunOnlyIfLoggedOn;
				t.Save();
			}
		}

		/// <summary>
		/// Sets the PVR's wakeup timer to the specified time
		/// </summary>
		void CreateWakeupTimer(DateTime nextExecutionTime)
		{
			if(nextExecutionTime == DateTime.MaxValue)
				return;

			// A running wakeup timer is stopped before it is rearmed, and it stays stopped if the
			// computed time is already past. Example: a next execution at 20:00 gives 19:54 local
			// time, passed to the timer as UTC.
			if(m_WakeupTimer != null && m_WakeupTimer.Available)
			{
				if(m_WakeupTimer.Enabled)
					m_WakeupTimer.Stop();
				DateTime t = nextExecutionTime - c_SchedulerPrerollTime - c_WakeupTimerPrerollTime;
				if(t > DateTime.Now)
				{
					D1("Set PVR WakeupTimer @ {0}", t);
					m_WakeupTimer.Time = t.ToUniversalTime();
					m_WakeupTimer.Start();
				}
			}
		}

		void DeleteScheduledTaskAndWakeupTimer()
		{
			DeleteScheduledTask();
			DeleteWakeupTimer();
		}

		void DeleteScheduledTask()
		{
			ScheduledTasks stasks = new ScheduledTasks();
			// The names compared here carry a .job suffix, while deletion uses the plain task
			// name.
			if(Array.IndexOf(stasks.GetTaskNames(), c_SchedulerTaskName + ".job") >= 0)
			{
                                stasks.DeleteTask(c_SchedulerTaskName);

                                D1("Set Windows Scheduler OFF");
			}
		}

		void DeleteWakeupTimer()
		{
			if(m_WakeupTimer != null && m_WakeupTimer.Available && m_WakeupTimer.Enabled)
			{
				m_WakeupTimer.Stop();
                                PTrace.D1("Set PVR WakeupTimer OFF");
			}
		}

		#endregion

		#region Logging

		void LogNewLine()
		{
			Write2Log(string.Format("\r\n"));
		}
		/// <summary>
		/// Sends the message to the trace and appends it as a timestamped line to the current log
		/// file.
		/// </summary>
		void D1(string message)
		{
			PTrace.D1(message);
			Write2Log(string.Format("{0}\t{1}\r\n", DateTime.Now.ToString(), message));
		}
		void D1(string format, params object[] args)
		{
			D1(string.Format(format, args));
		}

		/// <summary>
		/// With an empty argument, picks the file to continue writing: the first file if it or the
		/// second is missing, otherwise whichever of the two was created later. With a current
		/// name, returns the other file of the pair; a name with neither suffix comes back
		/// unchanged.
		/// </summary>
		string GetLogFilename(string current)
		{
		    // Determine filename only on call with empty string.
		    // Always alternate sides on call with a current filename.
		    if (string.IsNullOrEmpty(current))
		    {
			string filename0 = Path.Combine(m_Config.AppSettingsFolder, "TaskManager(1).log");
			if (!File.Exists(filename0))
			    return filename0;

			string filename1 = Path.Combine(m_Config.AppSettingsFolder, "TaskManager(2).log");
			if (!File.Exists(filename1))
			    return filename0;

			FileInfo fil0 = new FileInfo(filename0);
			FileInfo fil1 = new FileInfo(filename1);
			if (fil0.CreationTime > fil1.CreationTime)
			    return filename0;
			else
			    return filename1;
		    }
		    else
		    {
			if (current.EndsWith("(1).log"))
			    return current.Replace("(1).log", "(2).log");
			else if (current.EndsWith("(2).log"))
			    return current.Replace("(2).log", "(1).log");

			return current;
		    }
		}

		/// <summary>
		/// Once the current file is over 1 MiB, logging switches to the other file and deletes it
		/// first, so two files of about that size are kept at most. Any error is swallowed.
		/// Example: TaskManager(1).log at 1,100,000 bytes makes the next write start a fresh
		/// TaskManager(2).log.
		/// </summary>
		void Write2Log(string message)
		{
			try
			{
				lock(this)
				{
					FileInfo inf = new FileInfo(m_LogFilename);

					if(inf.Exists && inf.Length > c_MaxLogSize)
					{
						m_LogFilename = GetLogFilename(m_LogFilename);

						if(File.Exists(m_LogFilename))
							File.Delete(m_LogFilename);
					}

					File.AppendAllText(m_LogFilename, message);
				}
			}
			catch
			{
			}
		}

                #endregion
        }
}
