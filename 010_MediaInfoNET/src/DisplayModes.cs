/*
 * Three display modes, numbered 0 to 2 in order: Standard, Letterbox, Widescreen.
 */
namespace WELTETIX.BaseMedia
{
	public enum DisplayModes
	{
		Standard,
		Letterbox,
		Widescreen,
	}
}
