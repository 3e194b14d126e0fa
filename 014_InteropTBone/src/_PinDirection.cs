namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///_PinDirection
    public enum _PinDirection
    {
        
        ///PINDIR_INPUT
        PINDIR_INPUT = 0,
        
        ///PINDIR_OUTPUT
        PINDIR_OUTPUT = 1,
    }
}
