// Stands in for the TBone media engine COM coclass MediaConverterClass (Mono cannot activate COM): converts its
// sources to the sink's media type by handing on to Debian's ffmpeg, reports duration and position, and tells
// the IMediaEventSink advised on its connection point when it is done (1), cancelled (2) or failed (3, HRESULT).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace WELTETIX.Misc.DirectShow.TBone
{
#pragma warning disable 618 // the UCOM* connection point interfaces TBoneHelper uses
    public class MediaConverterClass : MediaConverter, IMediaControl, IMediaSeeking, IParameters, UCOMIConnectionPointContainer, UCOMIConnectionPoint
    {
        const int E_NOTIMPL = unchecked((int)0x80004001), E_FAIL = unchecked((int)0x80004005), E_UNEXPECTED = unchecked((int)0x8000FFFF);
        static readonly Guid IID_IMediaEventSink = new Guid("56A868A2-0AD4-11CE-B03A-0020AF0BA770");
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly List<string> m_Sources = new List<string>();
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly Dictionary<int, object> m_Sinks = new Dictionary<int, object>();
        string m_Sink, m_Codec;
        Process m_Process;
        long m_Duration, m_Position;
        volatile bool m_Running, m_Stopping;
        int m_Notified;
        int m_NextCookie;

        public void BeginSetup() { m_Sources.Clear(); m_Params.Clear(); m_Sink = m_Codec = null; m_Duration = m_Position = 0; }

        public uint AddSource(string pszSourceName)
        {
            m_Duration = Math.Max(m_Duration, FFProbe.Duration(FFProbe.Probe(pszSourceName)));
            m_Sources.Add(pszSourceName);
            return (uint)(m_Sources.Count - 1);
        }

        public void AddSink(string pszDestName, AMMediaType pmt)
        {
            m_Codec = CodecArgs(pmt);
            if (m_Codec == null)
                throw new COMException("TBone cannot write " + pmt.subtype, FFProbe.VFW_E_INVALIDSUBTYPE);
            m_Sink = pszDestName;
        }

        public void EndSetup()
        {
            if (m_Sources.Count == 0 || m_Sink == null)
                throw new COMException("TBone setup lacks a source or a sink", E_UNEXPECTED);
        }

        public IAMStreamSelect GetStreamSelection(uint uSrcIdx) { return new StreamSelect(FFProbe.Probe(m_Sources[(int)uSrcIdx])); }

        // ffmpeg's options for a sink media type (the TBone encoder profiles, MPEG audio, a still image).
        static string CodecArgs(AMMediaType mt)
        {
            Guid s = mt.subtype;
            if (mt.majortype == MediaType.Audio && s == MediaSubType.MPEG1AudioPayload && mt.pbFormat != IntPtr.Zero)
            {
                Mpeg1WaveFormat w = (Mpeg1WaveFormat)Marshal.PtrToStructure(mt.pbFormat, typeof(Mpeg1WaveFormat));
                return string.Format(Inv, " -vn -c:a {0} -b:a {1} -ar {2} -ac {3}", w.fwHeadLayer == 4 ? "libmp3lame" : "mp2", w.dwHeadBitrate, w.wfx.nSamplesPerSec, w.wfx.nChannels);
            }
            if (mt.majortype == MediaType.Image && mt.pbFormat != IntPtr.Zero)
            {
                VideoInfoHeader2 v = (VideoInfoHeader2)Marshal.PtrToStructure(mt.pbFormat, typeof(VideoInfoHeader2));
                return string.Format(Inv, " -frames:v 1 -vf scale={0}:{1}", v.bmiHeader.biWidth, v.bmiHeader.biHeight);
            }
            if (s == MediaSubType.MPEG1VideoCD) return " -target pal-vcd";
            if (s == MediaSubType.MPEG1VideoCD_NTSC) return " -target ntsc-vcd";
            if (s == MediaSubType.MPEG2_SVCD) return " -target pal-svcd";
            if (s == MediaSubType.MPEG2_SVCD_NTSC) return " -target ntsc-svcd";
            if (s == MediaSubType.MPEG2_DVD) return " -target pal-dvd";
            if (s == MediaSubType.MPEG2_DVD_NTSC) return " -target ntsc-dvd";
            if (s == MediaSubType.MPEG2_DVDLP) return " -target pal-dvd -s 352x576";
            if (s == MediaSubType.MPEG2_DVDLP_NTSC) return " -target ntsc-dvd -s 352x480";
            if (s == MediaSubType.TBONE_MPEG4_SP || s == MediaSubType.TBONE_MPEG4_SP_HW || s == MediaSubType.TBONE_MPEG4_SP_DICAS || s == MediaSubType.MPEG4_Video)
                return " -c:v mpeg4 -c:a aac -f mp4";
            if (s == MediaSubType.TBONE_MPEG4_PSP_SP || s == MediaSubType.TBONE_MPEG4_PSP_HW) return " -c:v mpeg4 -c:a aac -f psp";
            if (s == MediaSubType.TBONE_MPEG4_DIVX_AVI || s == MediaSubType.XVid || s == MediaSubType.DivX) return " -c:v mpeg4 -vtag DIVX -c:a libmp3lame -f avi";
            if (s == MediaSubType.TBONE_H264_IPOD || s == MediaSubType.H264_Video) return " -c:v libx264 -pix_fmt yuv420p -profile:v baseline -c:a aac -f mp4";
            if (s == MediaSubType.TBONE_3GPP) return " -c:v h263 -c:a aac -ac 1 -ar 16000 -f 3gp";
            if (s == MediaSubType.WMV3) return " -c:v wmv2 -c:a wmav2 -f asf";
            return null;
        }

        string Param(AVParameters id, string option, double scale = 1)
        {
            object v;
            return m_Params.TryGetValue((int)id, out v) ? string.Format(Inv, " {0} {1}", option, Convert.ToDouble(v, Inv) * scale) : "";
        }

        // The engine keeps the source's display aspect: a picture of another aspect is letterboxed (or pillarboxed).
        string Arguments()
        {
            StringBuilder a = new StringBuilder("-v error -y -nostdin -progress pipe:1 -nostats");
            foreach (string src in m_Sources)
                a.Append(" -i ").Append(FFProbe.Quote(src));
            a.Append(m_Codec);
            object w, h, title;
            if (m_Params.TryGetValue((int)AVParameters.TBONE_PARAM_WIDTH, out w) && m_Params.TryGetValue((int)AVParameters.TBONE_PARAM_HEIGHT, out h))
                a.AppendFormat(Inv, " -vf scale={0}:{1}:force_original_aspect_ratio=decrease,pad={0}:{1}:(ow-iw)/2:(oh-ih)/2", Convert.ToInt32(w, Inv), Convert.ToInt32(h, Inv));
            a.Append(Param(AVParameters.TBONE_PARAM_ASPECT_RATIO, "-aspect")).Append(Param(AVParameters.TBONE_PARAM_ENCODE_FPS, "-r", 0.001));
            a.Append(Param(AVParameters.TBONE_PARAM_VIDEO_BIT_RATE, "-b:v")).Append(Param(AVParameters.TBONE_PARAM_VIDEO_MAX_BIT_RATE, "-maxrate"));
            a.Append(Param(AVParameters.TBONE_PARAM_VIDEO_MAX_BIT_RATE, "-bufsize")).Append(Param(AVParameters.TBONE_PARAM_AUDIO_BIT_RATE, "-b:a"));
            if (m_Params.TryGetValue((int)AVParameters.TBONE_PARAM_TITLE, out title))
                a.Append(" -metadata title=").Append(FFProbe.Quote(Convert.ToString(title, Inv)));
            return a.Append(' ').Append(FFProbe.Quote(m_Sink)).ToString();
        }

        public int Run()
        {
            if (m_Running)
                return 0;
            if (m_Sink == null)
                return E_UNEXPECTED;
            m_Stopping = false;
            m_Notified = 0;
            m_Position = 0;
            m_Process = FFProbe.Start("ffmpeg", Arguments(), true);
            m_Running = true;
            Process p = m_Process;
            new Thread(delegate () { Watch(p); }) { IsBackground = true, Name = "TBone ffmpeg" }.Start();
            return 0;
        }

        void Watch(Process p)
        {
            string line;
            while ((line = p.StandardOutput.ReadLine()) != null)
            {
                long us;
                if (line.StartsWith("out_time_us=") && long.TryParse(line.Substring(12), out us))
                    m_Position = us * 10;
            }
            p.WaitForExit();
            m_Running = false;
            if (!m_Stopping) // a stop is told by Stop itself
                Notify(p.ExitCode == 0 ? 1 : 3);
        }

        // Tells the sinks once per run; as a connection point does, a sink unadvised meanwhile (by an earlier one) hears nothing.
        void Notify(int code)
        {
            if (Interlocked.Exchange(ref m_Notified, 1) == 1)
                return;
            int[] cookies;
            lock (m_Sinks) cookies = m_Sinks.Keys.ToArray();
            foreach (int cookie in cookies)
            {
                object sink;
                lock (m_Sinks) if (!m_Sinks.TryGetValue(cookie, out sink)) continue;
                Type itf = sink.GetType().GetInterfaces().FirstOrDefault(i => i.GUID == IID_IMediaEventSink);
                if (itf != null)
                    itf.GetMethod("Notify").Invoke(sink, new object[] { code, code == 3 ? E_FAIL : 0, 0 });
            }
        }

        public int Stop()
        {
            Process p = m_Process;
            if (m_Running && p != null)
            {
                m_Stopping = true;
                try { p.Kill(); } catch (InvalidOperationException) { }
                p.WaitForExit(10000);
                m_Running = false;
                Notify(2); // the engine tells its sinks it stopped before Stop returns (the transcoder re-queues the job then)
            }
            return 0;
        }

        public int GetState(int msTimeout, out int pfs) { pfs = m_Running ? (int)FilterStates.Running : (int)FilterStates.Stopped; return 0; }
        public int Pause() { return E_NOTIMPL; }
        public int RenderFile(string strFilename) { return E_NOTIMPL; }
        public int AddSourceFilter(string strFilename, out object ppUnk) { ppUnk = null; return E_NOTIMPL; }
        public int get_FilterCollection(out object ppUnk) { ppUnk = null; return E_NOTIMPL; }
        public int get_RegFilterCollection(out object ppUnk) { ppUnk = null; return E_NOTIMPL; }
        public int StopWhenReady() { return Stop(); }

        public int GetDuration(out long pDuration) { pDuration = m_Duration; return m_Duration > 0 ? 0 : E_FAIL; }
        public int GetCurrentPosition(out long pCurrent) { pCurrent = Math.Min(m_Position, m_Duration); return 0; }
        public int GetCapabilities(out int pCapabilities) { pCapabilities = 0; return 0; }
        public int CheckCapabilities(ref int pCapabilities) { pCapabilities = 0; return 1; }
        public int IsFormatSupported(ref Guid pFormat) { return 1; }
        public int QueryPreferredFormat(out Guid pFormat) { pFormat = Guid.Empty; return E_NOTIMPL; }
        public int GetTimeFormat(out Guid pFormat) { pFormat = Guid.Empty; return E_NOTIMPL; }
        public int IsUsingTimeFormat(ref Guid pFormat) { return 1; }
        public int SetTimeFormat(ref Guid pFormat) { return E_NOTIMPL; }
        public int GetStopPosition(out long pStop) { pStop = m_Duration; return 0; }
        public int ConvertTimeFormat(out long pTarget, ref Guid pTargetFormat, long Source, ref Guid pSourceFormat) { pTarget = Source; return E_NOTIMPL; }
        public int SetPositions(ref long pCurrent, uint dwCurrentFlags, ref ulong pStop, uint dwStopFlags) { return E_NOTIMPL; }
        public int GetPositions(out long pCurrent, out long pStop) { pStop = m_Duration; return GetCurrentPosition(out pCurrent); }
        public int GetAvailable(out long pEarliest, out long pLatest) { pEarliest = 0; pLatest = m_Duration; return 0; }
        public int SetRate(double dRate) { return E_NOTIMPL; }
        public int GetRate(out double pdRate) { pdRate = 1; return 0; }
        public int GetPreroll(out long pllPreroll) { pllPreroll = 0; return 0; }

        public object GetParameter(int Id) { object v; return m_Params.TryGetValue(Id, out v) ? v : null; }
        public void SetParameter(int Id, object pValue) { m_Params[Id] = pValue; }

        public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum) { throw new COMException("EnumConnectionPoints", E_NOTIMPL); }
        public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
        {
            if (riid != IID_IMediaEventSink)
                throw new COMException("no connection point", unchecked((int)0x80040200));
            ppCP = this;
        }
        public void GetConnectionInterface(out Guid pIID) { pIID = IID_IMediaEventSink; }
        public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC) { ppCPC = this; }
        public void Advise(object pUnkSink, out int pdwCookie) { lock (m_Sinks) m_Sinks[pdwCookie = ++m_NextCookie] = pUnkSink; }
        public void Unadvise(int dwCookie) { lock (m_Sinks) m_Sinks.Remove(dwCookie); }
        public void EnumConnections(out UCOMIEnumConnections ppEnum) { throw new COMException("EnumConnections", E_NOTIMPL); }
    }
}
