namespace WELTETIX.TBone
{
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;
    
    
    ///_FilterState
    public enum _FilterState
    {
        
        ///State_Stopped
        State_Stopped = 0,
        
        ///State_Paused
        State_Paused = 1,
        
        ///State_Running
        State_Running = 2,
    }
}
