/*
 * Stands in for the VBI decoder so TeletextDecoder reads a prepared TeletextCache.
 * GetTeletextCache returns that one object for every channel, and every other member returns a
 * fixed value, does nothing, or is an event that is never raised. Run, Pause and Stop return null
 * without calling the finished handler. IsAcquired is always true, and Capabilities reports only
 * CanDecodeVbi.
 */
using System;
using Interop.TaldeVel;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;

namespace Tests.Teletext
{
    /// <summary>The PVR manager's VBI decoder as TeletextDecoder sees it: it hands out one teletext cache.</summary>
    class VbiDecoderFake : IVbiDecoder
    {
        readonly object m_Cache;
        public VbiDecoderFake(object cache) { m_Cache = cache; }
        public object GetTeletextCache(IDeviceChannel channel) { return m_Cache; }
        public IAsyncResult Run(EventHandlerT<object, object> finished) { return null; }
        public IAsyncResult Pause(EventHandlerT<object, object> finished) { return null; }
        public IAsyncResult Stop(EventHandlerT<object, object> finished) { return null; }
        public string DeviceName { get { return "VBI"; } }
        public string InputName { get { return "TV"; } }
        public _TunerType TunerType { get { return default(_TunerType); } }
        public PvrMgrObjCaps Capabilities { get { return PvrMgrObjCaps.CanDecodeVbi; } }
        public void Acquire() { }
        public void Release() { }
        public bool IsAcquired { get { return true; } }
        public WorkState State { get { return default(WorkState); } }
        public event EventHandlerT<IPvrMgrObj> StateChanged;
        public event EventHandlerT<int, object, object> MediaEvent;
        public event EventHandlerT<IPvrMgrObj, string> ParameterChanged;
        public void Dispose() { }
    }
}
