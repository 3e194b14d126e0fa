// Stands in for the TaldeVel tuner COM server's device side (Mono cannot activate COM and there is no tuner here):
// one hybrid device with a DVB-T, an analog TV and an FM radio tuner and composite and S-Video inputs (two sources: the
// DVB-T tuner; the others); its PVR modes and parameters, tuning, band scans that report the services TunerServices.txt
// (beside this assembly) declares for each frequency, capturers, and the "EpgDecoder"/"VbiDecoder" extensions. Recording
// has Debian's ffmpeg code a test picture and tone as the tuned service's streams into the mode's file, in real time; a
// network destination ("TCP:address:port") is served over HTTP as a live MPEG-2 TS (the same from ffmpeg), at four times
// its real rate so that a reader's 5-second probe and first seconds of output take little time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Interop.TaldeVel
{
    // Parameter bag behind every IGetSetParamDisp of the device (inputs, channels, streams, codecs, channel lists).
    public class ParamObject : IGetSetParamDisp
    {
        protected readonly Dictionary<int, object> P = new Dictionary<int, object>();
        public object this[long id] { get { object o; lock (P) return P.TryGetValue((int)id, out o) ? o : null; } set { lock (P) P[(int)id] = value; } }
        public int Long(int id) { object o = this[id]; return o == null ? 0 : o is string ? 0 : Convert.ToInt32(o); }
        public void SetLongParam(int Id, int val) { this[Id] = val; }
        public void GetLongParam(int Id, ref int val) { object o = this[Id]; if (o != null && !(o is string)) val = Convert.ToInt32(o); }
        public void SetDoubleParam(int Id, double val) { this[Id] = val; }
        public void GetDoubleParam(int Id, ref double val) { object o = this[Id]; if (o != null) val = Convert.ToDouble(o); }
        public void SetGuidParam(int Id, ref Guid val) { this[Id] = val; }
        public void GetGuidParam(int Id, ref Guid val) { object o = this[Id]; if (o is Guid) val = (Guid)o; }
        public void SetStringParam(int Id, string val) { this[Id] = val; }
        public void GetStringParam(int Id, ref string val) { object o = this[Id]; if (o != null) val = o.ToString(); }
        public void SetObjectParam(int Id, object val) { this[Id] = val; }
        public void GetObjectParam(int Id, ref object val) { val = this[Id]; }
    }

    // 1-based collections, as the server's are.
    public class ObjList<T> : ParamObject, IEnumerable
    {
        protected readonly List<T> L = new List<T>();
        public ObjList(IEnumerable<T> items = null) { if (items != null) L.AddRange(items); }
        public int Count { get { lock (L) return L.Count; } }
        public T Get(int i) { lock (L) return L[i - 1]; }
        public IEnumerator GetEnumerator() { lock (L) return L.ToList().GetEnumerator(); }
    }

    public class MediaStreams : ObjList<object>, IMediaStreams3, IChannelList3
    {
        public MediaStreams(IEnumerable<object> items = null) : base(items) { }
        public object this[int i] { get { return Get(i); } }
        public object _NewEnum { get { return GetEnumerator(); } }
        public void FindItem(int Id, ref object Item) { lock (L) Item = L.FirstOrDefault(s => (s as ParamObject)?.Long((int)_MediaStreamProperty.propMediaStreamId) == Id); }
        public void Add(object Item) { lock (L) L.Add(Item); }
        public void Remove(int Id) { lock (L) if (Id >= 1 && Id <= L.Count) L.RemoveAt(Id - 1); }   // by position, as callers pass it
        public void RemoveAll() { lock (L) L.Clear(); }
        public void Create(_MediaStreamType type, ref object Item) { var s = new ParamObject(); s[(int)_MediaStreamProperty.propMediaStreamType] = (int)type; Item = s; }
        public void Merge(IChannelList3 channellist) { foreach (object o in (IEnumerable)channellist) Add(o); }
        public void Create(ref object Channel) { Channel = new ParamObject(); }
    }

    public class Parameter : IParameter, IParameterRange
    {
        public Parameter(string id, object value) { Id = id; Value = value; }
        public string Id { get; private set; }
        public object Value { get; set; }
        public IParameterRange Range { get { return this; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsPersistent { get { return false; } }
        public object DefaultValue { get { return null; } }
        // Range: minimum, maximum, default (1-based).
        public object this[int i] { get { return i == 1 ? 0 : 1 << 20; } }
        public int Count { get { return 3; } }
        public object Stepping { get { return 1; } }
        public IEnumerator GetEnumerator() { yield return 0; yield return 1 << 20; yield return 1 << 19; }
    }

    public class Parameters : IParameters
    {
        readonly Dictionary<string, Parameter> m = new Dictionary<string, Parameter>();
        public Parameters(params object[] idValue) { for (int i = 0; i + 1 < idValue.Length; i += 2) m[(string)idValue[i]] = new Parameter((string)idValue[i], idValue[i + 1]); }
        public int Count { get { return m.Count; } }
        // Names the device does not list are made on first use, as the server's filters accept any "Video.*"/"Audio.*" name.
        public IParameter this[object id] { get { lock (m) { string k = id.ToString(); Parameter p; if (!m.TryGetValue(k, out p)) m[k] = p = new Parameter(k, null); return p; } } }
        public IEnumerator GetEnumerator() { return m.Values.ToList().GetEnumerator(); }
    }

    // Any controller of a mode, source or capturer: codec, renderer or file destination, compressor, time-shift buffer.
    public class Controller : ParamObject, IDeviceDestination, IFileDestination, ICompressor, IBuffer, IOutput, IAudioDestination, IOutputs, IExtensions,
        CODEC.PVRBox.VMRControl.IVMRControlMain
    {
        public Controller(string name, Parameters p = null) { Name = name; Parameters = p ?? new Parameters(); }
        public IParameters Parameters { get; private set; }
        public bool IsAvailable { get { return true; } }
        public string Name { get; private set; }
        public virtual IExtensions Extensions { get { return this; } }
        public IPropertyPages PropertyPages { get { return null; } }
        // IDeviceDestination / IOutput / IAudioDestination: one output with one audio destination, itself.
        public IOutputs Outputs { get { return this; } }
        public IOutput CurrentOutput { get { return this; } }
        public bool SetOutput(IOutput pOutput) { return true; }
        IOutput IOutputs.this[object i] { get { return this; } }
        int IOutputs.Count { get { return 1; } }
        IEnumerator IEnumerable.GetEnumerator() { yield return this; }
        IEnumerator IOutputs.GetEnumerator() { yield return this; }
        IEnumerator IExtensions.GetEnumerator() { yield break; }
        public IAudioDestinations AudioDestinations { get { return null; } }
        public IAudioDestination CurrentAudioDestination { get { return this; } }
        public bool SetAudioDestination(IAudioDestination d) { return true; }
        IAudioOutputs IAudioDestination.Outputs { get { return null; } }
        public bool SetOutput(IAudioOutput pOutput) { return true; }
        public IAudioOutput CurrentOutputAudio { get { return null; } }
        IAudioOutput IAudioDestination.CurrentOutput { get { return null; } }
        public bool Mute { get; set; }
        public int Volume { get; set; }
        public int Pan { get; set; }
        // IFileDestination.
        public string File { get; private set; }
        public bool SetFile(string FileName) { File = FileName; return !string.IsNullOrEmpty(FileName); }
        // IBuffer (time-shift buffer).
        public bool Seek(int NewPos) { return true; }
        public bool SaveToFile() { return false; }
        public int CurrentPos { get { return 0; } }
        public int MinPos { get { return 0; } }
        public int LivePos { get { return 0; } }
        // IExtensions: none, but the source's.
        IExtension IExtensions.this[object i] { get { return null; } }
        int IExtensions.Count { get { return 0; } }
        // IVMRControlMain.
        public int ManagerID { get { return 1; } }
        public int VMRVersion { get; set; }
        public int VMRMode { get; set; }
        public int DeinterlacingMode { get; set; }
    }

    public class PvrMode : IPvrMode
    {
        public PvrMode(string id, Controller codec, Controller destination) { Id = id; Codec = codec; Destination = destination; }
        public string Id { get; private set; }
        public IController Codec { get; private set; }
        public IController Destination { get; private set; }
    }

    public class PvrModes : ObjList<IPvrMode>, IPvrModes
    {
        static Parameters Video() => new Parameters("Video.Brightness", 128, "Video.Contrast", 128, "Video.Saturation", 128, "Video.Hue", 128,
            "Video.VideoRect", "0,0,720,576", "Video.DestRect", "0,0,720,576", "Video.ZoomRect", "0,0,0,0", "Video.AspectRatio", "16:9",
            "Video.Interlacing", "Auto", "Video.LetterBox", false);
        public PvrModes() : base(new[] { "preview", "preview.mpeg2", "preview.mpa", "preview.h264", "network.native", "scan", "capture" }
            .Select(id => (IPvrMode)new PvrMode(id, new Controller("Decoder"), new Controller(id.StartsWith("preview") ? "Renderer" : "Destination", Video())))
            .Concat(new[] { "mpeg.ps", "mpeg.ps.direct", "mpeg.ts", "divx", "dvd", "mp4", "mpa" }
            .Select(f => (IPvrMode)new PvrMode("record." + f, new Controller("Encoder"), new Controller("File", new Parameters("Video.Width", 720, "Video.Height", 576)))))) { }
        public IPvrMode this[object i] { get { return i is string ? L.FirstOrDefault(m => m.Id == (string)i) : Get(Convert.ToInt32(i)); } }
    }

    // One service of TunerServices.txt: frequency;tuner type;service id;name;service type;ts id;onid;pmt;pcr;streams (type:pid:lang,...).
    class Service
    {
        public int Frequency, TunerType, ServiceId, ServiceType, TsId, Onid, Pmt, Pcr;
        public string Name, Streams;
        public ParamObject ToChannel()
        {
            var c = new ParamObject();
            c[(int)_ChannelProperty.CHN_NAME] = Name; c[(int)_ChannelProperty.CHN_TUNER_TYPE] = TunerType;
            c[(int)_ChannelProperty.TUNING_FREQ] = Frequency; c[(int)_ChannelProperty.SERVICE_ID] = ServiceId;
            c[(int)_ChannelProperty.SERVICE_TYPE] = ServiceType; c[(int)_ChannelProperty.TS_ID] = TsId; c[(int)_ChannelProperty.ORIG_ID] = Onid;
            c[(int)_ChannelProperty.PMT_ID] = Pmt; c[(int)_ChannelProperty.PCR_ID] = Pcr; c[(int)_ChannelProperty.BANDWIDTH] = 8;
            c[(int)_ChannelProperty.SIGNAL_STRENGTH] = 87; c[(int)_ChannelProperty.SIGNAL_QUALITY] = 93; c[(int)_ChannelProperty.COUNTRYCODE] = 49;
            var streams = new MediaStreams();
            int n = 0;
            foreach (var s in (Streams ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = s.Split(':');
                var st = new ParamObject();
                st[(int)_MediaStreamProperty.propMediaStreamId] = ++n; st[(int)_MediaStreamProperty.propMediaStreamType] = int.Parse(f[0]); st[(int)_MediaStreamProperty.propMediaStreamPid] = int.Parse(f[1]); st[12291] = st;
                st[(int)_MediaStreamProperty.propMediaStreamLanguageCode] = f.Length > 2 ? f[2].Aggregate(0, (a, ch) => a << 8 | ch) : 0;
                streams.Add(st);
            }
            c[(int)_ChannelProperty.STREAM_COLLECTION] = streams;
            return c;
        }
        static List<Service> s_All;
        public static List<Service> All
        {
            get
            {
                if (s_All != null) return s_All;
                return s_All = Rows("TunerServices.txt").Select(f => new Service
                {
                    Frequency = int.Parse(f[0]), TunerType = (int)Enum.Parse(typeof(_TunerType), f[1]), ServiceId = int.Parse(f[2]), Name = f[3],
                    ServiceType = int.Parse(f[4]), TsId = int.Parse(f[5]), Onid = int.Parse(f[6]), Pmt = int.Parse(f[7]), Pcr = int.Parse(f[8]), Streams = f.Length > 9 ? f[9] : null,
                }).ToList();
            }
        }

        // The rows of a data file beside this assembly (blank and # lines left out), split at ';' into at most count fields.
        public static IEnumerable<string[]> Rows(string name, int count = int.MaxValue)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Service).Assembly.Location), name);
            return System.IO.File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split(new[] { ';' }, count));
        }
    }

    public class Band : IDVBBand, IAnalogTvBand, IFMRadioBand
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public int MidFrequency { get; set; }
        public int LowerFrequency { get { return MidFrequency - Width / 2; } }
        public int UpperFrequency { get { return MidFrequency + Width / 2; } }
        public int Width;
        public int InnerFEC { get { return 0; } }
        public int InnerFECRate { get { return 0; } }
        public int Modulation { get { return 0; } }
        public int OuterFEC { get { return 0; } }
        public int OuterFECRate { get { return 0; } }
        public int SymbolRate { get { return 0; } }
        public tagAnalogVideoStandard VideoStandard { get { return tagAnalogVideoStandard.AnalogVideo_PAL_B; } }
    }

    public class Bands : ObjList<IBand>, IBands
    {
        public Bands(IEnumerable<IBand> b) : base(b) { }
        public IBand this[int i] { get { return Get(i); } }
        public IBand get_ItemByFrequency(int freq) { return L.Cast<Band>().FirstOrDefault(b => b.LowerFrequency <= freq && freq < b.UpperFrequency); }
    }

    public class ScanInfo : IScanInfo
    {
        public string Description { get; set; }
        public int CurrentPos { get; set; }
        public int StartPos { get; set; }
        public int EndPos { get; set; }
        public tagScanState State { get; set; }
        public int Error { get { return 0; } }
    }

    public class AudioSource : IAudioSource, IAudioSources, IAudioInputs, IAudioInput
    {
        public string Name { get { return "Audio"; } }
        public IAudioInputs Inputs { get { return this; } }
        public bool SetInput(IAudioInput pInput) { return true; }
        public IAudioInput CurrentInput { get { return this; } }
        public int RecordLevel { get; set; }
        public int RecordPan { get; set; }
        IAudioSource IAudioSources.this[object i] { get { return this; } }
        IAudioInput IAudioInputs.this[object i] { get { return this; } }
        public int Count { get { return 1; } }
        public IEnumerator GetEnumerator() { yield return this; }
    }

    // An input of the device; tuners tune, scan and send ITunerEvents3 to the sinks advised on their connection point.
    public class Input : ParamObject, IDVBTTuner, IAnalogTvTuner, IFMRadioTuner, ITuner3, IAntennaConfig4, IStrObjMap, IConnectionPointContainer, IConnectionPoint
    {
        readonly List<ITunerEvents3> m_Sinks = new List<ITunerEvents3>();
        readonly AudioSource m_Audio = new AudioSource();
        volatile bool m_StopScan;
        public Input(string name, _TunerType type, IEnumerable<Band> bands)
        {
            Name = name; this[16384] = (int)type; Bands = bands == null ? null : new Bands(bands);
            var connector = new ParamObject(); connector[3] = "UHF/VHF"; m_Connector = connector;
            connector[2] = "282E0001";   // the board: a USB device's is its instance id (USB\VID_0000&PID_0282\282E0001), whose last part 035 reads too
        }
        public string Name { get; private set; }
        public int Type { get { return Long(16384); } }
        public IAudioSources AudioSources { get { return m_Audio; } }
        public IAudioSource CurrentAudioSource { get { return m_Audio; } }
        public bool SetAudioSource(IAudioSource pAudioSource) { return true; }
        public IBands Bands { get; private set; }
        public IChannelList Channels { get { return null; } }
        public IChannel CurrentChannel { get { return null; } }
        public ISubStreams SubStreams { get { return null; } }
        public int SignalStrength { get { return m_Channel == null ? 0 : m_Channel.Long((int)_ChannelProperty.SIGNAL_STRENGTH); } }
        public int SignalQuality { get { return m_Channel == null ? 0 : m_Channel.Long((int)_ChannelProperty.SIGNAL_QUALITY); } }
        public int TransportStreamQuality { get { return m_Channel == null ? 0 : 99; } }
        public bool SetCountryCode(int CountryCode) { this[16386] = CountryCode; return true; }
        public bool GetCountryCode(out int pCountryCode) { pCountryCode = Long(16386); return true; }
        public bool SetInputType(tagAnalogTvInputType InputType) { this[16387] = (int)InputType; return true; }
        public void GetInputType(out tagAnalogTvInputType pInputType, ref bool pVal) { pInputType = (tagAnalogTvInputType)Long(16387); pVal = true; }
        public bool GetAvailableAudioModes(out int Modes) { Modes = 1; return true; }
        public bool GetSupportedAudioModes(out int pModes) { pModes = 1; return true; }
        public bool GetAudioMode(out tagAnalogTvAudioMode pMode) { pMode = 0; return true; }
        public void SetAudioMode(tagAnalogTvAudioMode Mode, ref bool pVal) { pVal = true; }
        // Old-style tuning is not offered: callers use ITuner3.
        public bool StartScan(object StartBand, object pEndBand, tagTuningStrategy Strategy) { return false; }
        public bool StopScan() { return false; }
        public bool GetScanStatus(ref IScanInfo pScanInfo) { return false; }
        public bool SetChannel(IChannel pChannel) { return false; }

        // ITuner3.
        ParamObject m_Channel;
        public object GetChannel3() { return m_Channel; }
        public void SetChannel3(object Channel)
        {
            var ch = Channel as IGetSetParamDisp;
            if (ch == null) throw new ArgumentException("no channel");
            int freq = 0, sid = 0, type = -1;
            ch.GetLongParam((int)_ChannelProperty.TUNING_FREQ, ref freq);
            ch.GetLongParam((int)_ChannelProperty.SERVICE_ID, ref sid);
            ch.GetLongParam((int)_ChannelProperty.CHN_TUNER_TYPE, ref type);
            Tune(Channel, freq, sid);
        }
        void Tune(object channel, int freq, int sid)
        {
            Fire(s => s.OnChannelChangeBegin3(channel));
            Service svc = Service.All.FirstOrDefault(s => s.TunerType == Type && s.Frequency == freq && (s.ServiceId == sid || sid == 0));
            if (svc == null && (Bands == null || ((Bands)Bands).get_ItemByFrequency(freq) == null))
            {
                Fire(s => s.OnChannelChangeFailed3(channel));
                throw new ArgumentException("frequency out of the tuner's range");
            }
            m_Channel = svc != null ? svc.ToChannel() : channel as ParamObject;
            Fire(s => s.OnTuned3(m_Channel));
            Fire(s => s.OnChannelChangeEnd3(m_Channel));
        }
        public void StartScan3(int start, int end, tagTuningStrategy Strategy, IChannelList3 channellist)
        {
            m_StopScan = false;
            new Thread(() =>
            {
                var info = new ScanInfo { StartPos = start, EndPos = end, State = tagScanState.ssRunning };
                Fire(s => s.OnChannelScanBegin3());
                for (int pos = start; pos <= end && !m_StopScan; pos++)
                {
                    var band = (Band)Bands[pos];
                    info.CurrentPos = pos; info.Description = band.Name;
                    Fire(s => s.OnScanInfoUpdate3(info));
                    foreach (var svc in Service.All.Where(s => s.TunerType == Type && s.Frequency == band.MidFrequency))
                    {
                        var ch = svc.ToChannel();
                        if (channellist != null) channellist.Add(ch);
                        Fire(s => s.OnChannelFound3(ch));
                    }
                }
                info.State = tagScanState.ssIdle;
                Fire(s => s.OnChannelScanEnd3());
            }) { IsBackground = true }.Start();
        }
        public void StopScan3() { m_StopScan = true; }

        void Fire(Action<ITunerEvents3> a) { ITunerEvents3[] sinks; lock (m_Sinks) sinks = m_Sinks.ToArray(); foreach (var s in sinks) a(s); }

        // IAntennaConfig4: one RF connector.
        readonly ParamObject m_Connector;
        public IStrObjMap AntennaConnectors { get { return this; } }
        public string DefaultConnector { get { return "UHF/VHF"; } }
        public string CurrentConnector { get { return "UHF/VHF"; } }
        public void SetCurrentConnector(string connector) { }
        object IStrObjMap.this[object i] { get { return m_Connector; } }
        int IStrObjMap.Count { get { return 1; } }
        IEnumerator IEnumerable.GetEnumerator() { yield return m_Connector; }
        IEnumerator IStrObjMap.GetEnumerator() { yield return m_Connector; }

        // One connection point, for ITunerEvents3.
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { ppEnum = null; }
        /// <summary>
        /// Any interface id gets this same point, including ids other than ITunerEvents3's. A COM
        /// connection point container instead reports CONNECT_E_NOCONNECTION for an id it does not
        /// support.
        /// </summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { ppCP = this; }
        public void GetConnectionInterface(out Guid pIID) { pIID = typeof(ITunerEvents3).GUID; }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }
        /// <summary>
        /// The sink is cast straight to ITunerEvents3, so a sink without that interface throws
        /// InvalidCastException, where COM's Advise reports CONNECT_E_CANNOTCONNECT. The cookie is
        /// the sink's 1-based place in the list: the third sink advised gets 3.
        /// </summary>
        public void Advise(object pUnkSink, out uint pdwCookie) { lock (m_Sinks) { m_Sinks.Add((ITunerEvents3)pUnkSink); pdwCookie = (uint)m_Sinks.Count; } }
        /// <summary>
        /// An out-of-range cookie is ignored, and so is a cookie unadvised a second time, where
        /// COM's Unadvise reports CONNECT_E_NOCONNECTION. A known cookie's slot is overwritten with
        /// a NoSink rather than removed, so the list never shrinks and later cookies keep their
        /// places. For example, after sinks 1, 2 and 3 are advised and 2 is unadvised, cookie 3
        /// still names the third sink and Fire calls the NoSink harmlessly.
        /// </summary>
        public void Unadvise(uint dwCookie) { lock (m_Sinks) if (dwCookie >= 1 && dwCookie <= m_Sinks.Count) m_Sinks[(int)dwCookie - 1] = new NoSink(); }
        public void EnumConnections(out IEnumConnections ppEnum) { ppEnum = null; }
        class NoSink : ITunerEvents3
        {
            public void OnChannelChangeBegin3(object c) { } public void OnChannelChangeEnd3(object c) { } public void OnChannelScanBegin3() { }
            public void OnChannelScanEnd3() { } public void OnChannelFound3(object c) { } public void OnScanInfoUpdate3(IScanInfo i) { }
            public void OnTuned3(object t) { } public void OnChannelChangeFailed3(object c) { } public void OnTuneFailed3(object c) { }
        }
    }

    public class Extension : IExtension
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    // A source of the device (one tuner chain: its inputs are used one at a time), made with the inputs first..first+count-1
    // of DVB-T, analog TV, FM radio, composite and S-Video. Each source object handed out remembers its current input: the
    // one last enumerated (the PvrManager picks an object's input by enumerating the inputs and stopping at it; no caller
    // selects one otherwise).
    public class DeviceSource : Controller, IDeviceSource, IInputs, IExtensions
    {
        public readonly List<Input> All = new List<Input>();
        readonly Extension[] m_Extensions;
        public DeviceSource(DeviceSource device) : base(device.Name, new Parameters("Video.Width", 720, "Video.Height", 576, "Video.FrameRate", 25000))
        {
            All = device.All; m_Extensions = device.m_Extensions; CurrentInput = All[0];
        }
        public DeviceSource(string name, int first, int count) : base(name, null)
        {
            var uhf = Enumerable.Range(21, 49).Select(c => new Band { Id = c - 20, Name = "K" + c, MidFrequency = 306000 + 8000 * c, Width = 8000 }).ToList();
            var vhf = Enumerable.Range(5, 8).Select(c => new Band { Id = c - 4, Name = "E" + c, MidFrequency = 140250 + 7000 * c, Width = 7000 })
                .Concat(uhf.Select(b => new Band { Id = b.Id + 8, Name = b.Name, MidFrequency = b.MidFrequency - 2750, Width = 8000 })).ToList();
            var fm = Enumerable.Range(0, 206).Select(i => new Band { Id = i + 1, Name = (87.5 + i / 10.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), MidFrequency = 87500 + 100 * i, Width = 100 }).ToList();
            All.AddRange(new[] { new Input("DVBTTuner", _TunerType.tunerDvbT, uhf), new Input("AnalogTvTuner", _TunerType.tunerAnalogTv, vhf),
                new Input("FMRadioTuner", _TunerType.tunerAnalogRadio, fm), new Input("Composite Input", _TunerType.tunerAnalogTv, null),
                new Input("SVideo Input", _TunerType.tunerAnalogTv, null) }.Skip(first).Take(count));
            CurrentInput = All[0];
            m_Extensions = new[] { new Extension { Name = "EpgDecoder", Value = new EpgDecoder() }, new Extension { Name = "VbiDecoder", Value = new VbiDecoder() } };
        }
        public IInputs Inputs { get { return this; } }
        public IInput CurrentInput { get; private set; }
        public bool SetInput(IInput pInput) { CurrentInput = pInput; return true; }
        IInput IInputs.this[object i] { get { return i is string ? All.FirstOrDefault(x => x.Name == (string)i) : All[Convert.ToInt32(i) - 1]; } }
        int IInputs.Count { get { return All.Count; } }
        IEnumerator IEnumerable.GetEnumerator() { return ((IInputs)this).GetEnumerator(); }
        IEnumerator IInputs.GetEnumerator() { foreach (var i in All) { CurrentInput = i; yield return i; } }
        public override IExtensions Extensions { get { return this; } }
        IExtension IExtensions.this[object i] { get { return i is string ? m_Extensions.FirstOrDefault(e => e.Name == (string)i) : m_Extensions[Convert.ToInt32(i) - 1]; } }
        int IExtensions.Count { get { return m_Extensions.Length; } }
        IEnumerator IExtensions.GetEnumerator() { return m_Extensions.GetEnumerator(); }
    }

    public class Capturer : ICapturer3, ICompressors
    {
        readonly Controller m_Compressor = new Controller("MPEG Encoder", new Parameters("Video.Type", 1, "Video.GopSize", 12, "Video.IPDistance", 3));
        public int Refs;
        public Capturer(ISource src) { Source = src; Buffer = new Controller("Buffer", new Parameters("Directory", Path.GetTempPath(), "Size", 1 << 19, "MaxDuration", 3600000)); }
        public void GetCompressorEnumerator(out ICompressors ppCompressors) { ppCompressors = this; }
        public ISource Source { get; private set; }
        public ICompressor Compressor { get; set; }
        public IBuffer Buffer { get; private set; }
        public void Lock() { Monitor.Enter(this); }
        public void Unlock() { Monitor.Exit(this); }
        public tagCapturerState State { get; set; } = tagCapturerState.capturerCreated;
        ICompressor ICompressors.this[object i] { get { return m_Compressor; } }
        int ICompressors.Count { get { return 1; } }
        public IEnumerator GetEnumerator() { yield return m_Compressor; }
    }

    // The device enumerator: one device, whose DVB-T and analog tuners run at the same time, so they are two sources, named
    // as the server names the sources of one device ("name", "name.1"); capturers are shared per source and counted.
    public class TunerDevice : IPvrDeviceEnumerator, ISources
    {
        public static readonly TunerDevice Global = new TunerDevice();
        readonly DeviceSource[] m_Sources = { new DeviceSource("WELTETIX 282e", 0, 1), new DeviceSource("WELTETIX 282e.1", 1, 4) };
        readonly Dictionary<ISource, Capturer> m_Capturers = new Dictionary<ISource, Capturer>();
        readonly HashSet<int> m_Clients = new HashSet<int>();
        public ISources Sources { get { return this; } }
        ISource ISources.this[object i]
        {
            get { var s = i is string ? m_Sources.FirstOrDefault(x => x.Name == (string)i) : m_Sources.ElementAtOrDefault(Convert.ToInt32(i) - 1); return s == null ? null : new DeviceSource(s); }
        }
        int ISources.Count { get { return m_Sources.Length; } }
        public IEnumerator GetEnumerator() { return m_Sources.Select(s => new DeviceSource(s)).GetEnumerator(); }
        public void CreateCapturer(ISource pSource, out ICapturer3 ppCapturer)
        {
            lock (m_Capturers)
            {
                Capturer c;
                if (!m_Capturers.TryGetValue(pSource, out c)) m_Capturers[pSource] = c = new Capturer(pSource);
                c.Refs++;
                ppCapturer = c;
            }
        }
        public void ReleaseCapturer(ISource pSource) { lock (m_Capturers) { Capturer c; if (m_Capturers.TryGetValue(pSource, out c) && --c.Refs <= 0) m_Capturers.Remove(pSource); } }
        internal Capturer CapturerOf(ISource src) { lock (m_Capturers) { Capturer c; return src != null && m_Capturers.TryGetValue(src, out c) ? c : null; } }
        public void RegisterClient(int Pid) { lock (m_Clients) m_Clients.Add(Pid); }
        public void UnregisterClient() { lock (m_Clients) m_Clients.Remove(System.Diagnostics.Process.GetCurrentProcess().Id); }
    }

    // The "EpgDecoder" extension is EpgDecoder.cs.

    // The "VbiDecoder" extension: a teletext cache per channel, fed by whoever has packets (TeletextCache.AddPacket).
    public class VbiDecoder : PcleVbiDecoderLib.IVbiDecoder
    {
        readonly Dictionary<string, PcleVbiDecoderLib.TeletextCache> m_Caches = new Dictionary<string, PcleVbiDecoderLib.TeletextCache>();
        public bool Running { get; private set; }
        public void Start() { Running = true; }
        public void Stop() { Running = false; }
        public object GetTeletextCache(object source, object channel)
        {
            string name = null;
            (channel as IGetSetParamDisp)?.GetStringParam((int)_ChannelProperty.CHN_NAME, ref name);
            lock (m_Caches)
            {
                PcleVbiDecoderLib.TeletextCache c;
                if (!m_Caches.TryGetValue(name ?? "", out c)) m_Caches[name ?? ""] = c = Received(name);
                return c;
            }
        }

        // The cache of a service with a teletext stream holds the pages TunerTeletext.txt (beside this assembly) gives for it,
        // added as packets: 2 address bytes (Hamming 8/4) and 40 bytes (header and links Hamming 8/4, text odd parity).
        static PcleVbiDecoderLib.TeletextCache Received(string name)
        {
            var cache = new PcleVbiDecoderLib.TeletextCache();
            if (!Service.All.Any(s => s.Name == name && ("," + s.Streams).Contains(",15:"))) return cache;
            foreach (var f in Service.Rows("TunerTeletext.txt", 5).Where(f => f.Length == 5 && f[0] == name))
            {
                int page = Convert.ToInt32(f[1], 16), option = int.Parse(f[2]), row = int.Parse(f[3]);
                string text = System.Text.RegularExpressions.Regex.Unescape(f[4]);
                IEnumerable<byte> data = row == 0 ? new[] { page & 15, page >> 4 & 15, 0, 0, 0, 0, 0, (option >> 2 & 1) << 1 | (option >> 1 & 1) << 2 | (option & 1) << 3 }.Select(Ham)
                    .Concat(text.PadRight(32).Take(32).Select(Odd)) : row == 27 ? new[] { Ham(0) }.Concat(text.Split(',').Select(l => Convert.ToInt32(l, 16))
                    .SelectMany(l => new[] { l & 15, l >> 4 & 15, 15, 7 | ((page ^ l) >> 8 & 1) << 3, 15, 3 | ((page ^ l) >> 9 & 3) << 2 }.Select(Ham))) : text.PadRight(40).Take(40).Select(Odd);
                cache.AddPacket(new[] { Ham(page >> 8 & 7 | (row & 1) << 3), Ham(row >> 1) }.Concat(data).Concat(new byte[40]).Take(42).ToArray());
            }
            return cache;
        }
        static byte Ham(int d)
        {
            int d1 = d & 1, d2 = d >> 1 & 1, d3 = d >> 2 & 1, d4 = d >> 3 & 1, p1 = 1 ^ d1 ^ d3 ^ d4, p2 = 1 ^ d1 ^ d2 ^ d4, p3 = 1 ^ d1 ^ d2 ^ d3;
            return (byte)(p1 | d1 << 1 | p2 << 2 | d2 << 3 | p3 << 4 | d3 << 5 | (1 ^ p1 ^ d1 ^ p2 ^ d2 ^ p3 ^ d3 ^ d4) << 6 | d4 << 7);
        }
        static byte Odd(char c) { int n = 0; for (int i = 0; i < 7; i++) n += c >> i & 1; return (byte)(c & 0x7f | (n % 2 == 0 ? 0x80 : 0)); }
    }

    // The PVR of one manager object: a mode on a source; runs, pauses and stops, and records into the mode's file.
    public partial class Pvr3Class
    {
        readonly PvrModes m_Modes = new PvrModes();
        readonly Controller m_Timeshift = new Controller("Timeshift");
        System.Diagnostics.Process m_Writer;   // ffmpeg, while recording
        Thread m_Copy;   // its output into the file: ffmpeg ends when this process does
        public virtual void GetDeviceEnumerator(out IPvrDeviceEnumerator ppDevEnum) { ppDevEnum = TunerDevice.Global; }
        public virtual void GetModeEnumerator(out IPvrModes ppPvrModes) { ppPvrModes = m_Modes; }
        public virtual IPvrMode Mode { get; set; }
        public virtual ISource Source { get; set; }
        public virtual ICapturer3 Capturer { get { return TunerDevice.Global.CapturerOf(Source); } }
        public virtual ITimeshiftControl3 TimeshiftControl { get { return Mode != null && Mode.Id.StartsWith("preview") ? new Timeshift(this) : null; } }
        internal int TimeshiftPos = -1, TimeshiftStart = Environment.TickCount;   // -1: at the live position
        internal bool TimeshiftEnabled;

        public virtual void Run()
        {
            if (Mode == null || Source == null) throw new InvalidOperationException("no mode or source");
            var cap = Capturer as Capturer;
            if (cap != null) cap.State = tagCapturerState.capturerRunning;
            var input = ((IDeviceSource)Source).CurrentInput as Input;
            var channel = input?.GetChannel3() as ParamObject;
            var streams = channel?[(int)_ChannelProperty.STREAM_COLLECTION] as MediaStreams;
            if (streams != null)   // the decoder takes the first video and the first audio stream
                ((Controller)Mode.Codec)[0] = new MediaStreams(streams.Cast<ParamObject>().GroupBy(s => s.Long((int)_MediaStreamProperty.propMediaStreamType) < 13 || s.Long((int)_MediaStreamProperty.propMediaStreamType) == 21).Select(g => (object)g.First()));
            string file = (Mode.Destination as IFileDestination)?.File;
            if (Mode.Id.StartsWith("record.") && !string.IsNullOrEmpty(file) && m_Writer == null)
            {
                // Debian's ffmpeg records in real time: a test picture (none for radio) and a tone, coded as the service's first
                // video and audio streams, a TS with the service's PIDs for "record.mpeg.ts", MPEG audio for "record.mpa", else MPEG-PS.
                var st = streams?.Cast<ParamObject>().ToList() ?? new List<ParamObject>();
                ParamObject video = st.FirstOrDefault(s => s.Long((int)_MediaStreamProperty.propMediaStreamType) >= 10 && s.Long((int)_MediaStreamProperty.propMediaStreamType) <= 12 || s.Long((int)_MediaStreamProperty.propMediaStreamType) == 21), audio = st.FirstOrDefault(s => s.Long((int)_MediaStreamProperty.propMediaStreamType) == 13 || s.Long((int)_MediaStreamProperty.propMediaStreamType) == 14);
                string mux = Mode.Id == "record.mpeg.ts" ? "mpegts" : Mode.Id == "record.mpa" ? "mp2" : "vob";
                bool pictures = mux != "mp2" && (st.Count > 0 ? video != null : input?.Type != (int)_TunerType.tunerAnalogRadio);
                string args = "-v error -y" + (pictures ? " -re -f lavfi -i testsrc=size=720x576:rate=25" : "") + " -re -f lavfi -i sine=sample_rate=48000 -ac 2" +
                    (pictures ? video?.Long((int)_MediaStreamProperty.propMediaStreamType) == 12 ? " -c:v libx264 -preset ultrafast -pix_fmt yuv420p" : " -c:v mpeg2video" : "") +
                    (audio?.Long((int)_MediaStreamProperty.propMediaStreamType) == 14 && mux != "mp2" ? " -c:a ac3" : " -c:a mp2");
                if (mux == "mpegts" && channel?.Long((int)_ChannelProperty.SERVICE_ID) > 0)   // a DVB service
                    args += string.Format(" -mpegts_service_id {0} -mpegts_pmt_start_pid {1} -metadata \"service_name={2}\"", channel.Long((int)_ChannelProperty.SERVICE_ID),
                        channel.Long((int)_ChannelProperty.PMT_ID), channel[(int)_ChannelProperty.CHN_NAME]) + string.Concat(new[] { pictures ? video : null, audio }.Where(s => s != null).Select((s, i) => string.Format(" -streamid {0}:{1}", i, s.Long((int)_MediaStreamProperty.propMediaStreamPid))));
                var p = m_Writer = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffmpeg", args + " -f " + mux + " -") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                var f = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read);
                (m_Copy = new Thread(() => { using (f) { var b = new byte[65536]; for (int n; (n = p.StandardOutput.BaseStream.Read(b, 0, b.Length)) > 0; ) { f.Write(b, 0, n); f.Flush(); } } }) { IsBackground = true }).Start();
            }
            if (file != null && file.StartsWith("TCP:") && m_Sink == null)
            {
                string[] a = file.Split(':');
                var sink = m_Sink = new TcpListener(IPAddress.Parse(a[1]), int.Parse(a[2]));
                sink.Start();
                new Thread(() => { try { for (;;) Send(sink.AcceptTcpClient()); } catch (SocketException) { } catch (ObjectDisposedException) { } }) { IsBackground = true }.Start();
            }
            OnRun?.Invoke();
        }
        TcpListener m_Sink;
        static void Send(TcpClient client)
        {
            new Thread(() =>
            {
                var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffmpeg", "-nostdin -v error -readrate 4 -f lavfi -i testsrc=size=320x240:rate=25 -f lavfi -i sine " +
                    "-c:v mpeg2video -c:a mp2 -f mpegts -") { UseShellExecute = false, RedirectStandardOutput = true });
                try
                {
                    using (client)
                    using (Stream s = client.GetStream())
                    {
                        var request = new StreamReader(s);
                        while (!string.IsNullOrEmpty(request.ReadLine())) { }
                        byte[] header = System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: video/mp2t\r\n\r\n");
                        s.Write(header, 0, header.Length);
                        p.StandardOutput.BaseStream.CopyTo(s);
                    }
                }
                catch (IOException) { }
                finally { try { p.Kill(); } catch (Exception) { } p.Dispose(); }  // the reader has gone
            }) { IsBackground = true }.Start();
        }
        public virtual void Pause() { OnPause?.Invoke(); }
        public virtual void Stop()
        {
            var w = m_Writer;
            m_Writer = null;
            if (w != null)   // "q" ends ffmpeg's recording with a whole file
            {
                try { w.StandardInput.Write('q'); w.StandardInput.Flush(); } catch (IOException) { }
                if (!w.WaitForExit(5000)) w.Kill();
                m_Copy.Join();
                w.Dispose();
            }
            m_Sink?.Stop(); m_Sink = null;
            var cap = Capturer as Capturer;
            if (cap != null) cap.State = tagCapturerState.capturerStopped;
            OnStop?.Invoke();
        }

        class Timeshift : ITimeshiftControl3
        {
            readonly Pvr3Class p;
            public Timeshift(Pvr3Class pvr) { p = pvr; }
            public int LivePos { get { return p.TimeshiftEnabled ? (Environment.TickCount - p.TimeshiftStart) / 1000 : 0; } }
            public int MinPos { get { return 0; } }
            public int CurrentPos { get { return p.TimeshiftPos < 0 ? LivePos : Math.Min(p.TimeshiftPos, LivePos); } set { p.TimeshiftPos = Math.Max(0, value); } }
            public bool Enabled { get { return p.TimeshiftEnabled; } set { if (value && !p.TimeshiftEnabled) p.TimeshiftStart = Environment.TickCount; p.TimeshiftEnabled = value; } }
        }
    }
}
