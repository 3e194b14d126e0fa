namespace WELTETIX.Transcode
{
	/// <summary>
	/// RemoteJobManaging only,
	/// Specifies how a job should be added
	/// </summary>
	public enum TranscodeJobAddMode
	{
		/// <summary>
		/// Append is zero, so it is the default add mode.
		/// </summary>
		Append = 0,		// add to stack
		Next,		// put at end of first position of stack
		Immediatly	// kill active job if any, and mount at first position
	};

} //namespace WELTETIX.Transcode
