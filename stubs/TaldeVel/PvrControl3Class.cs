// Placeholder for the TaldeVel COM coclass PvrControl3Class (the PVR video control; Mono cannot activate COM);
// does nothing yet, the tuner stand-in replaces it.
namespace Interop.TaldeVel
{
    public class PvrControl3Class : PvrControl3
    {
        public virtual void SetViewRect(string pvrId, tagPvr3VideoAlignment align, int left, int top, int right, int bottom) { }
        public virtual IPvrs3 Pvrs { get { return null; } }
    }
}
