// Stands in for Interop.PcleEpgDecoderLib, the interop of the PCLE EPG decoder COM server: the decoder the tuner
// offers as its "EpgDecoder" extension, its status, and the guide services object it fills.
namespace Interop.PcleEpgDecoderLib
{
    public interface IEpgDecoder
    {
        string ConnectionString { get; set; }
        IEpgStatus Status { get; }
        void Start(object content, EpgServices services);
        void Stop();
    }

    public interface IEpgStatus
    {
        bool EpgAvailable { get; }
        int EventsReceived { get; }
        int EventsEstimated { get; }
    }

    public interface EpgServices
    {
    }

    // The guide services object the decoder fills; nothing reads it back here.
    public class EpgServicesClass : EpgServices
    {
    }
}
