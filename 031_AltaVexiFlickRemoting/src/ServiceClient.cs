/*
 * Client-side IService that connects to the service over .NET Remoting IPC. Initialize starts the
 * host process if it is absent. It then registers a uniquely named IPC channel, obtains a proxy at
 * ServiceHelper.ServiceUrl, and retries until the service answers. Every other IService member
 * forwards directly to that proxy, so Initialize must run first. The service's three change events
 * are routed to the public On...Changed methods, which re-raise them to local subscribers with
 * this client as sender. Terminate detaches those routes and then terminates the service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Permissions;
using System.Threading;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace WELTETIX.TV.Remoting
{
	[Serializable]
	public class ServiceClient : MarshalByRefObject, IService
	{
		/// <summary>
		/// This stays null until Initialize runs, and any member called earlier throws
		/// NullReferenceException.
		/// </summary>
		private IService m_Service;
		#region MarshalByRefObject Members
		/// <summary>
		/// Returning null gives this object an infinite remoting lease, so the service's event
		/// callbacks into it keep working however long the client stays idle.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
		#endregion
		#region IService Members
		[SecurityPermission(SecurityAction.Demand)]
		public void Initialize()
		{
			// The host is launched only when no process with that name runs and its executable is
			// found. The one-second sleep is a fixed wait, and the retry loop below absorbs slower
			// startups.
			if (Process.GetProcessesByName("TVCenter").Length == 0)
			{
				string filePath = ServiceHelper.TvCenterExePath;
				if (filePath != null) Process.Start(filePath, "-remote");
				Thread.Sleep(1000);
			}

			IDictionary dictionary = new Hashtable();
			// The name and port get a unique suffix from the current tick count, for example
			// "<ChannelName>.Client.638000000000000000", so several clients can register side by
			// side. The listening port lets the service call back into this object.
			dictionary["name"] = dictionary["portName"] = string.Format("{0}.Client.{1}", ServiceHelper.ChannelName, DateTime.UtcNow.Ticks);
			IpcChannel channel = new IpcChannel(dictionary, null, null);
			// This is registered for the whole process with ensureSecurity false.
			ChannelServices.RegisterChannel(channel, false);

			// get proxy
			m_Service = (IService)Activator.GetObject(typeof(IService), ServiceHelper.ServiceUrl);

			// Activator.GetObject only builds a proxy, so a missing service first shows up at
			// m_Service.Initialize. Up to ten tries, one second apart, wait for it. If all ten
			// throw, the method returns without error and no events are routed. A failure after
			// some handlers were attached makes the next try attach them again.
			for (int tries = 0; tries < 10; tries++)
			{
				try
				{
					// initialize service
					m_Service.Initialize();
					// register localEvents
					m_Service.ChannelsChanged += OnChannelsChanged;
					m_Service.EpgEntriesChanged += OnEpgEntriesChanged;
					m_Service.RecordingTasksChanged += OnRecordingTasksChanged;
				}
				catch { Thread.Sleep(1000); continue; }
				// The loop ends after the first try in which Initialize and all three
				// subscriptions succeed.
				break;
			}
		}

		/// <summary>
		/// The handlers are detached before the remote Terminate, so the service no longer calls
		/// back into this client.
		/// </summary>
		public void Terminate()
		{
			// unregister localEvents
			m_Service.ChannelsChanged -= OnChannelsChanged;
			m_Service.EpgEntriesChanged -= OnEpgEntriesChanged;
			m_Service.RecordingTasksChanged -= OnRecordingTasksChanged;

			m_Service.Terminate();
		}

		public IList<IRemoteChannelList> GetTvChannelLists()
		{
			return m_Service.GetTvChannelLists();
		}

		/// <summary>
		/// The id passes unchanged to the proxy's GetChannels(int id).
		/// </summary>
		public IList<IRemoteChannel> GetChannels(int channellistId)
		{
			return m_Service.GetChannels(channellistId);
		}

		public IList<IRemoteChannel> GetChannels()
		{
			return m_Service.GetChannels();
		}
		public IList<IRemoteDeviceChannel> GetDeviceChannels(int channelId)
		{
			return m_Service.GetDeviceChannels(channelId);
		}

		public void ShowChannel(int channelId)
		{
			m_Service.ShowChannel(channelId);
		}

		/// <summary>
		/// These are local subscribers only. The service never sees them; it calls
		/// OnChannelsChanged, which fans out to this list.
		/// </summary>
		private EventHandler m_OnChannelsChanged;
		public event EventHandler ChannelsChanged
		{
			// The Synchronized accessors lock on this instance, so concurrent add and remove calls
			// do not lose delegates.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_OnChannelsChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_OnChannelsChanged -= value;
			}
		}

		public void GetEpgRange(out DateTime startTime, out DateTime endTime)
		{
			m_Service.GetEpgRange(out startTime, out endTime);
		}

		public void GetEpgRange(int channelId, out DateTime startTime, out DateTime endTime)
		{
			m_Service.GetEpgRange(channelId, out startTime, out endTime);
		}

		public IList<IRemoteEpgEntry> GetEpgEntries(int channelId, DateTime startTime, DateTime endTime)
		{
			return m_Service.GetEpgEntries(channelId, startTime, endTime);
		}
		public IRemoteEpgEntry GetEpgEntry(long epgEntryId)
		{
			return m_Service.GetEpgEntry(epgEntryId);
		}

		/// <summary>
		/// This holds local subscribers, fed by OnEpgEntriesChanged in the same way as the channel
		/// event.
		/// </summary>
		private EventHandler m_OnEpgEntriesChanged;
		public event EventHandler EpgEntriesChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_OnEpgEntriesChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_OnEpgEntriesChanged -= value;
			}
		}

		public IRemoteRecordingTask CreateRecordingTask()
		{
			return m_Service.CreateRecordingTask();
		}

		public IRemoteEditInfo AddRecordingTask(IRemoteRecordingTask task, EditOptions options)
		{
			return m_Service.AddRecordingTask(task, options);
		}

		public IRemoteEditInfo UpdateRecordingTask(IRemoteRecordingTask task, EditOptions options)
		{
			return m_Service.UpdateRecordingTask(task, options);
		}

		public void RemoveRecordingTask(long taskId)
		{
			m_Service.RemoveRecordingTask(taskId);
		}

		public IList<IRemoteRecordingTask> GetRecordingTasks(TaskState state, DateTime startTime, DateTime endTime)
		{
			return m_Service.GetRecordingTasks(state, startTime, endTime);
		}

		/// <summary>
		/// This holds local subscribers, fed by OnRecordingTasksChanged in the same way as the
		/// channel event.
		/// </summary>
		private EventHandler m_OnRecordingTasksChanged;
		public event EventHandler RecordingTasksChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				m_OnRecordingTasksChanged += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				m_OnRecordingTasksChanged -= value;
			}
		}

		public IList<IRemoteUser> GetRemoteUsers()
		{
			return m_Service.GetRemoteUsers();
		}

		public void SetRemoteUserData(string remoteUserId, string userdataKey, object userDataValue)
		{
			m_Service.SetRemoteUserData(remoteUserId, userdataKey, userDataValue);
		}

		public object GetRemoteUserData(string remoteUserId, string userdataKey)
		{
			return m_Service.GetRemoteUserData(remoteUserId, userdataKey);
		}

		public string GetApplicationVersionString()
		{
			return m_Service.GetApplicationVersionString();
		}
		#endregion

		/// <summary>
		/// The service invokes this through remoting. It ignores the incoming sender and calls each
		/// subscriber from a snapshot of the invocation list, passing this client as sender. A
		/// subscriber that throws is removed and the rest still run. For example, with three
		/// handlers where the second throws, the first and third run and the second is dropped for
		/// later events.
		/// </summary>
		public void OnChannelsChanged(object sender, EventArgs e)
		{
			if (m_OnChannelsChanged == null)
                return;
            EventHandler handler;
            foreach (Delegate d1 in m_OnChannelsChanged.GetInvocationList())
            {
                handler = (EventHandler)d1;
                try
                {
                    handler(this, e);
                }
                catch (Exception) { m_OnChannelsChanged -= handler; }
            }
		}
		/// <summary>
		/// This re-raises the event with the same snapshot-and-drop-on-exception pattern as
		/// OnChannelsChanged.
		/// </summary>
		public void OnEpgEntriesChanged(object sender, EventArgs e)
		{
			if (m_OnEpgEntriesChanged == null)
                return;
            EventHandler handler;
            foreach (Delegate d1 in m_OnEpgEntriesChanged.GetInvocationList())
            {
                handler = (EventHandler)d1;
                try
                {
                    handler(this, e);
                }
                catch (Exception) { m_OnEpgEntriesChanged -= handler; }
            }
		}
		/// <summary>
		/// This re-raises the event with the same snapshot-and-drop-on-exception pattern as
		/// OnChannelsChanged.
		/// </summary>
		public void OnRecordingTasksChanged(object sender, EventArgs e)
		{
			if (m_OnRecordingTasksChanged == null)
                return;
            EventHandler handler;
            foreach (Delegate d1 in m_OnRecordingTasksChanged.GetInvocationList())
            {
                handler = (EventHandler)d1;
                try
                {
                    handler(this, e);
                }
                catch (Exception) { m_OnRecordingTasksChanged -= handler; }
            }
		}
	}
}
