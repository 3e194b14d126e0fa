namespace WELTETIX.Transcode
{
	/// <summary>
	/// Summary description for WELTETIX.Transcode.VideoStandard.
	/// </summary>
	public enum VideoStandard
	{
		/// <summary>
		/// Unknown is zero, so an unset VideoStandard field reads as Unknown.
		/// </summary>
		Unknown=0,
		PAL,
		NTSC,
		SECAM
	}
}
