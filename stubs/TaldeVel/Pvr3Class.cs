// Stands in for the TaldeVel tuner COM coclass Pvr3Class (Mono cannot activate COM): the PVR of a manager object,
// its mode, source and events; the device side is in TunerDevice.cs.
namespace Interop.TaldeVel
{
    public partial class Pvr3Class : Pvr3
    {
        public event _IPvrEvents_OnRunEventHandler OnRun;
        public event _IPvrEvents_OnPauseEventHandler OnPause;
        public event _IPvrEvents_OnStopEventHandler OnStop;
        public event _IPvrEvents_OnDestroyEventHandler OnDestroy { add { } remove { } }
        public event _IPvrEvents_OnFilterAddedEventHandler OnFilterAdded { add { } remove { } }
        public event _IPvrEvents_OnPreConnectEventHandler OnPreConnect { add { } remove { } }
        public event _IPvrEvents_OnPostConnectEventHandler OnPostConnect { add { } remove { } }
        public event _IPvrEvents_OnPreRenderEventHandler OnPreRender { add { } remove { } }
        public event _IPvrEvents_OnPostRenderEventHandler OnPostRender { add { } remove { } }
        public event _IPvrEvents_OnMediaEventEventHandler OnMediaEvent { add { } remove { } }
    }
}
