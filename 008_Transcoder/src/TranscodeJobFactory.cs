namespace WELTETIX.Transcode
{
	/// <summary>
	/// Summary description for TranscodeJobFactory.
	/// </summary>
	public class TranscodeJobFactory
	{
		/// <summary>
		/// Each call returns a new job with a freshly generated ID.
		/// </summary>
		public static ITranscodeJob CreateJob()
		{
			return new TranscodeJob();
		}
	}
}
