/*
 * DRM parameter keys: one permission entry, then license type, start, end and max uses, first for
 * playback and then for CD burning.
 */
namespace WELTETIX.BaseMedia
{
	public enum DRMParameters
	{
		DRM_Permission,
		DRM_PlaybackLicenseType,
		DRM_PlaybackLicenseStart,
		DRM_PlaybackLicenseEnd,
		DRM_PlaybackLicenseMaxUses,
		DRM_BurnCDLicenseType,
		DRM_BurnCDLicenseStart,
		DRM_BurnCDLicenseEnd,
		DRM_BurnCDLicenseMaxUses
	}
}
