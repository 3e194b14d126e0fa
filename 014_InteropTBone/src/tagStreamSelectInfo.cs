namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///tagStreamSelectInfo
    public enum tagStreamSelectInfo
    {
        
        ///Stream_Pid
        Stream_Pid = 0,
        
        ///Stream_ThreeLetterIsoLanguageCode
        Stream_ThreeLetterIsoLanguageCode = 1,
    }
}
