/*
 * Closed-caption opacity choices, with the broadcast setting listed first.
 */
namespace TvApp
{
	public enum ClosedCaptionOpacity
	{
		AsBroadcast,
		Solid,
		Translucent,
		Transparent
	}
}
