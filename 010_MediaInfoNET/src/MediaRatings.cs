/*
 * Rating scale from None (0) up to Highest (5), in steps of one.
 */
namespace WELTETIX.BaseMedia
{
	public enum MediaRatings
	{
		None		= 0,
		Lowest		= 1,
		Low			= 2,
		Medium		= 3,
		High		= 4,
		Highest		= 5
	}
}
