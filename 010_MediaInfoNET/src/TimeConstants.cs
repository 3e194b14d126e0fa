namespace WELTETIX.BaseMedia
{
	public enum TimeConstants : long
	{
		MilliSeconds	= 1000,
		MicroSeconds	= 1000000,					// = 1 mil
		NanoSeconds		= 1000000000,				// = 1 bil
		// units are 100 ns
		Units			= 10000000,					// = 10 mil
		/// <summary>
		/// The integer division drops the remainder (133333.33), so 75 frames come to 9999975
		/// units, 25 short of one second.
		/// </summary>
		AudioCDFrames	= Units / 75				// = 1 audio cd frame in units = 133333
	}
}
