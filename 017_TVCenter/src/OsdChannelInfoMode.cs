/*
 * On-screen channel info modes: normal, or extended for the current or next programme.
 */
namespace TvApp
{
	public enum OsdChannelInfoMode
	{
		Normal,
		ExtendedCurrent,
		ExtendedNext
	}
}
