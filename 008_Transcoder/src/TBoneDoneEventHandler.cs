namespace WELTETIX.Transcode
{
	/// <summary>
	/// callback function for TBone transcode done;
	/// </summary>
	public delegate void TBoneDoneEventHandler(TBoneResult Result, int HResult);
}
