/*
 * Channel scan states; Idle is an alias with the same value as Waiting.
 */
namespace TvApp
{
	public enum ScanState
	{
		Waiting, Scanning, Aborted, Done, Idle = Waiting
	}
}
