namespace WELTETIX.Transcode
{
	/// <summary>
	/// Result from TBone: OK, cancel or failed (with errorcode)
	/// </summary>
	public enum TBoneResult
	{
		/// <summary>
		/// OK is zero, so a default TBoneResult reads as success.
		/// </summary>
		OK = 0,
		Canceled,
		Failed
	}
}
