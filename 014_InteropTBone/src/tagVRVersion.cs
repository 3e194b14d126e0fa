namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///tagVRVersion
    public enum tagVRVersion
    {
        
        ///VMR7
        VMR7 = 0,
        
        ///VMR9
        VMR9 = 1,
    }
}
