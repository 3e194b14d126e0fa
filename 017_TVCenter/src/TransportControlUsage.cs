/*
 * Where the transport control is shown: window, overlay or floating.
 */
namespace TvApp
{
	public enum TransportControlUsage
	{
		Window, Overlay, Floating
	}
}
