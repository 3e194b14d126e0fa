/*
 * Bit flags for target profiles. Device profiles use bits 0 to 15, and Any (0xfffffff) covers bits
 * 0 to 27, while bits 28 to 30 hold a speed class.
 */
using System;


namespace WELTETIX.BaseMedia
{
	[Flags]
	public enum ProfileFlags
	{
		Clear					= 0,
		Showcenter1				= 0x1,
		Showcenter2				= 0x2,
		MediaManager			= 0x10,
		MediaCenter				= 0x20,
		PSP						= 0x100,
		iPod					= 0x1 << 9,
		CreativeZen				= 0x1 << 10,
		CreativeZenM			= 0x1 << 11,
		ArchosAV700TV			= 0x1 << 12,
		ArchosAV500				= 0x1 << 13,
		ArchosGmini500			= 0x1 << 14,
		ArchosGmini402			= 0x1 << 15,
		Any						= 0xfffffff,
		/// <summary>
		/// Bits 28 to 30 act as a three-bit speed code: Below1Mb 1, 1Mb 2, 3Mb 3, 6Mb 4, 10Mb 5,
		/// 50Mb 6, 100Mb 7. Because Speed_3Mb's bits also appear in Speed_100Mb, compare the masked
		/// bits for equality rather than testing a single flag.
		/// </summary>
		Speed_Below1Mb			= 0x1 << 28,
		Speed_1Mb				= 0x1 << 29,
		Speed_3Mb				= Speed_1Mb | Speed_Below1Mb,
		Speed_6Mb				= 0x1 << 30,
		Speed_10Mb				= Speed_6Mb | Speed_Below1Mb,
		Speed_50Mb				= 0x1 << 29 | 0x1 << 30,
		Speed_100Mb				= 0x1 << 28 | 0x1 << 29 | 0x1 << 30,
	}
}
