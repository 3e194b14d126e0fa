// Placeholder for the TaldeVel COM coclass TunerConnection3Class (Mono cannot activate COM); does nothing yet,
// the tuner stand-in replaces it.
namespace Interop.TaldeVel
{
    public class TunerConnection3Class : TunerConnection3
    {
        public virtual bool Connect(object pEventSource) { return false; }
        public virtual bool Disconnect() { return false; }
        public event _ITunerConnectionEvents3_OnChannelChangeBegin3EventHandler OnChannelChangeBegin3;
        public event _ITunerConnectionEvents3_OnChannelChangeEnd3EventHandler OnChannelChangeEnd3;
        public event _ITunerConnectionEvents3_OnChannelScanBegin3EventHandler OnChannelScanBegin3;
        public event _ITunerConnectionEvents3_OnChannelScanEnd3EventHandler OnChannelScanEnd3;
        public event _ITunerConnectionEvents3_OnChannelFound3EventHandler OnChannelFound3;
        public event _ITunerConnectionEvents3_OnScanInfoUpdate3EventHandler OnScanInfoUpdate3;
        public event _ITunerConnectionEvents3_OnTuned3EventHandler OnTuned3;
    }
}
