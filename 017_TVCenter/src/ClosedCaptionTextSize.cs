/*
 * Closed-caption text size choices, with the broadcast size listed first.
 */
namespace TvApp
{
	public enum ClosedCaptionTextSize
	{
		AsBroadcast,
		Small,
		Standard,
		Large
	}
}
