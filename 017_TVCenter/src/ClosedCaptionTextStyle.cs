/*
 * Closed-caption text style choices: the broadcast style or seven numbered styles.
 */
namespace TvApp
{
	public enum ClosedCaptionTextStyle
	{
		AsBroadcast,
		Style1,
		Style2,
		Style3,
		Style4,
		Style5,
		Style6,
		Style7
	}
}
