/*
 * Closed-caption colour choices, including keeping the broadcast colour.
 */
namespace TvApp
{
	public enum ClosedCaptionColor
	{
		AsBroadcast,
		Black,
		Red,
		Green,
		Blue,
		Cyan,
		Magenta,
		Yellow,
		White,
		TransparentCol
	}
}
