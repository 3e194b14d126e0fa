// Stands in for the TaldeVel COM coclass ChannelManagerClass (the tuner's channel store; Mono cannot activate COM):
// hands out channel lists that scans fill; lists live as long as the object.
using System.Collections.Generic;

namespace Interop.TaldeVel
{
    public class ChannelManagerClass : ChannelManager, IChannelManager4
    {
        readonly List<IChannelList3> m_Lists = new List<IChannelList3>();
        public virtual void ExportList(int Id, ref IChannelList3 channellist) { channellist = Id >= 1 && Id <= m_Lists.Count ? m_Lists[Id - 1] : null; }
        public virtual void ExportChannel(int listid, int Id, ref object Channel)
        {
            IChannelList3 l = null;
            ExportList(listid, ref l);
            Channel = l != null && Id >= 1 && Id <= l.Count ? l[Id] : null;
        }
        public virtual void Import(int cookie, object Item) { IChannelList3 l = null; ExportList(cookie, ref l); if (l != null) l.Add(Item); }
        public virtual void QueryLists(_TunerType type, ref IIdCollection channellists) { channellists = null; }
        public virtual void QueryChannels(int listid, ref IIdCollection Channels) { Channels = null; }
        public virtual void Create(_TunerType type, out int cookie, ref IChannelList3 channellist)
        {
            channellist = new MediaStreams();
            lock (m_Lists) { m_Lists.Add(channellist); cookie = m_Lists.Count; }
        }
        public virtual void CreateTemp(_TunerType type, ref IChannelList3 channellist) { channellist = new MediaStreams(); }
        public virtual int Edit(int Id) { return Id; }
        public virtual void Unedit(int Id, int cookie) { }
    }
}
