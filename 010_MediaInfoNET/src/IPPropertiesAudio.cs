/*
 * Audio stream properties: levels, bit depth and rate, channels, duration, language, and stream
 * index and count. Codec and subtype are Guids, and aStreamDescription has only a getter.
 */
using System;


namespace WELTETIX.BaseMedia
{
	public interface IPPropertiesAudio
	{
		int aAverageLevel {get; set;}
		int aBitsPerSample {get; set;}
		int aBitRate {get; set;}
		int aBeatsPerMinute {get; set;}
		int aChannels {get; set;}
		int aCompressionType {get; set;}
		int aCompressionSubtype {get; set;}
		long aDuration {get; set;}
		int aLanguage {get; set;}
		int aPeakLevel {get; set;}
		Guid aPreferredCodec {get; set;}
		int aSampleRate {get; set;}
		int aStreamCount {get; set;}
		int aStreamIndex {get; set;}
		Guid aStreamSubtype {get; set;}
		string aStreamDescription {get;}
	}
}
