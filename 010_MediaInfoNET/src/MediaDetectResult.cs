/*
 * Detection result codes: 0 is NoError and each value from 1 to 0x0A is one failure reason; they
 * are sequential numbers, not bit flags.
 */
namespace WELTETIX.BaseMedia
{
	public enum MediaDetectResult
	{
		NoError = 0,
		Failed = 0x1,
		UnknownFileType = 0x02,
		UnsupportedAudioFormat = 0x03,
		UnsupportedVideoFormat = 0x04,
		UnsupportedImageFormat = 0x05,
		MissingComponents = 0x06,
		MediaTypeIgnored = 0x07,
		SomeDataIgnored = 0x08,
		InvalidMediaType = 0x09,
		AccessDenied = 0x0A,
	}
}
