/*
 * TV window controller modes: docked, overlay or floating.
 */
namespace TvApp
{
	public enum TvWindowControllerMode
	{
		Docked,
		Overlay,
		Floating
	}
}
