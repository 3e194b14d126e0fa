/*
 * Serializable value pair of a time ratio and an integer bitrate, both set by the constructor.
 */
namespace WELTETIX.Transcode
{
	using System;

	[Serializable]
	internal struct AVStatistic
	{
		public AVStatistic(double timeRatio, int bitrate)
		{
			this.TimeRatio = timeRatio;
			this.Bitrate   = bitrate;
		}
		
		public double TimeRatio;
		public int    Bitrate;
	}
}
