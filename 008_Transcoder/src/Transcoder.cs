/*
 * Runs transcode jobs one at a time on a background thread, keeping a waiting queue, a finished
 * list and per-profile timing samples. Callers add, move and remove jobs under the m_Jobs lock.
 * The worker takes the queue head when idle, makes it m_ActiveJob and hands it to
 * TBoneHelper.Start, then waits on the m_Jobs monitor. TBoneHelper's TBoneDone callback retires
 * the active job (requeued, finished or dropped), records a timing sample, and pulses the monitor
 * so the worker picks the next job. The queue and finished list are loaded with BinaryFormatter at
 * construction and saved on dispose, and the samples feed the time and size estimates.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

using WELTETIX.BaseMedia;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;

namespace WELTETIX.Transcode
{
	/// <summary>
	/// Derives from MarshalByRefObject, so remoting clients call into this single instance rather
	/// than a copy.
	/// </summary>
	public class Transcoder : MarshalByRefObject, IDisposable, ITranscoder
	{
		#region Private classes
	
		/// <summary>
		/// Snapshot that SaveSettings writes and LoadSettings reads back; it holds references to
		/// the live lists at save time.
		/// </summary>
		[Serializable]
		private class TranscoderSettings
		{
			public ArrayList WaitingJobs;
			public ArrayList FinishedJobs;
			public TranscoderSettings(ArrayList Waiting, ArrayList Finished)
			{
				WaitingJobs = Waiting;
				FinishedJobs = Finished;
			}
		}
		#endregion

		#region Events
		public event TranscodeJobsChangedEventHandler WaitingJobsChanged;
		public event TranscodeJobsChangedEventHandler FinishedJobsChanged;
		public event ActiveJobChangedEventHandler ActiveJobChanged;
		#endregion

		/// <summary>
		/// Makes Stop and SaveSettings run only on the first Dispose call, whether that call comes
		/// from Dispose() or the finalizer.
		/// </summary>
		private bool m_Disposed;
		/// <summary>
		/// Waiting queue; index 0 runs next. It is also the monitor the worker waits on, and most
		/// members lock it, including when they touch m_ActiveJob.
		/// </summary>
		private ArrayList m_Jobs;
		private ArrayList m_FinishedJobs;
		private string m_SettingsDirectory;
		/// <summary>
		/// Null means idle. The worker sets it just before starting a job; OnTBoneDone or a failed
		/// start clears it.
		/// </summary>
		private ITranscodeJob m_ActiveJob;
		private Thread m_WorkerThread;
		/// <summary>
		/// Set by Stop and polled by the worker loop; the worker clears it on exit so a later Run
		/// can start again.
		/// </summary>
		private bool m_bStopWorker;
		/// <summary>
		/// Maps a profile ID to an ArrayList of AVStatistic samples, at most five per profile.
		/// </summary>
		private Hashtable m_Statistics;
		private TBoneHelper m_TBoneHelper;
		/// <summary>
		/// Read by OnTBoneDone after a cancel: false puts the job back at the queue front, true
		/// retires it with ErrorCode.Canceled.
		/// </summary>
		private bool m_bRemoveCanceledJob;
		/// <summary>
		/// Start time of the active job; the base for elapsed time, remaining time and TimeNeeded.
		/// </summary>
		private DateTime m_StartTime;


		public Transcoder():this(null){}
		/// <summary>
		/// The empty lists are created first so that a failed load still leaves usable state;
		/// LoadSettings may replace them. Run comes last so the worker sees the restored queue. A
		/// null directory selects the default folder in SettingsFilePath.
		/// </summary>
		public Transcoder(string settingsDirectory)
		{
			m_SettingsDirectory = settingsDirectory;
			m_Jobs = new ArrayList();
			m_FinishedJobs = new ArrayList();
			m_Statistics = new Hashtable();
			LoadSettings();
			LoadStatistics();
			Run();
		}

		~Transcoder()
		{
			Dispose(false);
			
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Stopping first lets a running job be cancelled and requeued before the queue is written
		/// to disk.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			PTrace.D2("Dipose()");
			if(!m_Disposed){
				Stop();
				SaveSettings();
			}
			m_Disposed = true;
		}

		#region ITranscoder implementation
		public ITranscodeJob ActiveJob
		{
			get
			{		
				return m_ActiveJob;
			}
		}

		/// <summary>
		/// Passes true, so the cancelled job ends as Canceled instead of returning to the queue.
		/// </summary>
		public void CancelActiveJob()
		{
			lock(this){
				CancelActiveJobCore(true);
			}
		}

		/// <summary>
		/// A job whose source path (compared case-insensitively) and profile ID match a waiting or
		/// active job is dropped without an event. Immediatly cancels the running job without
		/// removing it, so OnTBoneDone requeues that job rather than discarding it.
		/// </summary>
		public void AddJob(ITranscodeJob Job, TranscodeJobAddMode Mode)
		{
			PTrace.D1("AddJob " + Job.DisplayText);
			lock(m_Jobs){
				if(IsJobScheduled(Job))
					return ;
				switch(Mode){
					case TranscodeJobAddMode.Append:
						m_Jobs.Add(Job);
						break;
					case TranscodeJobAddMode.Next:
						m_Jobs.Insert(0, Job);
						break;
					case TranscodeJobAddMode.Immediatly:
						CancelActiveJobCore(false);
						m_Jobs.Insert(0, Job);
						break;
				}
				// Wakes the worker if it is blocked waiting for work.
				Monitor.Pulse(m_Jobs);
			}
			OnWaitingJobsChanged(JobsChangedType.Add, new ITranscodeJob[]{Job});
		}

		/// <summary>
		/// An ID that matches the active job cancels it with removal; that job is then reported
		/// through ActiveJobChanged and FinishedJobsChanged from OnTBoneDone, not in this method's
		/// Remove event. Unknown IDs are skipped.
		/// </summary>
		public void RemoveWaitingJobs(Guid[] JobIDs)
		{
			PTrace.D1("RemoveJob");
			ArrayList removedJobs = new ArrayList();
			foreach(Guid jobID in JobIDs){
				if(m_ActiveJob != null && m_ActiveJob.ID == jobID){
						CancelActiveJobCore(true);
				}else{
					lock(m_Jobs){
						int index = IndexOfWaitingJob(jobID);
						if(index >= 0){
							removedJobs.Add(m_Jobs[index]);
							m_Jobs.RemoveAt(index);
						}
					}
				}
			}
			if(removedJobs.Count > 0)
				OnWaitingJobsChanged(JobsChangedType.Remove, (ITranscodeJob[])removedJobs.ToArray(typeof(ITranscodeJob)));
		}

		/// <summary>
		/// NewPos counts from the front when NextJobFirst is true, otherwise from the back. With 5
		/// jobs and NewPos 1 from the back, the index becomes 4. The valid range is 0..Count
		/// inclusive. After RemoveAt, later items shift left, so a target behind the old index is
		/// reduced by one. Example: moving index 1 to 3 in five jobs inserts at 2 in the four
		/// remaining.
		/// </summary>
		public void MoveWaitingJobs(Guid[] JobIDs, int NewPos, bool NextJobFirst) 
		{
			lock(m_Jobs){
				if(!NextJobFirst)
					NewPos = m_Jobs.Count - NewPos;
				if(NewPos < 0 || NewPos > m_Jobs.Count)
					throw new TranscodeException("Invalid posititon", ErrorCode.Failed);
				foreach(Guid jobID in JobIDs){
					int index = IndexOfWaitingJob(jobID);
					if(index < 0)
						continue;
					ITranscodeJob job = (ITranscodeJob)m_Jobs[index];
					m_Jobs.RemoveAt(index);
					if(NewPos <= index)
						m_Jobs.Insert(NewPos, job);
					else
						m_Jobs.Insert(NewPos - 1, job);
				}
			}
			// Reset carries no job list; listeners are expected to re-read the queue.
			OnWaitingJobsChanged(JobsChangedType.Reset, null);
		}

		/// <summary>
		/// Guid.Empty returns every client's jobs. When NextJobFirst is false, the array is built
		/// from the back of the queue. The array is new, but its elements are the queued job
		/// objects themselves.
		/// </summary>
		public ITranscodeJob[] GetWaitingJobs(Guid ClientID, bool NextJobFirst)
		{
			ArrayList jobs = new ArrayList();
			lock(m_Jobs){
				if(NextJobFirst){
					for(int i=0; i<m_Jobs.Count; i++){
						ITranscodeJob job = (ITranscodeJob)m_Jobs[i];
						if(ClientID == Guid.Empty || ClientID != Guid.Empty && ClientID == job.ClientID)
							jobs.Add(job);
					}
				}
				else{
					for(int i=m_Jobs.Count - 1; i >=0 ; i--){
						ITranscodeJob job = (ITranscodeJob)m_Jobs[i];
						if(ClientID == Guid.Empty || ClientID != Guid.Empty && ClientID == job.ClientID)
							jobs.Add(job);
					}
				}
			}
			return (ITranscodeJob[])jobs.ToArray(typeof(ITranscodeJob));
		}

		/// <summary>
		/// A Result of ErrorCode.OK counts as non-failed; every other result, Canceled included,
		/// counts as failed. With both flags false the result is empty.
		/// </summary>
		public ITranscodeJob[] GetFinishedJobs(Guid ClientID, bool bIncludeNonFailed, bool bIncludeFailed)
		{
			ITranscodeJob[] jobs;
			lock(m_FinishedJobs){
				ArrayList al = new ArrayList();
				if(ClientID == Guid.Empty){
					foreach(ITranscodeJob job in m_FinishedJobs){
						if(bIncludeNonFailed && job.Result == ErrorCode.OK)
							al.Add(job);
						else if(bIncludeFailed && job.Result != ErrorCode.OK)
							al.Add(job);
					}					
				}else{
					foreach(ITranscodeJob job in m_FinishedJobs){
						if(job.ClientID != ClientID)
							continue;
						if(bIncludeNonFailed && job.Result == ErrorCode.OK)
							al.Add(job);
						else if(bIncludeFailed && job.Result != ErrorCode.OK)
							al.Add(job);
					}
				}
				jobs = (ITranscodeJob[])al.ToArray(typeof(ITranscodeJob));
			}
			return jobs;
		}

		/// <summary>
		/// The break leaves the inner foreach right after Remove, so the enumerator never moves
		/// over the changed list. The Remove event fires even when no ID matched, with an empty
		/// array.
		/// </summary>
		public void RemoveFinishedJobs(Guid[] JobIDs)
		{
			ArrayList RemovedJobs = new ArrayList();
			lock(m_FinishedJobs) {
				foreach(Guid jobID in JobIDs){
					foreach(ITranscodeJob job in m_FinishedJobs){
						if(job.ID == jobID){
							RemovedJobs.Add(job);
							m_FinishedJobs.Remove(job);
							break;
						}
					}
				}
			}
			OnFinishedJobsChanged(JobsChangedType.Remove, (ITranscodeJob[])RemovedJobs.ToArray(typeof(ITranscodeJob)));
		}

		/// <summary>
		/// Returns null for every media type.
		/// </summary>
		public CompressionProfile[] GetSupportedCompressionProfiles(MediaTypes mediaType)
		{
			return null;
		}

		/// <summary>
		/// Searches the waiting queue before the active job and returns the result of Clone, not
		/// the stored object.
		/// </summary>
		public ITranscodeJob GetJobFromID(Guid JobID) 
		{
			lock(m_Jobs){
				foreach(ITranscodeJob job in m_Jobs){
					if(job.ID == JobID)
						return (ITranscodeJob)job.Clone();
				}
				if(m_ActiveJob != null && m_ActiveJob.ID == JobID)
					return (ITranscodeJob)m_ActiveJob.Clone();
			}
			return null;
		}

		/// <summary>
		/// Both paths are lowercased, so matching ignores case. Every queued job must carry
		/// CompressionProfile and SourcePath parameters, or the casts throw. Returns Guid.Empty
		/// when nothing matches.
		/// </summary>
		public Guid GetScheduledJobID(String SourcePath, Guid ProfileID)
		{
			lock(m_Jobs){
				SourcePath = SourcePath.ToLower();
				foreach(ITranscodeJob job in m_Jobs){
					CompressionProfile profile = (CompressionProfile)job.Parameters[TranscodeJobParams.CompressionProfile];
					String sourcePath = ((String)job.Parameters[TranscodeJobParams.SourcePath]).ToLower();
					if(ProfileID == profile.ID && SourcePath == sourcePath)
						return job.ID;
				}

				if(m_ActiveJob != null){
					CompressionProfile profile = (CompressionProfile)m_ActiveJob.Parameters[TranscodeJobParams.CompressionProfile];
					String sourcePath = ((String)m_ActiveJob.Parameters[TranscodeJobParams.SourcePath]).ToLower();
					if(ProfileID == profile.ID && SourcePath == sourcePath)
						return m_ActiveJob.ID;
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Total time is estimated as elapsed divided by progress. If 60 s have elapsed at Progress
		/// 0.25, the total is 240 s and the remaining time is 180 s. If reading Progress fails, the
		/// error is logged and Progress stays 0, which gives zero remaining time.
		/// </summary>
		public void GetActiveJobStatistics(out double Progress,  out System.TimeSpan ElapsedTime, out System.TimeSpan RemainingTime) 
		{
			lock(this){
				lock(m_Jobs){
					Progress = 0.0;
					if(m_ActiveJob == null) {
						ElapsedTime = TimeSpan.Zero;
						RemainingTime = TimeSpan.Zero;
					} else {
						try {
							if (m_TBoneHelper!=null) {
								Progress = m_TBoneHelper.Progress;
							}
						} catch(Exception E) {
							PTrace.DERR(E.ToString());
						}						
						ElapsedTime = DateTime.Now - m_StartTime;
						if (Progress > 0) {
							RemainingTime = new TimeSpan((long)((double)ElapsedTime.Ticks / Progress)) - ElapsedTime;
						} else {
							RemainingTime = TimeSpan.Zero;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the estimates of every waiting job from the head through the target, inclusive,
		/// then the active job's remaining time. An unknown ID yields only the active job's share.
		/// The nested call re-enters locks this thread already holds.
		/// </summary>
		public void GetOverAllJobStatistics(Guid JobID, out System.TimeSpan RemainingTime) {
			RemainingTime = TimeSpan.Zero;
			lock(this) lock(m_Jobs){
				// find job in lists of jobs
				int jobIndex = -1;
				for(int i=0; i<m_Jobs.Count; i++) {
					if (((ITranscodeJob)m_Jobs[i]).ID == JobID) {
						jobIndex = i;
						break;
					}
				}
				if (jobIndex >= 0) {
					for(int i=0; i<=jobIndex; i++) {
						TimeSpan t;
						long s;
						GetStatistics((ITranscodeJob)m_Jobs[i], out t, out s);
						RemainingTime = RemainingTime.Add(t);
					}
				}
				if (m_ActiveJob != null) {
					double p;
					TimeSpan elapsedTime;
					TimeSpan remainingTimeActive;
					GetActiveJobStatistics(out p, out elapsedTime, out remainingTimeActive);
					RemainingTime = RemainingTime.Add(remainingTimeActive);
				}
			}
		}

		/// <summary>
		/// A job that GetJobFromID cannot find is passed on as null, and GetStatistics then returns
		/// false.
		/// </summary>
		public bool GetStatistics(Guid JobID, out System.TimeSpan EstimatedTime, out long EstimatedSize)
		{
			EstimatedTime = TimeSpan.Zero;
			EstimatedSize = 0;
			return GetStatistics(GetJobFromID(JobID), out EstimatedTime, out EstimatedSize);
		}

		/// <summary>
		/// Any failure while probing the file returns false with both outputs zero.
		/// </summary>
		public bool GetStatistics(String FilePath, Guid ProfileID, out System.TimeSpan ExstimatedTime, out long EstimatedSize) 
		{
			ExstimatedTime = TimeSpan.Zero;
			EstimatedSize = 0;
			try{
				IPMediaItem item = MediaDetect.CreateMediaItemFromFile(FilePath, null);
				return GetStatistics(item, ProfileID, out ExstimatedTime, out EstimatedSize);
			}catch{
			}
			return false;
		}
		/// <summary>
		/// For video, the duration is the longer of the video and audio track durations. For media
		/// types other than Video and Audio, the duration stays 0. A failed cast or lookup returns
		/// false.
		/// </summary>
		public bool GetStatistics(IPMediaItem Item, Guid ProfileID, out System.TimeSpan ExstimatedTime, out long EstimatedSize) 
		{
			ExstimatedTime = TimeSpan.Zero;
			EstimatedSize = 0;
			
			try{	
				
				long Duration = 0;
				switch (Item.MediaType) 
				{
					case MediaTypes.Video:
						Duration = Math.Max(((IPPropertiesVideo)Item).vDuration, ((IPPropertiesAudio)Item).aDuration);
						break;
					case MediaTypes.Audio:
						Duration = ((IPPropertiesAudio)Item).aDuration;
						break;
				}
					

				bool fResult = GetStatisticsCore(Item.MediaType, ((IPPropertiesStorage)Item).FileSize, Duration, ProfileID, out ExstimatedTime, out EstimatedSize);
				CompressionProfile P1 = CompressionProfileManager.GlobalInstance.GetCompressionProfile(ProfileID);
				if (P1!=null) 
				{
					PTrace.D1(string.Format("GetStatistic {0} -> {1} : Time: {2}  Size: {3}", ((IPPropertiesStorage)Item).StoragePath, P1.DisplayName, ExstimatedTime.ToString(), EstimatedSize));
				}
				return fResult;
			} catch { 
				return false;
			}
		}
		#endregion //ITranscoder implementation
		/// <summary>
		/// Returning null gives this remoting object an unlimited lease, so it is not collected
		/// while clients hold proxies.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	
		#region Protected methods
		protected bool IsRunning
		{
			get{
				return m_WorkerThread != null;
			}
		}

		/// <summary>
		/// Does nothing if a worker already exists. The check and the assignment happen under one
		/// lock, so two callers cannot both start a thread.
		/// </summary>
		protected virtual void Run()
		{
			Thread thread;
			lock(m_Jobs){
				if(m_WorkerThread != null)
					return;
				thread = new Thread(new ThreadStart(Worker));
				thread.Name = "Transcoding Thread";
				thread.Priority = ThreadPriority.BelowNormal;
				thread.Start();
				m_WorkerThread = thread;
			}			
		}

		/// <summary>
		/// The active job is cancelled without removal, so it is requeued and saved. Join waits at
		/// most one second, and the thread reference is cleared whether or not the thread has ended
		/// by then.
		/// </summary>
		protected virtual void Stop()
		{
			lock(m_Jobs){
				CancelActiveJobCore(false);
				if(m_WorkerThread != null){
					m_bStopWorker = true;
					Monitor.Pulse(m_Jobs);
				}
			}
			if(m_WorkerThread != null){
				m_WorkerThread.Join(1000);
				m_WorkerThread = null;
			}
		}

		/// <summary>
		/// Only asks TBoneHelper to cancel; retiring or requeuing the job happens later in
		/// OnTBoneDone, which reads the flag set here. Does nothing when no job is active.
		/// </summary>
		protected virtual void CancelActiveJobCore(bool bRemoveJob)
		{
			if(m_ActiveJob == null)
				return ;
			m_bRemoveCanceledJob = bRemoveJob;
			if(m_TBoneHelper != null) {
				try{
					m_TBoneHelper.Cancel();
				}
				catch(Exception E) {
					PTrace.DERR(E.ToString());
				}
			}
		}

		/// <summary>
		/// A job counts as scheduled when a waiting or active job has the same source path and
		/// profile ID.
		/// </summary>
		private bool IsJobScheduled(ITranscodeJob Job){
			CompressionProfile profile = (CompressionProfile)Job.Parameters[TranscodeJobParams.CompressionProfile];
			string sourcePath = ((string)Job.Parameters[TranscodeJobParams.SourcePath]).ToLower();
			return GetScheduledJobID(sourcePath, profile.ID) != Guid.Empty;
		}
		
		/// <summary>
		/// Each subscriber is called separately, so one that throws does not stop the others; the
		/// one that threw is unsubscribed.
		/// </summary>
		protected virtual void OnWaitingJobsChanged(JobsChangedType Type, ITranscodeJob[] Jobs) 
		{
			if(WaitingJobsChanged == null)
				return ;
			foreach(TranscodeJobsChangedEventHandler handler in WaitingJobsChanged.GetInvocationList()){
				try{
					handler(this, Type, Jobs);
				}catch(Exception e){
					PTrace.DERR(e.Message);
					WaitingJobsChanged -= handler;
				}
			}
		}

		protected virtual void OnFinishedJobsChanged(JobsChangedType Type, ITranscodeJob[] Jobs) 
		{
			if(FinishedJobsChanged == null)
				return ;
			foreach(TranscodeJobsChangedEventHandler handler in FinishedJobsChanged.GetInvocationList()){
				try{
					handler(this, Type, Jobs);
				}catch(Exception e){
					PTrace.DERR(e.Message);
					FinishedJobsChanged -= handler;
				}
			}
		}
		
		protected virtual void OnActiveJobChanged(ITranscodeJob OldJob, ITranscodeJob NewJob, ITranscodeJob FinishedJob) 
		{   
			if(ActiveJobChanged == null)
				return ;
			foreach(ActiveJobChangedEventHandler handler in ActiveJobChanged.GetInvocationList()){
				try{
					handler(this, OldJob, NewJob, FinishedJob);
				}catch(Exception e){
					PTrace.DERR(e.Message);
					ActiveJobChanged -= handler;
				}
			}
		}

		/// <summary>
		/// Called by the worker each time it finds no active job and an empty queue; empty by
		/// default for subclasses to override.
		/// </summary>
		protected virtual void OnWentEmpty() {
		}

		/// <summary>
		/// The formatter resolves types through KnownTypesBinder. Any failure, such as a missing or
		/// unreadable file, is logged and leaves the constructor's empty lists in place.
		/// </summary>
		private void LoadSettings()
		{
			FileStream fileStream = null;
			try{
				BinaryFormatter formater = new BinaryFormatter();
				formater.Binder = new KnownTypesBinder();
				fileStream = new FileStream(SettingsFilePath, FileMode.Open);
				TranscoderSettings settings = (TranscoderSettings)formater.Deserialize(fileStream);
				m_Jobs = settings.WaitingJobs;
				m_FinishedJobs = settings.FinishedJobs;
				fileStream.Close();
			}catch(Exception e){
				PTrace.DERR(e.ToString());
			}finally{
				if(fileStream != null)
					fileStream.Close();
			}
		}

		/// <summary>
		/// Creates the folder if needed. Errors are logged and not thrown, so a failed save does
		/// not stop Dispose.
		/// </summary>
		private void SaveSettings()
		{
			try{
				string fileName = SettingsFilePath;
				string directory = Path.GetDirectoryName(fileName);
				if(!Directory.Exists(directory))
					Directory.CreateDirectory(directory);
				BinaryFormatter formater = new BinaryFormatter();
				FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate);
				TranscoderSettings settings = new TranscoderSettings(m_Jobs, m_FinishedJobs);
				formater.Serialize(fileStream, settings);
				fileStream.Close();
			}catch(Exception e){
				PTrace.DERR(e.ToString());
			}
		}

		/// <summary>
		/// When no directory was given, the file lives in a subfolder of the machine-wide
		/// CommonApplicationData folder.
		/// </summary>
		private string SettingsFilePath
		{
			get{
				string directory = m_SettingsDirectory;
                if (directory == null)
                    directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELTETIX Systems\\TranscodeServer");
                return Path.Combine(directory, "Transcoder.data");
			}
		}

		/// <summary>
		/// Replaces the whole table. On failure the previous table stays. It is also called from
		/// GetStatisticsCore, so every estimate rereads the file.
		/// </summary>
		private void LoadStatistics()
		{
			FileStream fileStream = null;
			try{
				BinaryFormatter formater = new BinaryFormatter();
				formater.Binder = new KnownTypesBinder();
				fileStream = new FileStream(StatisticsFilePath, FileMode.Open);
				m_Statistics = (Hashtable)formater.Deserialize(fileStream);
				fileStream.Close();
			}catch(Exception E){
				PTrace.DERR(E.ToString());
			}finally{
				if(fileStream != null)
					fileStream.Close();
			}
		}

		private void SaveStatistics()
		{
			try{
				string fileName = StatisticsFilePath;
				string directory = Path.GetDirectoryName(fileName);
				if(!Directory.Exists(directory))
					Directory.CreateDirectory(directory);
				BinaryFormatter formater = new BinaryFormatter();
				FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate);
				formater.Serialize(fileStream, m_Statistics);
				fileStream.Close();
			}catch(Exception E){
				PTrace.DERR(E.ToString());
			}
		}

		private string StatisticsFilePath
		{
			get{
				string directory = m_SettingsDirectory;
                if (directory == null)
                    directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELTETIX Systems\\TranscodeServer");
                return Path.Combine(directory, "TranscoderStatistics.data");
			}
		}

		/// <summary>
		/// Non-positive samples are ignored. A window of five is kept: the sixth sample for a
		/// profile drops the oldest. The file is rewritten after every sample.
		/// </summary>
		protected void SetStatistics(Guid ProfileID, double TimeRatio, int Bitrate)
		{
			if(TimeRatio > 0 && Bitrate > 0){
				ArrayList stats = null;
				if(m_Statistics.ContainsKey(ProfileID)){
					stats = (ArrayList)m_Statistics[ProfileID];
				}else{
					stats = new ArrayList();
					m_Statistics.Add(ProfileID, stats);
				}
				if(stats.Count == 5)
					stats.RemoveAt(0);
				stats.Add(new AVStatistic(TimeRatio, Bitrate));
				SaveStatistics();
			}
		}

		/// <summary>
		/// File size and duration are stored in the job's Parameters the first time they are
		/// computed, so later estimates for the same job object skip the file access. Any exception
		/// is logged and returns false.
		/// </summary>
		protected bool GetStatistics(ITranscodeJob Job, out TimeSpan EstimatedTime, out long EstimatedSize)
		{
			EstimatedTime = TimeSpan.Zero;
			EstimatedSize = 0;
			try{
				if(Job == null)
					return false;
				CompressionProfile profile = (CompressionProfile)Job.Parameters[TranscodeJobParams.CompressionProfile];
				string sourcePath = (string)Job.Parameters[TranscodeJobParams.SourcePath];
				long fileSize = 0;
				if(Job.Parameters.Contains("FileSize"))
					fileSize = (long)Job.Parameters["FileSize"];
				else{
					FileInfo fileInfo = new FileInfo(sourcePath);
					fileSize = fileInfo.Length;
					Job.Parameters["FileSize"] = fileSize;
				}
				long duration = 0;
				if(Job.Parameters.Contains("Duration"))
					duration = (long)Job.Parameters["Duration"];
				else{
					duration = TBoneHelper.GetDuration(sourcePath);
					Job.Parameters["Duration"] = duration;
				}
				return GetStatisticsCore((MediaTypes)Job.Parameters[TranscodeJobParams.MediaType], fileSize, duration, profile.ID, out EstimatedTime, out EstimatedSize);
			}catch(Exception E){
				PTrace.DERR(E.ToString());
			}
			return false;
		}

		/// <summary>
		/// Returns true only when recorded samples exist for the profile. Book media gets a fixed
		/// one-second time and a size of FileSize times the profile's compression ratio, and always
		/// returns false. Duration is in ticks; with no samples the ratio defaults to 0.5, so a
		/// 10-minute input gives a 5-minute estimate. The size comes from the profile, not from the
		/// averaged bitrate.
		/// </summary>
		public bool GetStatisticsCore(MediaTypes MediaType, long FileSize, long Duration, Guid ProfileID, out TimeSpan ExstimatedTime, out long EstimatedSize)
		{
			ExstimatedTime = TimeSpan.Zero;
			EstimatedSize = 0;
			CompressionProfile profile = CompressionProfileManager.GlobalInstance.GetCompressionProfile(ProfileID);
			if(profile == null)
				return false;
			LoadStatistics();
			if (MediaType == MediaTypes.Book) 
			{
				ExstimatedTime = new TimeSpan(0, 0, 1);	
				if (profile.Contains(CompressionProfile.Param_ICompressionRatio)) 
				{					
					double fRatio = (double) profile[CompressionProfile.Param_ICompressionRatio];
					EstimatedSize = (long)((double)FileSize * fRatio);
				} else 
				{
					EstimatedSize = 0;
				}
				return false;
			}
			bool fSure = false;

			AVStatistic stat = new AVStatistic(0.0, 0);
			if(m_Statistics.ContainsKey(ProfileID)){
				ArrayList stats = m_Statistics[ProfileID] as ArrayList;
				foreach(AVStatistic avStat in stats){
					stat.TimeRatio += avStat.TimeRatio;
					stat.Bitrate += avStat.Bitrate;
				}
				if(stats.Count > 0){
					// Bitrate is an int, so the average truncates: samples 3 and 4 average to 3.
					stat.TimeRatio /= stats.Count;
					stat.Bitrate /= stats.Count;
					fSure = true;
				}
			}
			if(stat.TimeRatio == 0.0){
				stat.TimeRatio = 0.5;
			}
			ExstimatedTime = new TimeSpan((long)(Duration * stat.TimeRatio));
			EstimatedSize = profile.GetEstimatedSize(new TimeSpan(Duration));

			return fSure;

		}
		#endregion

		#region Private methods
		/// <summary>
		/// Each pass takes the queue head under the lock, but only when no job is active.
		/// m_ActiveJob is set before Start so that cancellation and progress queries can see the
		/// job during startup. One TBoneHelper is created and its handler attached once, then
		/// reused. If a start fails, the job gets the TranscodeException code or Failed, and
		/// RememberJob decides whether it goes to the finished list.
		/// </summary>
		private void Worker()
		{
			while(!m_bStopWorker){
				PTrace.D1("Worker Heartbeat");
				ITranscodeJob job = null;
				bool lastJobDone = false;
				lock(m_Jobs){
					if(m_ActiveJob == null){
						lastJobDone = m_Jobs.Count == 0;
						if(m_Jobs.Count > 0)	{
							job = m_Jobs[0] as ITranscodeJob;
							m_Jobs.RemoveAt(0);
						}
					}
				}
				
				if(lastJobDone) {
					OnWentEmpty();
				}

				if(m_ActiveJob == null && job != null){
					if(m_TBoneHelper == null){
						m_TBoneHelper = new TBoneHelper();
						m_TBoneHelper.TBoneDone += new TBoneDoneEventHandler(OnTBoneDone);
					}
					try{
						OnWaitingJobsChanged(JobsChangedType.RemoveForTranscode, new ITranscodeJob[]{job});
						m_StartTime = DateTime.Now;
						lock(m_Jobs){
							m_ActiveJob = job;
						}
						OnActiveJobChanged(null, job, null);
						m_TBoneHelper.Start(ref job);						
					}catch(Exception e){
						m_TBoneHelper.Stop();
						lock(m_Jobs){
							m_ActiveJob = null;
						}
						TranscodeException te = e as TranscodeException;
						if(te != null)
							job.Result = te.ErrorCode;
						else
							job.Result = ErrorCode.Failed;
						OnActiveJobChanged(job, null, null);
						if(job.RememberJob){
							lock(m_FinishedJobs){
								m_FinishedJobs.Add(job);
							}
							OnFinishedJobsChanged(JobsChangedType.Add, new ITranscodeJob[]{job});
						}	
						PTrace.DERR("Start transcode failed " + e.ToString());
					}
				}
				else{
					lock(m_Jobs){
						// The condition is rechecked under the lock, so a job added or finished
						// since the top of the loop is handled instead of waited past.
						if(!m_bStopWorker && (m_ActiveJob != null || m_Jobs.Count == 0))
							Monitor.Wait(m_Jobs);
					}
				}
			}
			// Cleared on exit so a later Run can start a new worker.
			m_bStopWorker = false;
		}

		/// <summary>
		/// Runs when TBoneHelper raises TBoneDone. Duration is read before Stop. Any non-OK result
		/// deletes the output file. A cancel without removal puts the job back at the queue front
		/// with no Result set. Other outcomes set Result, and RememberJob decides whether the job
		/// moves to the finished list.
		/// </summary>
		private void OnTBoneDone(TBoneResult Result, int HResult)
		{
			PTrace.D1("OnTBoneDone");
			long lTotalLength = 0;

			if (m_TBoneHelper != null) {
				lTotalLength = m_TBoneHelper.Duration;
				try {
					m_TBoneHelper.Stop();
				} catch(Exception Ex) {
					PTrace.DERR(Ex.ToString());
				}
			}
			ITranscodeJob finishedJob = m_ActiveJob;
			m_ActiveJob = null;		

			// Reset here; only the successful path stores a measured time.
			finishedJob.TimeNeeded = new TimeSpan(0);			
			DeleteDestinationFiles(finishedJob, Result != TBoneResult.OK, false);
			if(Result == TBoneResult.Canceled && !m_bRemoveCanceledJob){
				this.OnActiveJobChanged(finishedJob, null, null);
				lock(m_Jobs){
					m_Jobs.Insert(0, finishedJob);
				}
				OnWaitingJobsChanged(JobsChangedType.Add, new ITranscodeJob[]{finishedJob});
			}else{
				if(Result == TBoneResult.Canceled) {
					finishedJob.Result = ErrorCode.Canceled;
				} else if(Result == TBoneResult.Failed) {
					finishedJob.Result = ErrorCode.Failed;
					finishedJob.InternalResult = HResult;
				} else {
					finishedJob.TimeNeeded = DateTime.Now.Subtract(m_StartTime);					
					try{
						string destPath = (string)finishedJob.Parameters[TranscodeJobParams.DestinationPath];
						CompressionProfile profile = (CompressionProfile)finishedJob.Parameters[TranscodeJobParams.CompressionProfile];
						
						if(lTotalLength > 0 && (profile.MediaType == MediaTypes.Audio || profile.MediaType == MediaTypes.Video)){
							if(File.Exists(destPath)){
								FileInfo file = new FileInfo(destPath);
								// A job that needed 30 s for 60 s of media gives a ratio of 0.5.
								double timeRatio = (double)finishedJob.TimeNeeded.Ticks / (double)lTotalLength;
								// Bytes are converted to bits per second over a tick-based length:
								// 15,000,000 bytes over 600,000,000 ticks (60 s) gives 2,000,000.
								int Bitrate = (int)(file.Length * 10 * 1000 * 1000 * 8 / lTotalLength);
								this.SetStatistics(profile.ID, timeRatio, Bitrate);
							}
						}
					}catch{}
					
				}
				if(finishedJob.RememberJob){
					OnActiveJobChanged(finishedJob, null, finishedJob);
					lock(m_FinishedJobs){
						m_FinishedJobs.Add(finishedJob);
					}
					OnFinishedJobsChanged(JobsChangedType.Add, new ITranscodeJob[]{finishedJob});
				}else{
					OnActiveJobChanged(finishedJob, null, null);
				}
			}
			// Wakes the worker so it can start the next queued job.
			lock(m_Jobs){
				Monitor.Pulse(m_Jobs);
			}
		}

		/// <summary>
		/// Callers hold the m_Jobs lock. Linear scan that returns -1 when the ID is absent.
		/// </summary>
		private int IndexOfWaitingJob(Guid JobID) 
		{
			for(int i=0; i<m_Jobs.Count; i++){
				if(((ITranscodeJob)m_Jobs[i]).ID == JobID)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// With DelPMF set, also removes the sibling file with the same name and a .pmf extension;
		/// the one call shown passes false. Errors are logged only.
		/// </summary>
		private void DeleteDestinationFiles(ITranscodeJob Job, bool DelDestination, bool DelPMF)
		{
			try{
				string destPath = (string)Job.Parameters[TranscodeJobParams.DestinationPath];
				if(DelDestination && File.Exists(destPath))
					File.Delete(destPath);
				if(DelPMF){
					string pmfFile = Path.Combine(Path.GetDirectoryName(destPath), Path.GetFileNameWithoutExtension(destPath) + ".pmf");
					if(File.Exists(pmfFile))
						File.Delete(pmfFile);
				}
			}catch(Exception e){
				PTrace.DERR(e.ToString());
			}
		}
		#endregion Private methods
	}
}
