namespace WELTETIX.Transcode
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Collections;
	using System.Collections.Generic;
	using System.Threading;
	using System.Security.Permissions;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Ipc;

	using WELTETIX.QUASL;
	using WELTETIX.Misc.Util;
	using WELTETIX.Misc.IO;
	using WELTETIX.BaseMedia;

	/// <summary>
	/// As a MarshalByRefObject it crosses remoting by reference, which lets the server call its
	/// event handlers.
	/// </summary>
	[Serializable]
	public class TranscodeServerProxy : MarshalByRefObject, IDisposable, ITranscodeServer
	{
		public event TranscodeServerStateChangedEventHandler TranscodeServerStateChanged;

		public event TranscodeJobsChangedEventHandler WaitingJobsChanged;

		public event TranscodeJobsChangedEventHandler FinishedJobsChanged;

		public event ActiveJobChangedEventHandler ActiveJobChanged;

		// ITranscodeServer m_Server is only valid, if this TranscodeServerProxy is registered as a client
		private ITranscodeServer m_Server;
		private TranscodeServerState m_State;
		private bool m_Disposed;
		private object m_EventLock = new object();
		/// <summary>
		/// Connect and disconnect run under this lock, so only one of them changes m_Server at a
		/// time.
		/// </summary>
		private MutexLock m_MutexLock = new MutexLock("WELTETIX.TransportServer.Mutex");
		private string m_TranscodeServerPath = string.Empty;
		private string m_SettingsDirectory;

		#region constructors, destructors, Dispose

		public TranscodeServerProxy()
			: this(null)
		{
		}

		public TranscodeServerProxy(string settingsDirectory)
		{
			this.m_SettingsDirectory = settingsDirectory;

			// The client channel is registered only when the server executable is found; otherwise
			// the state is not set to Down.
			if (File.Exists(this.TranscodeServerPath))
			{
				// transcode server executable exists, so register remoting channel

				try
				{
					// unique channel name for each simulated client
					String ClientChannelName = String.Format("{0}.Client.{1}", TranscodeServerHelper.ChannelName, DateTime.UtcNow.Ticks);

					/// set client-server connection properties for "IPC" type connection
					IDictionary p = new Hashtable();
					p["name"] = ClientChannelName;
					p["portName"] = ClientChannelName;

					/// create Ipc channel
					/// 
					/// Both sink properties are set to null. This will cause 
					/// correct sink chains to be constructed by .Net.
					IpcChannel chan = new IpcChannel(
						p,
						null,
						null);

					// register channel with .Net remoting
					ChannelServices.RegisterChannel(chan, false);
					// Changes the state only if it differs; nobody has subscribed yet inside the
					// constructor.
					StateCore = TranscodeServerState.Down;
				}
				catch
				{
				}
			}
		}

		~TranscodeServerProxy()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			QUASL.PTrace.D2("Dipose()");

			// The disconnect and mutex disposal run once. On the finalizer path, DisconnectServer
			// still makes remote calls.
			if (!m_Disposed)
			{
				DisconnectServer();
				m_MutexLock.Dispose();
			}
			m_Disposed = true;
		}
		#endregion

		#region Properties
		public TranscodeServerState TranscodeServerState
		{
			get
			{
				return m_State;
			}
		}
		#endregion

		#region ITranscodeServer
		public WELTETIX.Misc.Util.ParameterInfo[] GetParameterInfos()
		{
			// Each call connects first. ConnectServer throws on timeout or on NotAvailable, and
			// otherwise leaves m_Server set.
			ConnectServer();
			return m_Server.GetParameterInfos();
		}

		public void SetParameter(string Name, object Value)
		{
			ConnectServer();
			m_Server.SetParameter(Name, Value);
		}

		public object GetParameter(string Name)
		{
			ConnectServer();
			return m_Server.GetParameter(Name);
		}

		public WELTETIX.Misc.Util.Parameter[] GetParameters()
		{
			ConnectServer();
			return m_Server.GetParameters();
		}
		#endregion

		#region ITranscoder
		public void AddJob(ITranscodeJob Job, TranscodeJobAddMode Mode = TranscodeJobAddMode.Append)
		{
			ConnectServer();
			m_Server.AddJob(Job, Mode);
		}

		public void RemoveWaitingJobs(Guid[] JobIDs)
		{
			ConnectServer();
			m_Server.RemoveWaitingJobs(JobIDs);
		}

		public void MoveWaitingJobs(Guid[] JobIDs, int Newpos, bool NextJobFirst)
		{
			ConnectServer();
			m_Server.MoveWaitingJobs(JobIDs, Newpos, NextJobFirst);
		}

		public ITranscodeJob[] GetWaitingJobs(Guid ClientID, bool NextJobFirst)
		{
			ConnectServer();
			if (m_Server != null)
				return m_Server.GetWaitingJobs(ClientID, NextJobFirst);
			return null;
		}

		public ITranscodeJob ActiveJob
		{
			get
			{
				ConnectServer();
				if (m_Server != null)
					return m_Server.ActiveJob;
				return null;
			}
		}

		public void CancelActiveJob()
		{
			ConnectServer();
			m_Server.CancelActiveJob();
		}

		public void GetActiveJobStatistics(out double Progress, out TimeSpan ElapsedTime, out TimeSpan RemainingTime)
		{
			ConnectServer();
			m_Server.GetActiveJobStatistics(out Progress, out ElapsedTime, out RemainingTime);
		}

		public ITranscodeJob[] GetFinishedJobs(Guid ClientID, bool bIncludeNonFailed, bool bIncludeFailed)
		{
			ConnectServer();
			return m_Server.GetFinishedJobs(ClientID, bIncludeNonFailed, bIncludeFailed);
		}

		public void RemoveFinishedJobs(Guid[] JobIDs)
		{
			ConnectServer();
			m_Server.RemoveFinishedJobs(JobIDs);
		}

		public CompressionProfile[] GetSupportedCompressionProfiles(WELTETIX.BaseMedia.MediaTypes mediaType)
		{
			ConnectServer();
			return m_Server.GetSupportedCompressionProfiles(mediaType);
		}

		public ITranscodeJob GetJobFromID(System.Guid JobID)
		{
			ConnectServer();
			return m_Server.GetJobFromID(JobID);
		}

		public System.Guid GetScheduledJobID(string SourcePath, System.Guid ProfileID)
		{
			ConnectServer();
			return m_Server.GetScheduledJobID(SourcePath, ProfileID);
		}

		public void GetOverAllJobStatistics(Guid JobID, out System.TimeSpan RemainingTime)
		{
			ConnectServer();
			m_Server.GetOverAllJobStatistics(JobID, out RemainingTime);
		}

		/// <summary>Get encoding statistics.</summary>
		/// <param name="JobID">The scheduled JobID.</param>
		/// <param name="EstimatedTime">Exstimated encode time in milliseconds.</param>
		/// <param name="EstimatedSize">OUT: The EstimatedSize of target media in byte.</param>
		/// <remarks>
		///	<para>
		///	To calculate an estimation, all following criterias must be true:
		///	1) The job is scheduled.
		///	2) There must already be an encoded job with the same profile as the scheduled one with a size greater than 0, that was started and finished in the same instance of transcode. 
		///	Note: The finished jobs aren't stored permanently at this time. 
		///	After a transcode restart there is no more reference job available for the estimation.
		///	</para>
		///	<para>EstimatedTime indicates the estimated time in msec much.</para>
		///	<para>EstimatedSize indicates the estimated size in byte much.</para>
		/// </remarks>
		/// <returns>True, if statistics are valid.</returns>
		public bool GetStatistics(System.Guid JobID, out TimeSpan EstimatedTime, out long EstimatedSize)
		{
			ConnectServer();
			return m_Server.GetStatistics(JobID, out EstimatedTime, out EstimatedSize);
		}

		/// <summary>Get encoding statistics for a given media file.</summary>
		/// <param name="FilePath">The file path.</param>
		/// <param name="ProfileID">The ProfileID.</param>
		/// <param name="ExstimatedTime">Exstimated encode time in mill seconds</param>
		/// <param name="EstimatedSize">OUT: The EstimatedSize of target media in byte.</param>
		/// <remarks>
		///	<para>
		///	To calculate an estimation, all following criterias must be true:
		///	1) There must already be an encoded job with the same profile as the given file with a size greater than 0, that was started and finished in the same instance of transcode. 
		///	Note: The finished jobs aren't stored permanently at this time. 
		///	After a transcode restart there is no more reference job available for the estimation.
		///	</para>
		///	<para>EstimatedTime indicates the estimated time in msec much.</para>
		///	<para>EstimatedSize indicates the estimated size in byte much.</para>
		/// </remarks>
		/// <returns>True, if statistics are valid.</returns>
		public bool GetStatistics(string FilePath, Guid ProfileID, out TimeSpan ExstimatedTime, out long EstimatedSize)
		{
			ConnectServer();
			return m_Server.GetStatistics(FilePath, ProfileID, out ExstimatedTime, out EstimatedSize);
		}

		/// <summary>Get encoding statistics for a given media file.</summary>
		/// <param name="Item">The media item.</param>
		/// <param name="ProfileID">The ProfileID.</param>
		/// <param name="ExstimatedTime">Exstimated encode time in mill seconds</param>
		/// <param name="EstimatedSize">OUT: The EstimatedSize of target media in byte.</param>
		/// <remarks>
		///	<para>
		///	To calculate an estimation, all following criterias must be true:
		///	1) There must already be an encoded job with the same profile as the given file with a size greater than 0, that was started and finished in the same instance of transcode. 
		///	Note: The finished jobs aren't stored permanently at this time. 
		///	After a transcode restart there is no more reference job available for the estimation.
		///	</para>
		///	<para>EstimatedTime indicates the estimated time in msec much.</para>
		///	<para>EstimatedSize indicates the estimated size in byte much.</para>
		/// </remarks>
		/// <returns>True, if statistics are valid.</returns>
		public bool GetStatistics(WELTETIX.BaseMedia.IPMediaItem Item, System.Guid ProfileID, out System.TimeSpan ExstimatedTime, out long EstimatedSize)
		{
			ConnectServer();
			return m_Server.GetStatistics(Item, ProfileID, out ExstimatedTime, out EstimatedSize);
		}
		#endregion

		#region own methods


		public void Shutdown()
		{
			ConnectServer();
			m_Server.Shutdown();
		}
		#endregion

		#region MarshalByRefObject
		/// <summary>
		/// This allows the Object inherited from MarshalByRefObject to have a permanent lifetime and this is required if you want to save the state of the library 
		/// </summary>
		/// <returns>null forces a "infinite lease lifetime"</returns>
		public override object InitializeLifetimeService()
		{
			// Null means the lease never expires, so server callbacks keep reaching this proxy.
			return null;
		}
		#endregion

		#region private Methods
		private TranscodeServerState StateCore
		{
			set
			{
				// Raised only on a real change.
				if (m_State != value)
				{
					m_State = value;
					if (TranscodeServerStateChanged != null)
					{
						TranscodeServerStateChanged(this, m_State);
					}
				}
			}
		}

		private void StartTranscodeServer()
		{
			try
			{
				// The settings directory reaches the server as a /SettingsDir argument. A missing
				// directory or a failed Process.Start ends as NotAvailable, and ConnectServer then
				// throws at its first check.
				if (!string.IsNullOrEmpty(this.m_SettingsDirectory))
				{
					if (!Directory.Exists(this.m_SettingsDirectory))
					{
						throw new ArgumentException("SettingsDirectory does not exist.");
					}
					string args = string.Format("/SettingsDir=\"{0}\"", this.m_SettingsDirectory);
					Process.Start(this.TranscodeServerPath, args);
				}
				else
				{
					Process.Start(this.TranscodeServerPath);
				}
			}
			catch
			{
				StateCore = TranscodeServerState.NotAvailable;
			}
		}

		[SecurityPermission(SecurityAction.Demand)]
		private void ConnectServer()
		{
			if (this.TranscodeServerState == TranscodeServerState.NotAvailable)
				throw new Exception("TranscodeServer not available.");

			using (MutexAutoLock MLock = new MutexAutoLock(m_MutexLock))
			{
				// create/wait for event for interprocess signalling
				bool bNew;
				// bNew means no running server has signalled yet. Any old server reference is
				// dropped and a new server process is started.
				TranscodeServerEvent ewh = new TranscodeServerEvent(false, EventResetMode.ManualReset, "WELTETIX.TransportServer.Event", out bNew);

				if (bNew)
				{
					m_Server = null;
					StartTranscodeServer();
				}

				// wait for event to be signaled
				bool bEventFired = ewh.WaitOne(20000, false);
				ewh.Close();
				if (!bEventFired)
					throw new Exception("Connect to TranscodeServer failed with timeout.");

				if (m_Server == null)
				{
					try
					{
						// GetObject creates the proxy locally. Reading TranscodeServerState is the
						// first actual contact, and any failure there is reported as a generic
						// internal error.
						m_Server = (ITranscodeServer)Activator.GetObject(typeof(ITranscodeServer), TranscodeServerHelper.ServiceUrl);
						StateCore = m_Server.TranscodeServerState;
						// The handlers are public and re-raise the events with this proxy as
						// sender.
						m_Server.WaitingJobsChanged += OnWaitingJobsChanged;
						m_Server.FinishedJobsChanged += OnFinishedJobsChanged;
						m_Server.ActiveJobChanged += OnActiveJobChanged;
						m_Server.TranscodeServerStateChanged += OnTranscodeServerStateChanged;
					}
					catch
					{
						m_Server = null;
						throw new Exception("Internal error while connecting to TranscodeServer.");
					}
				}
			}
		}

		public void OnWaitingJobsChanged(object Sender, JobsChangedType Type, ITranscodeJob[] Jobs)
		{
			if (WaitingJobsChanged != null)
			{
				WaitingJobsChanged(this, Type, Jobs);
			}
		}


		public void OnFinishedJobsChanged(object Sender, JobsChangedType Type, ITranscodeJob[] Jobs)
		{
			if (FinishedJobsChanged != null)
			{
				FinishedJobsChanged(this, Type, Jobs);
			}
		}

		public void OnActiveJobChanged(object Sender, ITranscodeJob OldJob, ITranscodeJob NewJob, ITranscodeJob FinishedJob)
		{
			if (ActiveJobChanged != null)
			{
				ActiveJobChanged(this, OldJob, NewJob, FinishedJob);
			}
		}

		public void OnTranscodeServerStateChanged(object Sender, TranscodeServerState State)
		{
			if (TranscodeServerStateChanged != null)
			{
				TranscodeServerStateChanged(this, State);
			}
		}

		private void DisconnectServer()
		{
			using (MutexAutoLock MLock = new MutexAutoLock(m_MutexLock))
			{
				if (m_Server != null)
				{
					try
					{
						// The state goes to Down before unsubscribing. If unsubscribing fails, the
						// reference is still dropped.
						StateCore = TranscodeServerState.Down;
						m_Server.WaitingJobsChanged -= OnWaitingJobsChanged;
						m_Server.FinishedJobsChanged -= OnFinishedJobsChanged;
						m_Server.ActiveJobChanged -= OnActiveJobChanged;
						m_Server.TranscodeServerStateChanged -= OnTranscodeServerStateChanged;
					}
					catch
					{
					}
					m_Server = null;
				}
			}
		}

		private void CheckForValidState()
		{
			if (m_State == TranscodeServerState.NotAvailable ||
				m_State == TranscodeServerState.StartingUp ||
				m_State == TranscodeServerState.ShuttingDown)
				throw new Exception("TranscodeServer not usable.");
		}
		#endregion

		#region Properties
		private string TranscodeServerPath
		{
			get
			{
				// The cached path is rechecked on every access. The search order is InstallPath,
				// then TranscodeServer3.exe beside this assembly. An empty result makes the next
				// access search again.
				if (! File.Exists(m_TranscodeServerPath))
				{
					m_TranscodeServerPath = InstallPath.TranscodeServerExe;
					if (! File.Exists(m_TranscodeServerPath))
					{
						// try current assembly location
						m_TranscodeServerPath = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "TranscodeServer3.exe");
						if (! File.Exists(m_TranscodeServerPath))
						{
							m_TranscodeServerPath = string.Empty;
						}
					}
				}

				return m_TranscodeServerPath;
			}
		}
		#endregion
	}
}
