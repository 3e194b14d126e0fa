/*
 * Per-device channel from GetDeviceChannels, keyed by service, network and transport stream ids.
 */
namespace WELTETIX.TV.Remoting
{
    public interface IRemoteDeviceChannel
    {
        int Id { get; }
        string DisplayName { get; set; }
        int ServiceId { get; }
        int OriginalNetworkId { get; }
        int TransportStreamId { get; }

    }   
}
