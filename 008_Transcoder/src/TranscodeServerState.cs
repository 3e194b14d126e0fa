namespace WELTETIX.Transcode
{
	/// <summary>
	/// Represents the possible states of the transcode server
	/// </summary>
	public enum TranscodeServerState
	{
		/// <summary>
		/// Zero is the default, so an unset state reads as NotAvailable.
		/// </summary>
		NotAvailable = 0,
		StartingUp,
		Running,
		ShuttingDown,
		Down,
		AutoShutdown
	}
} //namespace WELTETIX.Transcode
