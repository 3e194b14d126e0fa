/*
 * Transcoding progress states for gallery items: idle, waiting or in progress.
 */
namespace TvApp.Gallery
{
	public enum TranscodingState
	{
		Idle,
		Waiting,
		InProgress
	}
}
