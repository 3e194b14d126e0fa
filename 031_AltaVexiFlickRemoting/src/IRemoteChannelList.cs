/*
 * Channel list with an integer id and an editable display name.
 */
namespace WELTETIX.TV.Remoting
{
    public interface IRemoteChannelList
    {
        int Id { get; }
        string DisplayName { get; set; }
    }
}
