namespace WELTETIX.Transcode
{
	/// <summary>
	/// on job stack changed delegate
	/// </summary>
	public delegate void ActiveJobChangedEventHandler(object Sender, ITranscodeJob OldJob, ITranscodeJob NewJob, ITranscodeJob FinishedJob);
} //namespace WELTETIX.Transcode
