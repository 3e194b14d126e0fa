/*
 * Parental ratings from three scales in one enum. DVD uses 1 to 8, while MPAA and FSK reuse those
 * numbers with gaps.
 */
namespace WELTETIX.BaseMedia
{
	public enum ParentalControls
	{
		Unknown				= 0,
		DVD_General			= 1,
		DVD_Most			= 2,
		DVD_MatureYoung		= 3,
		DVD_Teenage			= 4,
		DVD_MatureTeenage	= 5,
		DVD_Mature			= 6,
		DVD_Adult			= 7,
		DVD_Unrated			= 8,

		/// <summary>
		/// MPAA values work out to G 1, PG 3, PG13 4, R 6, NC17 7 and NR 8, so MPAA_R, FSK_16 and
		/// DVD_Mature are all 6.
		/// </summary>
		MPAA_G				= 1,
		MPAA_PG				= MPAA_G + 2,
		MPAA_PG13			= MPAA_PG + 1,
		MPAA_R				= MPAA_PG13 + 2,
		MPAA_NC17			= MPAA_R + 1,
		MPAA_NR				= MPAA_NC17 + 1,

		FSK_0				= 1,
		FSK_6				= FSK_0 + 2,
		FSK_12				= FSK_6 + 1,
		FSK_16				= FSK_12 + 2,
		FSK_18				= FSK_16 + 1,
	}
}
