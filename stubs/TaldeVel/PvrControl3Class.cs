// Stands in for the TaldeVel COM coclass PvrControl3Class (the PVR video control; Mono cannot activate COM): it keeps
// the PVRs it shows by id and their view rectangles; nothing is drawn.
using System.Collections;
using System.Collections.Generic;

namespace Interop.TaldeVel
{
    public class PvrControl3Class : PvrControl3, IPvrs3
    {
        readonly Dictionary<string, Pvr3> m_Pvrs = new Dictionary<string, Pvr3>();
        public virtual void SetViewRect(string pvrId, tagPvr3VideoAlignment align, int left, int top, int right, int bottom) { }
        public virtual IPvrs3 Pvrs { get { return this; } }
        public Pvr3 this[object Index] { get { lock (m_Pvrs) { Pvr3 p; return m_Pvrs.TryGetValue(Index.ToString(), out p) ? p : null; } } }
        public int Count { get { return m_Pvrs.Count; } }
        public void Add(string Id, Pvr3 pVal) { lock (m_Pvrs) m_Pvrs[Id] = pVal; }
        public void Remove(object Index) { lock (m_Pvrs) m_Pvrs.Remove(Index.ToString()); }
        public IEnumerator GetEnumerator() { return m_Pvrs.Values.GetEnumerator(); }
    }
}
