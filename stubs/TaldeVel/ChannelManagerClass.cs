// Placeholder for the TaldeVel COM coclass ChannelManagerClass (the tuner's channel store; Mono cannot activate
// COM); does nothing yet, the tuner stand-in replaces it.
namespace Interop.TaldeVel
{
    public class ChannelManagerClass : ChannelManager
    {
        public virtual void ExportList(int Id, ref IChannelList3 channellist) { }
        public virtual void ExportChannel(int listid, int Id, ref object Channel) { }
        public virtual void Import(int cookie, object Item) { }
        public virtual void QueryLists(_TunerType type, ref IIdCollection channellists) { }
        public virtual void QueryChannels(int listid, ref IIdCollection Channels) { }
        public virtual void Create(_TunerType type, out int cookie, ref IChannelList3 channellist) { cookie = 0; }
        public virtual int Edit(int Id) { return 0; }
        public virtual void Unedit(int Id, int cookie) { }
    }
}
