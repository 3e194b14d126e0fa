namespace WELTETIX.Transcode
{
	/// <summary>
	/// Transcode Server Interface
	/// </summary>
	public interface ITranscodeServer : ITranscoder, Misc.Util.ISetGetParameter
	{		
		/// <summary>
		/// returns currend transcode server state
		/// </summary>
		TranscodeServerState TranscodeServerState{get;}

		/// <summary>
		/// Handlers receive only the new TranscodeServerState, not the previous one, so they must
		/// track the old state themselves if they need it.
		/// </summary>
		event TranscodeServerStateChangedEventHandler TranscodeServerStateChanged;
		
		/// <summary>
		/// call to shutdown the server
		/// </summary>
		void Shutdown();
	}


  /// <summary>
  /// on transcode server state changed delegate
  /// </summary>
  public delegate void TranscodeServerStateChangedEventHandler(object sender, TranscodeServerState NewState);
} //namespace WELTETIX.Transcode
