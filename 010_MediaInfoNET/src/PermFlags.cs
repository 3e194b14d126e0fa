/*
 * Permission bits valued 1 to 16; PermMask_NoDRM is -1, which has every bit set.
 */
namespace WELTETIX.BaseMedia
{
	public enum PermFlags
	{
		PermFlag_BurnCD				= 1,
		PermFlag_CopyToSDMIDevice	= 1 << 1,
		PermFlag_CopyToNonSDMIDevice= 1 << 2,
		PermFlag_Playback			= 1 << 3,
		PermFlag_Backup				= 1 << 4,
		PermMask_NoDRM				= -1
	}
}
