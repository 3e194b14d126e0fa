// WELTETIX.Misc.DirectShow: helpers over media types, four-character codes, display names, graph events and the
// running object table.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace WELTETIX.Misc.DirectShow
{
    /// <summary>
    /// The Is*Format checks are the preconditions for the Get* readers below, which read pbFormat
    /// straight through Marshal.PtrToStructure without checking the major or format type
    /// themselves.
    /// </summary>
    public static class AMMediaTypeHelper
    {
        public static bool IsVideoFormat(AMMediaType mt)
        {
            // A null pbFormat fails the test, so a reader called after a true result never
            // dereferences a zero pointer.
            return mt != null && (mt.majortype == MediaType.Video || mt.majortype == MediaType.Image)
                && (mt.formattype == MediaFormatType.VideoInfo || mt.formattype == MediaFormatType.VideoInfo2) && mt.pbFormat != IntPtr.Zero;
        }

        public static bool IsAudioFormat(AMMediaType mt)
        {
            return mt != null && mt.majortype == MediaType.Audio && mt.formattype == MediaFormatType.WaveEx && mt.pbFormat != IntPtr.Zero;
        }

        public static bool IsTextFormat(AMMediaType mt)
        {
            // Text needs no format block; only the major type is examined.
            return mt != null && (mt.majortype == MediaType.Text || mt.majortype == MediaType.Subtitle);
        }

        // A VIDEOINFOHEADER2 is turned into the VIDEOINFOHEADER fields it shares.
        public static VideoInfoHeader GetVideoInfoHeader(AMMediaType mt)
        {
            // Every format type other than VideoInfo2 is read as VIDEOINFOHEADER, so call this
            // only after IsVideoFormat; the result is a copy and the block stays owned by the
            // media type.
            if (mt.formattype != MediaFormatType.VideoInfo2)
                return (VideoInfoHeader)Marshal.PtrToStructure(mt.pbFormat, typeof(VideoInfoHeader));
            VideoInfoHeader2 v2 = (VideoInfoHeader2)Marshal.PtrToStructure(mt.pbFormat, typeof(VideoInfoHeader2));
            VideoInfoHeader v = new VideoInfoHeader();
            v.rcSource = v2.rcSource; v.rcTarget = v2.rcTarget; v.dwBitRate = v2.dwBitRate; v.dwBitErrorRate = v2.dwBitErrorRate;
            v.AvgTimePerFrame = v2.AvgTimePerFrame; v.bmiHeader = v2.bmiHeader;
            return v;
        }

        // A VIDEOINFOHEADER is turned into a VIDEOINFOHEADER2 without picture aspect ratio (0:0).
        public static VideoInfoHeader2 GetVideoInfoHeader2(AMMediaType mt)
        {
            if (mt.formattype == MediaFormatType.VideoInfo2)
                return (VideoInfoHeader2)Marshal.PtrToStructure(mt.pbFormat, typeof(VideoInfoHeader2));
            VideoInfoHeader v = (VideoInfoHeader)Marshal.PtrToStructure(mt.pbFormat, typeof(VideoInfoHeader));
            VideoInfoHeader2 v2 = new VideoInfoHeader2();
            v2.rcSource = v.rcSource; v2.rcTarget = v.rcTarget; v2.dwBitRate = v.dwBitRate; v2.dwBitErrorRate = v.dwBitErrorRate;
            v2.AvgTimePerFrame = v.AvgTimePerFrame; v2.bmiHeader = v.bmiHeader;
            return v2;
        }

        public static WaveFormatEx GetWaveFormatEx(AMMediaType mt)
        {
            // There is no format type check here; call it only after IsAudioFormat returns true.
            return (WaveFormatEx)Marshal.PtrToStructure(mt.pbFormat, typeof(WaveFormatEx));
        }
    }

    public static class DirectShowHelper
    {
        // The four characters of a FOURCC (e.g. 0x3447504D -> "MPG4"); compression values below 0x20 are no codes.
        public static string GetFCC(int fcc)
        {
            char[] c = new char[4];
            for (int i = 0; i < 4; i++)
            {
                // Bytes are read low to high because a FOURCC keeps its first character in the
                // lowest byte.
                int b = (fcc >> (8 * i)) & 0xFF;
                // One byte outside printable ASCII makes the whole value print as a decimal
                // number: fcc 3 has low byte 0x03 and prints as "3", and 0 prints as "0".
                if (b < 0x20 || b > 0x7E)
                    return fcc.ToString(CultureInfo.InvariantCulture);
                c[i] = (char)b;
            }
            return new string(c);
        }

        public static void FreeAMMediaType(AMMediaType mt)
        {
            if (mt == null)
                return;
            // The block is freed only when both size and pointer are set, and both are then
            // zeroed, so a second call on the same media type frees nothing.
            if (mt.cbFormat != 0 && mt.pbFormat != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mt.pbFormat);
            mt.cbFormat = 0;
            mt.pbFormat = IntPtr.Zero;
            if (mt.pUnk != IntPtr.Zero)
            {
                // pUnk holds a counted reference; it is released once and cleared so a repeated
                // call cannot release it again.
                Marshal.Release(mt.pUnk);
                mt.pUnk = IntPtr.Zero;
            }
        }
    }

    // Shows a media (sub)type GUID by its MediaSubType/MediaType name, a FOURCC GUID by its code.
    public class DisplayNameConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string) || !(value is Guid))
                return base.ConvertTo(context, culture, value, destinationType);
            Guid g = (Guid)value;
            // Named constants are searched first, MediaSubType before MediaType, so a FOURCC GUID
            // that also has a field name shows that name.
            foreach (Type t in new Type[] { typeof(MediaSubType), typeof(MediaType) })
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (f.FieldType == typeof(Guid) && g.Equals(f.GetValue(null)))
                        return f.Name;
            // ToByteArray stores the first GUID field little-endian, so ToInt32 at offset 0
            // recovers it: 3447504D-0000-0010-8000-00aa00389b71 gives 0x3447504D and then "MPG4".
            byte[] b = g.ToByteArray();
            if (g != Guid.Empty && g.ToString().EndsWith("-0000-0010-8000-00aa00389b71", StringComparison.OrdinalIgnoreCase))
                return DirectShowHelper.GetFCC(BitConverter.ToInt32(b, 0));
            // Any other GUID prints in braced registry form.
            return g.ToString("B");
        }
    }

    public delegate void GraphNotifyEventHandler(object sender, EventCode code, int param1, int param2);

    // Raises Notify for every event a filter graph queues, from a wait on the graph's event handle.
    public class GraphNotify : IDisposable
    {
        /// <summary>
        /// Attach sets this together with m_Wait, and Detach clears both; m_Handle only wraps the
        /// graph's own event handle.
        /// </summary>
        private IMediaEventEx m_Events;
        private RegisteredWaitHandle m_Wait;
        private ManualResetEvent m_Handle;

        public event GraphNotifyEventHandler Notify;

        public void Attach(IMediaEventEx events)
        {
            // Attaching again first unregisters the previous graph, so one object follows at most
            // one graph.
            Detach(m_Events);
            IntPtr h;
            // A null graph or a failing GetEventHandle leaves the object detached, with nothing
            // registered.
            if (events == null || events.GetEventHandle(out h) != 0)
                return;
            m_Events = events;
            m_Handle = new ManualResetEvent(false);
            // ownsHandle is false because the handle belongs to the graph, so disposing this
            // wrapper does not close it.
            m_Handle.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(h, false);
            // With executeOnlyOnce false the registration stays armed, so OnSignaled runs on a
            // pool thread each time the graph signals, until Detach unregisters it.
            m_Wait = ThreadPool.RegisterWaitForSingleObject(m_Handle, OnSignaled, null, Timeout.Infinite, false);
        }

        public void Detach(IMediaEventEx events)
        {
            // Only the graph that is currently attached can be detached; any other argument, or a
            // second Detach or Dispose, returns at once.
            if (events == null || events != m_Events)
                return;
            m_Wait.Unregister(null);
            m_Wait = null;
            m_Events = null;
        }

        public void Dispose()
        {
            Detach(m_Events);
        }

        private void OnSignaled(object state, bool timedOut)
        {
            // The field is read once into a local, so a Detach on another thread during the loop
            // cannot null the reference in use.
            IMediaEventEx events = m_Events;
            int code;
            IntPtr p1, p2;
            // With a zero timeout GetEvent never blocks; the loop drains the queue and ends at the
            // first non-zero return, such as an empty queue.
            while (events != null && events.GetEvent(out code, out p1, out p2, 0) == 0)
            {
                try
                {
                    GraphNotifyEventHandler h = Notify;
                    if (h != null)
                        h(this, (EventCode)code, unchecked((int)p1.ToInt64()), unchecked((int)p2.ToInt64()));
                }
                finally
                {
                    // This runs in finally so a throwing handler still frees the event's
                    // parameters before the exception leaves the loop.
                    events.FreeEventParams(code, p1, p2);
                }
            }
        }
    }

    // Shows a filter graph in the running object table (for GraphEdit) while it lives.
    public class DsROTEntry : IDisposable
    {
        [DllImport("ole32.dll")] private static extern int GetRunningObjectTable(int r, out IRunningObjectTable pprot);
        [DllImport("ole32.dll", CharSet = CharSet.Unicode)] private static extern int CreateItemMoniker(string delim, string item, out IMoniker ppmk);

        private int m_Cookie;

        public DsROTEntry(IFilterGraph graph)
        {
            IRunningObjectTable rot;
            IMoniker mk;
            Marshal.ThrowExceptionForHR(GetRunningObjectTable(0, out rot));
            IntPtr unk = Marshal.GetIUnknownForObject(graph);
            // The graph's IUnknown address and the process id, both in hex, make the item name
            // unique; the reference added by GetIUnknownForObject is released at once.
            string item = string.Format("FilterGraph {0:x8} pid {1:x8}", unk.ToInt64(), System.Diagnostics.Process.GetCurrentProcess().Id);
            Marshal.Release(unk);
            Marshal.ThrowExceptionForHR(CreateItemMoniker("!", item, out mk));
            // Flag 1 makes the table hold a strong reference, so the graph stays alive until
            // Revoke; the cookie is the only way to remove the entry.
            m_Cookie = rot.Register(1, graph, mk);
        }

        public void Dispose()
        {
            IRunningObjectTable rot;
            // Cookie 0 marks no registration, so Dispose can run more than once.
            if (m_Cookie != 0 && GetRunningObjectTable(0, out rot) == 0)
                rot.Revoke(m_Cookie);
            m_Cookie = 0;
        }
    }
}
