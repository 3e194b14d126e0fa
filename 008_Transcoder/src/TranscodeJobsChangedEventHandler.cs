using System;

namespace WELTETIX.Transcode
{
	/// <summary>
	/// on job stack changed delegate
	/// </summary>
	public delegate void TranscodeJobsChangedEventHandler(object Sender, JobsChangedType Type, ITranscodeJob[] Jobs);
} //namespace WELTETIX.Transcode
