// Placeholder for the TaldeVel tuner COM coclass Pvr3Class (Mono cannot activate COM); does nothing yet,
// the tuner stand-in replaces it.
namespace Interop.TaldeVel
{
    public class Pvr3Class : Pvr3
    {
        public virtual void GetDeviceEnumerator(out IPvrDeviceEnumerator ppDevEnum) { ppDevEnum = null; }
        public virtual void GetModeEnumerator(out IPvrModes ppPvrModes) { ppPvrModes = null; }
        public virtual void Run() { }
        public virtual void Pause() { }
        public virtual void Stop() { }
        public virtual IPvrMode Mode { get; set; }
        public virtual ISource Source { get; set; }
        public virtual ICapturer3 Capturer { get { return null; } }
        public virtual ITimeshiftControl3 TimeshiftControl { get { return null; } }
        public event _IPvrEvents_OnRunEventHandler OnRun;
        public event _IPvrEvents_OnPauseEventHandler OnPause;
        public event _IPvrEvents_OnStopEventHandler OnStop;
        public event _IPvrEvents_OnDestroyEventHandler OnDestroy;
        public event _IPvrEvents_OnFilterAddedEventHandler OnFilterAdded;
        public event _IPvrEvents_OnPreConnectEventHandler OnPreConnect;
        public event _IPvrEvents_OnPostConnectEventHandler OnPostConnect;
        public event _IPvrEvents_OnPreRenderEventHandler OnPreRender;
        public event _IPvrEvents_OnPostRenderEventHandler OnPostRender;
        public event _IPvrEvents_OnMediaEventEventHandler OnMediaEvent;
    }
}
