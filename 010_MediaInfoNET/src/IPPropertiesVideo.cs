/*
 * Video stream properties: frame size, frame rate, aspect ratio, display mode, duration and stream
 * details. vStreamDescription has only a getter.
 */
using System;


namespace WELTETIX.BaseMedia
{
	public interface IPPropertiesVideo
	{
		double vAspectRatio {get; set;}
		int vBitsPerPixel {get; set;}
		int vBitRate {get; set;}
		int vCompressionType {get; set;}
		int vCompressionSubtype {get; set;}
		DisplayModes vDisplayMode {get; set;}
		long vDuration {get; set;}
		double vFrameRate {get; set;}
		int vHeight {get; set;}
		Guid vPreferredCodec {get; set;}
		int vStreamCount {get; set;}
		int vStreamIndex {get; set;}
		Guid vStreamSubtype {get; set;}
		string vStreamDescription {get;}
		int vWidth {get; set;}
	}
}
