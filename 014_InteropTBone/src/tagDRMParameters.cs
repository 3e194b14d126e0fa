namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///tagDRMParameters
    public enum tagDRMParameters
    {
        
        ///DRM_Permission
        DRM_Permission = 0,
        
        ///DRM_PlaybackLicenseType
        DRM_PlaybackLicenseType = 1,
        
        ///DRM_PlaybackLicenseStart
        DRM_PlaybackLicenseStart = 2,
        
        ///DRM_PlaybackLicenseEnd
        DRM_PlaybackLicenseEnd = 3,
        
        ///DRM_PlaybackLicenseMaxUses
        DRM_PlaybackLicenseMaxUses = 4,
        
        ///DRM_BurnCDLicenseType
        DRM_BurnCDLicenseType = 5,
        
        ///DRM_BurnCDLicenseStart
        DRM_BurnCDLicenseStart = 6,
        
        ///DRM_BurnCDLicenseEnd
        DRM_BurnCDLicenseEnd = 7,
        
        ///DRM_BurnCDLicenseMaxUses
        DRM_BurnCDLicenseMaxUses = 8,
    }
}
