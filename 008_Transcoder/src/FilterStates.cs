namespace WELTETIX.Transcode
{
	/// <summary>
	/// Filter State for TransCode filter
	/// </summary>
	public enum FilterStates
	{
		/// <summary>
		/// The explicit zero makes Stopped the default value of an unset FilterStates field.
		/// </summary>
		Stopped = 0,
		Paused,
		Running
	}
}
