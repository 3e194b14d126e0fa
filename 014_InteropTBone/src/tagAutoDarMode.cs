namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///tagAutoDarMode
    public enum tagAutoDarMode
    {
        
        ///Auto
        Auto = 0,
        
        ///Squeeze
        Squeeze = 1,
        
        ///Letterbox
        Letterbox = 2,
        
        ///Cinema
        Cinema = 3,
        
        ///Cropped
        Cropped = 4,
    }
}
