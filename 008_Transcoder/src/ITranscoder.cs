using System;
using WELTETIX.BaseMedia;

namespace WELTETIX.Transcode {
  /// <summary>
  /// Represents the transcoder object
  /// Can be use for local or remote transcoding
  /// </summary>
  public interface ITranscoder {
    /// <summary>
    /// fired if job stack changed
    /// </summary>
    event TranscodeJobsChangedEventHandler WaitingJobsChanged;
    /// <summary>
    /// Raised when the finished jobs change; handlers get a JobsChangedType and the affected jobs.
    /// </summary>
    event TranscodeJobsChangedEventHandler FinishedJobsChanged;
    /// <summary>
    /// Handlers get the previous active job, the new active job and the finished job as separate
    /// arguments.
    /// </summary>
    event ActiveJobChangedEventHandler ActiveJobChanged;
    
    /// <summary>
    /// returns the active job
    /// </summary>
    ITranscodeJob ActiveJob { get; }

    /// <summary>
    /// cancels active job
    /// </summary>
    void CancelActiveJob();

    /// <summary>
    /// if the current job is of type TranscodeVideo, the property returns the progress
    /// </summary>
    void GetActiveJobStatistics(out double Progress, out TimeSpan ElapsedTime, out TimeSpan RemainingTime);

    // returns all jobs from this client
    ITranscodeJob[] GetWaitingJobs(Guid ClientID, bool NextJobFirst);

    // adds a TC-Job
    void AddJob(ITranscodeJob Job, TranscodeJobAddMode Mode);

    // removes a set of jobs from the stack
    void RemoveWaitingJobs(Guid[] JobIDs);

    /// <summary>
    /// Moves the given waiting jobs to newpos; NextJobFirst is the same ordering flag
    /// GetWaitingJobs takes.
    /// </summary>
    void MoveWaitingJobs(Guid[] JobIDs, int newpos, bool NextJobFirst);

    /// <summary>
    /// returns a list of all jobs who have been done by the server for this client
    /// </summary>
    ITranscodeJob[] GetFinishedJobs(Guid ClientID, bool bIncludeNonFailed, bool bIncludeFailed);

    /// <summary>
    /// removes a set of jobs from the outfield
    /// </summary>
    void RemoveFinishedJobs(Guid[] JobIDs);

		// returns all available CompressionProfiles
		CompressionProfile[] GetSupportedCompressionProfiles(MediaTypes MediaType);

    /// <summary>
    /// returns an ITranscodeJob for the given job id
    /// </summary>
    ITranscodeJob GetJobFromID(Guid JobID);

    /// <summary>
    /// Checks if the specified job is in the job queue, returns guid.empty, if not or null, if job is in the outfield
    /// </summary>
    Guid GetScheduledJobID(string SourcePath, Guid ProfileID);

    /// <summary>
    /// Returns the remaining time for the complete job queue - the server's TimeFactor is taken into account
    /// </summary>
    void GetOverAllJobStatistics(Guid JobID, out TimeSpan RemainingTime);

    /// <summary>
    /// calculates and returns the estimated time/disk space for a transcoding job
    /// </summary>
    bool GetStatistics(Guid JobID, out TimeSpan EstimatedTime, out long EstimatedSize);

    /// <summary>
    /// calculates and returns the estimated time/disk space for a transcoding job
    /// </summary>
    bool GetStatistics(string FilePath, Guid ProfileID, out TimeSpan ExstimatedTime, out long EstimatedSize);

    /// <summary>
    /// calculates and returns the estimated time/disk space for a transcoding job
    /// </summary>
    bool GetStatistics(IPMediaItem Item, Guid ProfileID, out TimeSpan ExstimatedTime, out long EstimatedSize);
  } //interface ITranscoder
} //namespace WELTETIX.Transcode
