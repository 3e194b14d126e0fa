/*
 * Distinguishes a TV media player context from a radio one.
 */
namespace TvApp
{
	public enum MediaPlayerContextType 
	{
		Tv,
		Radio
	}
}
