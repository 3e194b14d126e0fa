/*
 * License kinds numbered 0 to 5, from no license up to max uses within a time period.
 */
namespace WELTETIX.BaseMedia
{
	public enum LicType
	{
		Lic_NoLicense = 0,
		Lic_NeverExpires = 1,
		Lic_TimePeriod = 2,
		Lic_MaxUses = 3,
		Lic_ExpiresAfterFirstUse = 4,
		Lic_MaxUsesWithTimePeriod = 5

	}
}
