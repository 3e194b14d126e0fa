namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///tagLicType
    public enum tagLicType
    {
        
        ///Lic_NoLicense
        Lic_NoLicense = 0,
        
        ///Lic_NeverExpires
        Lic_NeverExpires = 1,
        
        ///Lic_TimePeriod
        Lic_TimePeriod = 2,
        
        ///Lic_MaxUses
        Lic_MaxUses = 3,
        
        ///Lic_ExpiresAfterFirstUse
        Lic_ExpiresAfterFirstUse = 4,
        
        ///Lic_MaxUsesWithTimePeriod
        Lic_MaxUsesWithTimePeriod = 5,
    }
}
