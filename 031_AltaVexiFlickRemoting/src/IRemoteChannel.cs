/*
 * Channel view in which only DisplayName can be written through this interface.
 */
namespace WELTETIX.TV.Remoting
{
    public interface IRemoteChannel
    {
        int Id { get; }
        string DisplayName { get; set; }
        int MajorChannelNo { get;}
        int MinorChannelNo { get; }
        
    }    
}
