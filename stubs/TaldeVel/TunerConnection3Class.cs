// Stands in for the TaldeVel COM coclass TunerConnection3Class (Mono cannot activate COM): connects to a tuner input
// of the stand-in device and raises its ITunerEvents3 as .NET events.
namespace Interop.TaldeVel
{
    public class TunerConnection3Class : TunerConnection3, ITunerEvents3
    {
        IConnectionPoint m_Point;
        uint m_Cookie;
        public virtual bool Connect(object pEventSource)
        {
            var cpc = pEventSource as IConnectionPointContainer;
            if (cpc == null || m_Point != null) return false;
            var g = typeof(ITunerEvents3).GUID;
            cpc.FindConnectionPoint(ref g, out m_Point);
            m_Point.Advise(this, out m_Cookie);
            return true;
        }
        public virtual bool Disconnect() { if (m_Point == null) return false; m_Point.Unadvise(m_Cookie); m_Point = null; return true; }
        public event _ITunerConnectionEvents3_OnChannelChangeBegin3EventHandler OnChannelChangeBegin3;
        public event _ITunerConnectionEvents3_OnChannelChangeEnd3EventHandler OnChannelChangeEnd3;
        public event _ITunerConnectionEvents3_OnChannelScanBegin3EventHandler OnChannelScanBegin3;
        public event _ITunerConnectionEvents3_OnChannelScanEnd3EventHandler OnChannelScanEnd3;
        public event _ITunerConnectionEvents3_OnChannelFound3EventHandler OnChannelFound3;
        public event _ITunerConnectionEvents3_OnScanInfoUpdate3EventHandler OnScanInfoUpdate3;
        public event _ITunerConnectionEvents3_OnTuned3EventHandler OnTuned3;
        void ITunerEvents3.OnChannelChangeBegin3(object c) { OnChannelChangeBegin3?.Invoke(c); }
        void ITunerEvents3.OnChannelChangeEnd3(object c) { OnChannelChangeEnd3?.Invoke(c); }
        void ITunerEvents3.OnChannelScanBegin3() { OnChannelScanBegin3?.Invoke(); }
        void ITunerEvents3.OnChannelScanEnd3() { OnChannelScanEnd3?.Invoke(); }
        void ITunerEvents3.OnChannelFound3(object c) { OnChannelFound3?.Invoke(c); }
        void ITunerEvents3.OnScanInfoUpdate3(IScanInfo i) { OnScanInfoUpdate3?.Invoke(i); }
        void ITunerEvents3.OnTuned3(object t) { OnTuned3?.Invoke(t); }
        void ITunerEvents3.OnChannelChangeFailed3(object c) { }
        void ITunerEvents3.OnTuneFailed3(object c) { }
    }
}
