// Stands in for the TaldeVel COM coclass ChannelManagerClass (the tuner's channel store; Mono cannot activate COM):
// hands out channel lists that scans fill; Import of a list under its own cookie stores it in the store, which is one
// per process (the server's database is one per machine), and QueryLists names the stored lists of a tuner type.
using System.Collections.Generic;
using System.Linq;

namespace Interop.TaldeVel
{
    public class ChannelManagerClass : ChannelManager, IChannelManager4
    {
        static readonly List<IChannelList3> s_Lists = new List<IChannelList3>();
        static readonly Dictionary<int, _TunerType> s_Types = new Dictionary<int, _TunerType>();
        static readonly HashSet<int> s_Stored = new HashSet<int>();
        public virtual void ExportList(int Id, ref IChannelList3 channellist) { lock (s_Lists) channellist = Id >= 1 && Id <= s_Lists.Count ? s_Lists[Id - 1] : null; }
        public virtual void ExportChannel(int listid, int Id, ref object Channel)
        {
            IChannelList3 l = null;
            ExportList(listid, ref l);
            Channel = l != null && Id >= 1 && Id <= l.Count ? l[Id] : null;
        }
        public virtual void Import(int cookie, object Item)
        {
            IChannelList3 l = null;
            ExportList(cookie, ref l);
            if (l != null && l == Item) lock (s_Lists) s_Stored.Add(cookie);
            else if (l != null) l.Add(Item);
        }
        public virtual void QueryLists(_TunerType type, ref IIdCollection channellists) { lock (s_Lists) channellists = new IdCollection(s_Stored.Where(id => s_Types[id] == type)); }
        public virtual void QueryChannels(int listid, ref IIdCollection Channels) { Channels = null; }
        public virtual void Create(_TunerType type, out int cookie, ref IChannelList3 channellist)
        {
            channellist = new MediaStreams();
            lock (s_Lists) { s_Lists.Add(channellist); cookie = s_Lists.Count; s_Types[cookie] = type; }
        }
        public virtual void CreateTemp(_TunerType type, ref IChannelList3 channellist) { channellist = new MediaStreams(); }
        public virtual int Edit(int Id) { return Id; }
        public virtual void Unedit(int Id, int cookie) { }
    }

    public class IdCollection : ObjList<int>, IIdCollection
    {
        public IdCollection(IEnumerable<int> ids) : base(ids) { }
        public int this[int idx] { get { return Get(idx); } }
        public object _NewEnum { get { return GetEnumerator(); } }
    }
}
