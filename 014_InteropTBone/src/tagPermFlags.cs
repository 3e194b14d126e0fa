namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///tagPermFlags
    public enum tagPermFlags
    {
        
        ///PermFlag_BurnCD
        PermFlag_BurnCD = 1,
        
        ///PermFlag_CopyToSDMIDevice
        PermFlag_CopyToSDMIDevice = 2,
        
        ///PermFlag_CopyToNonSDMIDevice
        PermFlag_CopyToNonSDMIDevice = 4,
        
        ///PermFlag_Playback
        PermFlag_Playback = 8,
        
        ///PermFlag_Backup
        PermFlag_Backup = 16,
        
        ///PermMask_NoDRM
        PermMask_NoDRM = -1,
    }
}
