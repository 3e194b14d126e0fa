/*
 * Wraps a PVR preview pipeline as a channel player. Most public members queue command objects
 * through AddCommand, or AddCommandSync for reads, and the private __ handlers then run against
 * the device, mostly under DeviceAutoLock. The central step is __SetPreviewMode. It picks a
 * preview format from the current input's tuner and stream type, switches the Pvr to the matching
 * named mode, re-applies cached picture settings through PvrParam, configures the renderer and
 * codec, and restores the previous run state. Channel switches and timeshift toggles both go
 * through it. PvrParam and its command classes cache video parameters between modes, and
 * PvrObject<T> is a dictionary-backed parameter store.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using Interop.TaldeVel;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;
using WELTETIX.QUASL;
using WELTETIX.TV.Helper;
using CODEC.VRBox;
using CODEC.PVRBox.VMRControl;

namespace WELTETIX.TV.PvrManager
{
    /// <summary>
    /// Volume, mute, the timeshift flag, the preview format, the resolution and the cached video
    /// parameters live here rather than on the device, so OnRun and __SetPreviewMode can push them
    /// back after each start or mode switch.
    /// </summary>
    internal class Player : PvrChannelObj, IPlayer
    {
        #region Declaration
        /// <summary>
        /// Key under which the preview Pvr is registered in PvrControl.Pvrs. It is also the mode
        /// name mapped to PreviewFormat.Exclusive.
        /// </summary>
        private const string m_PreviewName = "preview";

        private IPvrControl3 m_PvrControl;
        public IPvrControl3 PvrControl
        {
            get { return m_PvrControl; }
            // Moves the registration: the preview Pvr is removed from the old control and added to
            // the new one, so it sits in at most one control's Pvrs through this setter. With no
            // Pvr yet, only the field changes, and OnPrepare adds the Pvr later.
            set
            {
                if ((Pvr != null) && (m_PvrControl != null))
                    m_PvrControl.Pvrs.Remove(m_PreviewName);
                m_PvrControl = value;
                if ((Pvr != null) && (m_PvrControl != null))
                    m_PvrControl.Pvrs.Add(m_PreviewName, (Pvr3)Pvr);
            }
        }

        /// <summary>
        /// Shared by the command handlers, OnRun and OnStop, and OnStop resets it to false.
        /// </summary>
        private bool m_bTimeshiftMode = false;

        public IAsyncResult SetTimeshiftMode(bool bEnable, WELTETIX.Misc.Util.EventHandlerT<object, object> finished)
        {
            // Queued, so the switch happens only when the command runs; finished is handed to
            // AddCommand along with it.
            return AddCommand(new Cmd<bool>(this, __SetTimeshiftMode, bEnable), finished);
        }

        private object __SetTimeshiftMode(bool b)
        {
            PTrace.D1("mode == {0}", b);
            using (DeviceAutoLock)
            {
                // Asking for the mode already in effect returns S_OK without touching the device.
                if (b == m_bTimeshiftMode)
                    return Result.S_OK;
                m_bTimeshiftMode = b;

                var timeshift_control = TimeshiftControl;
                if (timeshift_control == null)
                    return Result.Pvr_TimeshiftControlUnavailable;

                // Need change preview mode first, otherwise, the "TimeshiftControl.Enabled" will not effect.
                __SetPreviewMode(b, false);

                // __SetPreviewMode has already stored the flag, forced to false in Network
                // renderer mode; this line sets it to b again together with Enabled.
                TimeshiftControl.Enabled = m_bTimeshiftMode = b;
            }
            return Result.S_OK;
        }

        /// <summary>
        /// Null whenever no Pvr exists, so callers check it before use.
        /// </summary>
        private ITimeshiftControl3 TimeshiftControl
        {
            get
            {
                IPvr3 pvr = Pvr;
                return (pvr != null) ? pvr.TimeshiftControl : null;
            }
        }

        public bool IsTimeshiftMode { get { return m_bTimeshiftMode; } }

        /// <summary>
        /// Reads block until the queued command returns its value. Writes are queued with the
        /// Replace filter and truncate the long position to int before it reaches the timeshift
        /// control.
        /// </summary>
        public long CurrentPosition
        {
            get { return (long)AddCommandSync(new Cmd(this, __GetCurrentPosition)); }
            set { AddCommand(new Cmd<int>(this, __SetCurrentPosition, (int)value, Misc.Util.CommandQueue.Filter.Replace)); }
        }

        public long MinPosition
        {
            get { return (long)AddCommandSync(new Cmd(this, __GetMinPosition)); }
        }

        public long MaxPosition
        {
            get { return (long)AddCommandSync(new Cmd(this, __GetMaxPosition)); }
        }

        /// <summary>
        /// The -1L literal keeps the fallback a long, so the (long) cast in the getter can unbox
        /// it.
        /// </summary>
        private object __GetCurrentPosition()
        {
            using (DeviceAutoLock)
            {
                var timeshift_control = TimeshiftControl;
                return (timeshift_control != null)
                        ? timeshift_control.CurrentPos : -1L;
            }
        }

        private object __SetCurrentPosition(int value)
        {
            using (DeviceAutoLock)
            {
                var timeshift_control = TimeshiftControl;
                if (timeshift_control != null)
                    timeshift_control.CurrentPos = value;
            }
            return null;
        }

        private object __GetMinPosition()
        {
            using (DeviceAutoLock)
            {
                var timeshift_control = TimeshiftControl;
                return (timeshift_control != null)
                        ? timeshift_control.MinPos : -1L;
            }
        }

        /// <summary>
        /// The upper bound offered to callers is the timeshift control's live position, or -1
        /// without timeshift.
        /// </summary>
        private object __GetMaxPosition()
        {
            using (DeviceAutoLock)
            {
                var timeshift_control = TimeshiftControl;
                return (timeshift_control != null)
                        ? timeshift_control.LivePos : -1L;
            }
        }

        /// <summary>
        /// The getter returns this cache, so a read right after a set still sees the old value
        /// until the queued __SetVolume has run.
        /// </summary>
        private int m_Volume;
        public int Volume
        {
            get { return m_Volume; }
            set { AddCommand(new Cmd<int>(this, __SetVolume, value)); }
        }

        /// <summary>
        /// Runs without DeviceAutoLock, and an equal value skips the device call. OnRun re-applies
        /// the cached value, so a volume set while no audio destination exists still takes effect
        /// on the next run.
        /// </summary>
        private object __SetVolume(int value)
        {
            if (m_Volume != value)
            {
                m_Volume = value;
                IAudioDestination ad = AudioDestination;
                if (ad != null)
                    ad.Volume = value;
            }
            return null;
        }

        private bool m_bMuted;
        public bool IsMuted
        {
            get { return m_bMuted; }
            set { AddCommand(new Cmd<bool>(this, __SetMute, value)); }
        }

        /// <summary>
        /// Same pattern as __SetVolume: the cache is updated first, and OnRun re-applies it.
        /// </summary>
        private object __SetMute(bool value)
        {
            if (m_bMuted != value)
            {
                m_bMuted = value;
                IAudioDestination ad = AudioDestination;
                if (ad != null)
                    ad.Mute = value;
            }
            return null;
        }

        public int SignalStrength { get { return (int)AddCommandSync(new Cmd(this, __GetSignalStrength)); } }

        /// <summary>
        /// Returns 0 when there is no source or the current input is not a DVB tuner. A negative
        /// tuner reading is replaced by Random.Next(80, 100), whose upper bound is exclusive,
        /// giving a value from 80 to 99.
        /// </summary>
        private object __GetSignalStrength()
        {
            IDeviceSource ds = Source;
            if (ds == null)
                return 0;
            IDVBTuner tuner = ds.CurrentInput as IDVBTuner;
            if (tuner == null)
                return 0;
            int value = tuner.SignalStrength;
            return (value >= 0)
                   ? value
                   : (new Random()).Next(80, 100);
        }

        public int SignalQuality { get { return (int)AddCommandSync(new Cmd(this, __GetSignalQuality)); } }
        public int TransportStreamQuality { get { return (int)AddCommandSync(new Cmd(this, __GetTransportStreamQuality)); } }

        /// <summary>
        /// Same fallbacks as __GetSignalStrength, with a negative reading replaced by a value from
        /// 70 to 89.
        /// </summary>
        private object __GetSignalQuality()
        {
            IDeviceSource ds = Source;
            if (ds == null)
                return 0;
            IDVBTuner tuner = ds.CurrentInput as IDVBTuner;
            if (tuner == null)
                return 0;
            int value = tuner.SignalQuality;
            return (value >= 0)
                   ? value
                   : (new Random()).Next(70, 90);
        }

        /// <summary>
        /// A negative reading becomes a value from 69 to 91, because the upper bound of Next is
        /// exclusive.
        /// </summary>
        private object __GetTransportStreamQuality()
        {
            IDeviceSource ds = Source;
            if (ds == null)
                return 0;
            IDVBTuner tuner = ds.CurrentInput as IDVBTuner;
            if (tuner == null)
                return 0;
            int value = tuner.TransportStreamQuality;
            return (value >= 0)
                   ? value
                   : (new Random()).Next(69, 92);
        }

        /// <summary>
        /// Each video setting keeps its last value in a PvrParam, so __SetPreviewMode can write it
        /// into the destination of whichever mode it switches to.
        /// </summary>
        private PvrParam<int> m_Brightness = new PvrParam<int>("Video.Brightness");
        public int Brightness
        {
            get { return this.GetPvrParam<int>(m_Brightness, Destination); }
            set { this.SetPvrParam(m_Brightness, Destination, value); }
        }

        private PvrParam<int> m_Contrast = new PvrParam<int>("Video.Contrast");
        public int Contrast
        {
            get { return this.GetPvrParam<int>(m_Contrast, Destination); }
            set { this.SetPvrParam(m_Contrast, Destination, value); }
        }
        private PvrParam<int> m_Saturation = new PvrParam<int>("Video.Saturation");
        public int Saturation
        {
            get { return this.GetPvrParam<int>(m_Saturation, Destination); }
            set { this.SetPvrParam(m_Saturation, Destination, value); }
        }
        private PvrParam<int> m_Hue = new PvrParam<int>("Video.Hue");
        public int Hue
        {
            get { return this.GetPvrParam<int>(m_Hue, Destination); }
            set { this.SetPvrParam(m_Hue, Destination, value); }
        }

        /// <summary>
        /// The rectangles are stored as invariant strings converted through PvrUtil.RectConv.
        /// ZoomRect starts as "0,0,0,0" and AspectRatio as empty, while the others start null.
        /// </summary>
        private PvrParam<string> m_VideoRect = new PvrParam<string>("Video.VideoRect");
        private PvrParam<string> m_DestRect = new PvrParam<string>("Video.DestRect");
        private PvrParam<string> m_ZoomRect = new PvrParam<string>("Video.ZoomRect", "0,0,0,0");
        private PvrParam<string> m_AspectRatio = new PvrParam<string>("Video.AspectRatio", string.Empty);

        /// <summary>
        /// A null or empty VideoRect yields Size.Empty. Otherwise only the width and height of the
        /// converted Rectangle are returned, and its position is dropped.
        /// </summary>
        private object __GetSize()
        {
            string strSrcRect = m_VideoRect.Get(Destination);
            return string.IsNullOrEmpty(strSrcRect)
                ? Size.Empty
                : ((Rectangle)PvrUtil.RectConv.ConvertFromInvariantString(strSrcRect)).Size;
        }

        /// <summary>
        /// Both an empty string and a string that Fraction.TryParse rejects give Fraction.Empty. A
        /// parsed ratio is returned as its Reduce() result.
        /// </summary>
        private object __GetAspectRatio()
        {
            string aspect_ratio = m_AspectRatio.Get(Destination);
            if (string.IsNullOrEmpty(aspect_ratio))
                return Fraction.Empty;
            Fraction ratio;
            return (Fraction.TryParse(aspect_ratio, out ratio))
                 ? ratio.Reduce()
                 : Fraction.Empty;
        }

        public System.Drawing.Size Size { get { return (System.Drawing.Size)AddCommandSync(new Cmd(this, __GetSize)); } }
        public Fraction AspectRatio { get { return (Fraction)AddCommandSync(new Cmd(this, __GetAspectRatio)); } }

        /// <summary>
        /// Unlike Size and AspectRatio, these go through GetPvrParam/SetPvrParam and convert
        /// between Rectangle and the stored string in both directions.
        /// </summary>
        public System.Drawing.Rectangle ZoomRect
        {
            get { return (System.Drawing.Rectangle)PvrUtil.RectConv.ConvertFromInvariantString(this.GetPvrParam<string>(m_ZoomRect, Destination)); }
            set { this.SetPvrParam(m_ZoomRect, Destination, PvrUtil.RectConv.ConvertToInvariantString(value)); }
        }

        public System.Drawing.Rectangle DestRect
        {
            get { return (System.Drawing.Rectangle)PvrUtil.RectConv.ConvertFromInvariantString(this.GetPvrParam<string>(m_DestRect, Destination)); }
            set { this.SetPvrParam(m_DestRect, Destination, PvrUtil.RectConv.ConvertToInvariantString(value)); }
        }

        private DVResolution m_Resolution = DVResolution.Auto;
        public DVResolution Resolution
        {
            get { return m_Resolution; }
            set { AddCommand(new Cmd<DVResolution>(this, __SetResolution, value)); }
        }

        /// <summary>
        /// The value is always cached. Only a DVB tuner with a Pvr gets it in the codec right away,
        /// and __SetPreviewMode pushes it again on each DVB mode switch.
        /// </summary>
        private object __SetResolution(DVResolution value)
        {
            m_Resolution = value;
            if (TunerHelper.IsDvb(TunerType) && (Pvr != null))
            {
                var gsp = Pvr.Mode.Codec as IGetSetParamDisp;
                gsp.SetLongParam((int)VideoParameter.Video_Standard, (int)m_Resolution);
            }
            return null;
        }

        private PvrParam<string> m_Interlacing = new PvrParam<string>("Video.Interlacing");
        public Interlace Interlacing
        {
            // Reads the controller directly through PvrParam.Get rather than GetPvrParam. An empty
            // value maps to default(Interlace), and any other string must name an Interlace member
            // or Enum.Parse throws.
            get { string s = m_Interlacing.Get(Destination); return string.IsNullOrEmpty(s) ? default(Interlace) : (Interlace)Enum.Parse(typeof(Interlace), s); }
            set { this.SetPvrParam(m_Interlacing, Destination, value.ToString()); }
        }

        private PvrParam<bool> m_LetterBox = new PvrParam<bool>("Video.LetterBox");
        public bool LetterBox
        {
            // Also read directly; with a null Destination the cached value comes back.
            get { return m_LetterBox.Get(Destination); }
            set { this.SetPvrParam(m_LetterBox, Destination, value); }
        }

        /// <summary>
        /// Both preferences are read only in __SetPreviewMode, so a change takes effect at the next
        /// preview mode switch.
        /// </summary>
        public bool PreferDXVA { set; get; }
        public bool PreferSPDIF { set; get; }

        /// <summary>
        /// Unknown before the first __SetPreviewMode and again after OnStop. Unknown has no entry
        /// in s_PreviewFormatMap.
        /// </summary>
        private PreviewFormat m_PreviewFormat = PreviewFormat.Unknown;
        public PreviewFormat PreviewFormat { get { return m_PreviewFormat; } }

        /// <summary>
        /// Read by __SetPreviewMode: Network forces MotionJpeg and turns timeshift off, and the
        /// other values choose renderer version and mode.
        /// </summary>
        public VideoRendererMode VideoRendererMode { set; get; }

        /// <summary>
        /// Needed in Network renderer mode, where a null path makes __SetPreviewMode fail with
        /// Pvr_MissingParameter.
        /// </summary>
        public string DestinationPath { set; get; }

        public System.Drawing.Bitmap Snapshot()
        {
            return (Bitmap)AddCommandSync(new Cmd(this, __Snapshot));
        }

        /// <summary>
        /// The width is the stream height times the aspect ratio; for example, a height of 576 at a
        /// ratio of 16/9 gives 1024. The renderer writes the frame into the GDI bitmap handle.
        /// Image.FromHbitmap builds the returned image from that handle, and DeleteObject then
        /// frees it. Any exception is traced and yields null.
        /// </summary>
        private object __Snapshot()
        {
            try
            {
                using (DeviceAutoLock)
                {
                    int height = ((Size)__GetSize()).Height;
                    int width = (int)(height * ((Fraction)__GetAspectRatio()).Ratio);
                    Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                    IntPtr hbitmap = bitmap.GetHbitmap();

                    var snapshot = new SnapshotClientClass();
                    IVMRControlMain main = Pvr.Mode.Destination as IVMRControlMain;
                    ((ISnapshot)snapshot).Take(main.ManagerID, (long)hbitmap, 0);

                    Image img = Image.FromHbitmap(hbitmap);
                    GDI32.DeleteObject(hbitmap);

                    return img;
                }
            }
            catch (Exception e)
            {
                PTrace.DERR(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Maps each preview format to the Pvr mode name that __SetPreviewMode selects. Every
        /// format GetPreviewFormat can return, plus MotionJpeg, has an entry.
        /// </summary>
        private static Dictionary<PreviewFormat, string> s_PreviewFormatMap = new Dictionary<PreviewFormat, string>();
        static Player()
        {
            s_PreviewFormatMap.Add(PreviewFormat.Exclusive, m_PreviewName);
            s_PreviewFormatMap.Add(PreviewFormat.MediaStream, "preview.mpeg2");
            s_PreviewFormatMap.Add(PreviewFormat.DigitalRadio, "preview.mpa");
            s_PreviewFormatMap.Add(PreviewFormat.DigitalTV, "preview.h264");
            s_PreviewFormatMap.Add(PreviewFormat.MotionJpeg, "network.native");
        }

        /// <summary>
        /// Analog tuners get DigitalRadio, or Exclusive when exclusive mode is asked for. Inputs
        /// that support a video standard get Exclusive unless timeshifting without exclusive mode,
        /// which gives MediaStream. DVB tuners are classified by the current channel's stream type.
        /// Anything else, including any exception, falls back to MediaStream.
        /// </summary>
        private PreviewFormat GetPreviewFormat(IInput input, bool bExclusiveMode, bool bTimeshiftMode)
        {
            try
            {
                _TunerType tt = PvrUtil.GetTunerType(input as IGetSetParamDisp);
                if (tt == _TunerType.TunerType_Analog)
                    return bExclusiveMode ? PreviewFormat.Exclusive : PreviewFormat.DigitalRadio;
                if (PvrUtil.SupportsVideoStandard(input))
                    return (bExclusiveMode || !bTimeshiftMode) ? PreviewFormat.Exclusive : PreviewFormat.MediaStream;
                var dvbt = input as IDVBTuner;
                if (dvbt != null)
                {
                    var tuner = dvbt as ITuner3;
                    if (tuner != null)
                    {
                        var param = tuner.GetChannel3() as IGetSetParamDisp;
                        if (param != null)
                        {
                            // Pre-set to radio, so a GetLongParam call that leaves st unchanged
                            // reports a radio channel.
                            int st = (int)ServiceType.Digital_Radio_Sound;
                            param.GetLongParam((int)ChannelParam.ChannelPar_StreamType, ref st);
                            // Stream types other than the three listed fall through to the
                            // MediaStream fallback.
                            switch ((ServiceType)st)
                            {
                                case ServiceType.Advanced_Codec_SD_Digital_Television:
                                case ServiceType.Advanced_Codec_HD_Digital_Television:
                                    return PreviewFormat.DigitalTV;
                                case ServiceType.Digital_Radio_Sound:
                                    return PreviewFormat.DigitalRadio;
                            }
                        }
                    }
                }
            }
            catch { }
            return PreviewFormat.MediaStream;
        }

        /// <summary>
        /// Returns early when the format is unchanged. Otherwise it suppresses state events, stops
        /// the player, switches Pvr.Mode to the mapped mode, and re-applies cached parameters. It
        /// then configures the file destination, renderer and DVB codec, and restores the earlier
        /// run state. Errors are turned into a Result instead of being thrown.
        /// </summary>
        private Result __SetPreviewMode(bool timeshiftMode, bool bChannelWasSwitched)
        {
            PreviewFormat oldFormat = m_PreviewFormat;
            var newFormat = GetPreviewFormat(Source.CurrentInput, false, timeshiftMode);
            if (VideoRendererMode == VideoRendererMode.Network)
            {
                newFormat = PreviewFormat.MotionJpeg;
                timeshiftMode = false;
            }
            // Example: when the old and new formats are both DigitalTV, a call from _SetChannel
            // (switched = true) still reconfigures, while a call from __SetTimeshiftMode returns
            // here.
            if ((newFormat == oldFormat) && ((newFormat != Misc.Media.PreviewFormat.DigitalTV) || !bChannelWasSwitched))
                return Result.S_OK;

            Result hr = Result.S_OK;
            // State events stay off while the player is stopped and restarted. They are switched
            // back on after the try/catch on both the success and failure paths.
            StateEventsEnabled = false;
            try
            {
                WorkState state = State;
                // An uninitialized player is not stopped here and is not started again below.
                if (state != WorkState.Uninitialized)
                    _Stop();

                // Assigned after _Stop because OnStop resets the format to Unknown.
                m_PreviewFormat = newFormat;
                IPvrMode mode = PvrUtil.GetModeByName(Pvr, s_PreviewFormatMap[m_PreviewFormat]);
                IParameters p = mode.Destination.Parameters;
                // Only parameters that were Set at least once are written, and they go into the
                // new mode's destination before Pvr.Mode switches to it.
                m_Brightness.InitialApply(p);
                m_Contrast.InitialApply(p);
                m_Saturation.InitialApply(p);
                m_Hue.InitialApply(p);
                m_ZoomRect.InitialApply(p);
                m_DestRect.InitialApply(p);
                m_Interlacing.InitialApply(p);
                m_LetterBox.InitialApply(p);
                Pvr.Mode = mode;

                // Network mode needs both a DestinationPath and a destination implementing
                // IFileDestination that accepts the path. Each failure throws a PvrMgrException,
                // whose Result the catch returns.
                if (VideoRendererMode == VideoRendererMode.Network)
                {
                    IFileDestination fd = mode.Destination as IFileDestination;
                    if (DestinationPath == null)
                    {
                        throw new PvrMgrException(Result.Pvr_MissingParameter, "PVR mode VideoRendererMode.Network need destination set.");
                    }
                    if (fd == null)
                    {
                        throw new PvrMgrException(Result.Pvr_ParameterNotSupported, "PVR mode does not support Destination name.");
                    }
                    else
                    {
                        if (!fd.SetFile(DestinationPath))
                            throw new PvrMgrException(Result.Pvr_ParameterNotSupported, string.Format("Set destination '{0}' failed.", DestinationPath));
                    }
                }

                // Renderer settings apply only when the destination exposes IVMRControlMain. The
                // Network case leaves the version and mode untouched.
                IVMRControlMain main = Pvr.Mode.Destination as IVMRControlMain;
                if (main != null)
                {
                    switch (VideoRendererMode)
                    {
                        case VideoRendererMode.VMR7Windowless:
                            main.VMRVersion = 7;
                            main.VMRMode = 1;
                            break;
                        case VideoRendererMode.VMR9Windowless:
                            main.VMRVersion = 9;
                            main.VMRMode = 1;
                            break;
                        case VideoRendererMode.VMR9Renderless:
                            main.VMRVersion = 9;
                            main.VMRMode = 2;
                            break;
                        case VideoRendererMode.EVR:
                            main.VMRVersion = 10;
                            main.VMRMode = 2;
                            break;
                        case VideoRendererMode.Network:
                            break;
                    }
                    if (TunerHelper.IsDvb(TunerType))
                    {
                        // A DVB tuner with PreferDXVA gets deinterlacing mode 0; every other case
                        // gets mode 1.
                        main.DeinterlacingMode = (PreferDXVA) ? 0 : 1;
                    }
                    else
                    {
                        main.DeinterlacingMode = 1;
                    }
                }

                // These codec settings reach only DVB tuners whose codec supports
                // IGetSetParamDisp, and they include the cached resolution.
                if (TunerHelper.IsDvb(TunerType))
                {
                    var gsp = Pvr.Mode.Codec as IGetSetParamDisp;
                    if (gsp != null)
                    {
                        gsp.SetLongParam((int)VideoParameter.Video_Hardware_Accelerated, PreferDXVA ? 1 : 0);
                        gsp.SetLongParam((int)VideoParameter.Video_Standard, (int)m_Resolution);
                        gsp.SetLongParam((int)AudioParameter.Audio_SPDIF_Output, PreferSPDIF ? 1 : 0);
                        // Max video memory cost if hardware accelerated
                        gsp.SetLongParam((int)VideoParameter.Video_Hardware_Memory_Limit_Enabled, 1);
                        gsp.SetLongParam((int)VideoParameter.Video_Hardware_Memory_Limit, 2000);
                        gsp.SetLongParam((int)VideoParameter.Video_OSD_Background, 0);
                        gsp.SetLongParam((int)VideoParameter.Video_OSD_Red, unchecked((int)0xFFFF0000));
                        gsp.SetLongParam((int)VideoParameter.Video_OSD_Green, unchecked((int)0xFF00FF00));
                        gsp.SetLongParam((int)VideoParameter.Video_OSD_Blue, unchecked((int)0xFF0000FF));
                    }
                }

                // Set after _Stop for the same reason as the format, since OnStop clears it.
                m_bTimeshiftMode = timeshiftMode;
                // On the first switch away from Unknown, events are re-enabled before the restart,
                // so the start is reported. Later switches restart silently.
                if (oldFormat == PreviewFormat.Unknown)
                    StateEventsEnabled = true;

                // Restores the run state captured before the stop: Started runs again and Paused
                // pauses again.
                if (state == WorkState.Started)
                    _Run();
                else if (state == WorkState.Paused)
                    _Pause();
            }
            catch (Exception e)
            {
                // Only the format field is rolled back; a Pvr.Mode already assigned stays. A
                // PvrMgrException supplies its own Result, and any other exception gives
                // Result.Fail.
                m_PreviewFormat = oldFormat;
                PTrace.DERR(e.Message);
                hr = e is PvrMgrException ? ((PvrMgrException)e).Result : Result.Fail;
            }
            StateEventsEnabled = true;
            return hr;
        }

        /// <summary>
        /// Requires PvrControl, checked through its getter. Under the capturer lock it sets the
        /// compressor and timeshift parameters, registers the preview Pvr, then sets up the source.
        /// </summary>
        protected override Result OnPrepare()
        {
            if (PvrControl == null)
                return Result.Powerstart_PvrControlIsNull;

            ICapturer3 capturer = _Capturer;
            using (new CapturerLock(capturer))
            {
                PvrUtil.SetCompressor(capturer);
                _SetTimeshiftParameters();
                PvrControl.Pvrs.Add(m_PreviewName, (Pvr3)Pvr);
                SetupSource();
            }
            return 0;
        }

        /// <summary>
        /// The preview registration is removed before base disposal.
        /// </summary>
        public override void Dispose()
        {
            __RemovePvrFromVideoControl();
            base.Dispose();
        }

        internal override DeviceInfo.Service GetServiceType()
        {
            return DeviceInfo.Service.Player;
        }

        private void __RemovePvrFromVideoControl()
        {
            if (m_PvrControl != null)
            {
                var pvrs = m_PvrControl.Pvrs;
                if (pvrs != null)
                {
                    pvrs.Remove(m_PreviewName);
                }
            }
        }

        /// <summary>
        /// Unregisters the preview Pvr only when the base resync start succeeds; a failing result
        /// leaves it registered.
        /// </summary>
        protected override Result _OnResyncStart(PvrMgrObj.ModeNotification m)
        {
            Result r = base._OnResyncStart(m);
            if (r == Result.S_OK)
            {
                __RemovePvrFromVideoControl();
            }
            return r;
        }

        /// <summary>
        /// After the base start, the cached volume and mute go to the audio destination, and
        /// timeshift is re-enabled if the flag is set but the control reports it disabled.
        /// </summary>
        protected override void OnRun()
        {
            base.OnRun();
            IAudioDestination ad = AudioDestination;
            if (ad != null)
            {
                ad.Volume = m_Volume;
                ad.Mute = m_bMuted;
            }

            if (IsTimeshiftMode)
            {
                ITimeshiftControl3 tc = TimeshiftControl;
                if (tc != null && !tc.Enabled)
                {
                    TimeshiftControl.Enabled = true;
                }
            }
        }

        /// <summary>
        /// After this, the next __SetPreviewMode sees Unknown as the old format, which never equals
        /// a chosen format, so it always reconfigures.
        /// </summary>
        protected override void OnStop()
        {
            m_bTimeshiftMode = false;
            m_PreviewFormat = PreviewFormat.Unknown;
            base.OnStop();
        }

        /// <summary>
        /// A successful channel change re-evaluates the preview format for the new channel and
        /// keeps the current timeshift flag. Passing true makes a DigitalTV mode be reapplied even
        /// when the format is unchanged.
        /// </summary>
        protected override Result _SetChannel(Channels.IDeviceChannel channel, bool bForce)
        {
            Result hr = base._SetChannel(channel, bForce);
            if (hr == Result.S_OK)
            {
                hr = __SetPreviewMode(m_bTimeshiftMode, true);
            }
            return hr;
        }
        #endregion Declaration
    }

    /// <summary>
    /// Pairs a parameter id with a cached value and a flag that records whether the value was ever
    /// Set.
    /// </summary>
    internal class PvrParam<T>
    {
        public PvrParam(string id)
        {
            m_Id = id;
        }

        public PvrParam(string id, T val)
        {
            m_Id = id;
            m_Val = val;
        }

        public T Get()
        {
            return m_Val;
        }

        /// <summary>
        /// With a controller, reads the live value and caches it; with null, returns the cache. A
        /// read does not mark the parameter initialized, so InitialApply still skips it.
        /// </summary>
        public T Get(IController c)
        {
            if (c == null)
                return m_Val;
            m_Val = (T)c.Parameters[m_Id].Value;
            return m_Val;
        }

        /// <summary>
        /// Caches the value and marks the parameter initialized even when c is null, which is how
        /// SetPvrParamCmd records a value before writing it.
        /// </summary>
        public void Set(IController c, T value)
        {
            m_Val = value;
            m_bInitialized = true;
            if (c != null)
                c.Parameters[m_Id].Value = value;
        }

        /// <summary>
        /// Writes only values that were Set, so untouched parameters keep the new mode's own
        /// defaults.
        /// </summary>
        public void InitialApply(IParameters p)
        {
            if (m_bInitialized)
                p[m_Id].Value = m_Val;
        }

        private string m_Id;
        private T m_Val;
        private bool m_bInitialized;
    }

    /// <summary>
    /// The constructor caches the value at once, and Execute writes whatever the cache holds when
    /// it runs. Example: if commands for 10 and then 20 are queued, the first one to execute
    /// already writes 20.
    /// </summary>
    internal class SetPvrParamCmd<T> : Misc.Util.ICmd
    {
        private IController m_Controller;
        private PvrParam<T> m_Param;

        public SetPvrParamCmd(PvrParam<T> param, IController c, T val)
        {
            m_Controller = c;
            m_Param = param;
            m_Param.Set(null, val);
        }

        public object Execute()
        {
            m_Param.Set(m_Controller, m_Param.Get());
            return null;
        }

        public void Stop()
        {
        }

        Misc.Util.CommandQueue.Filter Misc.Util.ICmd.Filter(Misc.Util.ICmd other)
        {
            return Misc.Util.CommandQueue.Filter.Accept;
        }
    }

    /// <summary>
    /// Execute refreshes the PvrParam cache from the controller and returns null, leaving the read
    /// value in the PvrParam.
    /// </summary>
    internal class GetPvrParamCmd<T> : Misc.Util.ICmd
    {
        private IController m_Controller;
        private PvrParam<T> m_Param;

        public GetPvrParamCmd(PvrParam<T> param, IController c)
        {
            m_Controller = c;
            m_Param = param;
        }

        public object Execute()
        {
            m_Param.Get(m_Controller);
            return null;
        }

        public void Stop()
        {
        }

        Misc.Util.CommandQueue.Filter Misc.Util.ICmd.Filter(Misc.Util.ICmd other)
        {
            return Misc.Util.CommandQueue.Filter.Accept;
        }
    }

    /// <summary>
    /// Implements IGetSetParamDisp over the m_Params dictionary; T names the id enum used only for
    /// tracing.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class PvrObject<T> : IGetSetParamDisp
    {
        #region IGetSetParamDisp Members

        /// <summary>
        /// The typed getters leave val untouched when Id is absent, and a stored value of another
        /// type makes the unboxing cast throw InvalidCastException.
        /// </summary>
        public virtual void GetDoubleParam(int Id, ref double val)
        {
            object o;
            if (m_Params.TryGetValue(Id, out o))
            {
                val = (double)o;
            }
        }

        public virtual void GetGuidParam(int Id, ref Guid val)
        {
            object o;
            if (m_Params.TryGetValue(Id, out o))
            {
                val = (Guid)o;
            }
        }

        public virtual void GetLongParam(int Id, ref int val)
        {
            object o;
            if (m_Params.TryGetValue(Id, out o))
            {
                val = (int)o;
            }
        }

        /// <summary>
        /// Unlike the typed getters, a missing Id sets val to null, because TryGetValue assigns its
        /// out argument.
        /// </summary>
        public virtual void GetObjectParam(int Id, ref object val)
        {
            m_Params.TryGetValue(Id, out val);
        }

        public virtual void GetStringParam(int Id, ref string val)
        {
            object o;
            if (m_Params.TryGetValue(Id, out o))
            {
                val = (string)o;
            }
        }

        /// <summary>
        /// The setters add or overwrite the entry for Id without type checks, so a later typed get
        /// decides whether the stored type fits.
        /// </summary>
        public virtual void SetDoubleParam(int Id, double val)
        {
            m_Params[Id] = val;
        }

        public virtual void SetGuidParam(int Id, ref Guid val)
        {
            m_Params[Id] = val;
        }

        public virtual void SetLongParam(int Id, int val)
        {
            m_Params[Id] = val;
        }

        public virtual void SetObjectParam(int Id, object val)
        {
            m_Params[Id] = val;
        }

        public virtual void SetStringParam(int Id, string val)
        {
            m_Params[Id] = val;
        }

        #endregion

        /// <summary>
        /// Tries three routes in order. An HRESULT-returning interface succeeds on a non-negative
        /// code. A PvrObject&lt;T&gt; fails on a missing id or a non-int value. For any other
        /// implementation, success means only that the call did not throw, even if val was left
        /// unchanged.
        /// </summary>
        static public bool GetLongParam(IGetSetParamDisp gsp, int id, ref int val)
        {
            var h = gsp as IGetSetParamDispHr;
            if (h != null)
                return (h.GetLongParam(id, ref val) >= 0);
            var t = gsp as PvrObject<T>;
            if (t != null)
            {
                object o;
                if (!t.m_Params.TryGetValue(id, out o))
                    return false;
                try
                {
                    val = (int)o;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            try
            {
                gsp.GetLongParam(id, ref val);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Copies only when the read reports success, so an absent value leaves m_Params unchanged.
        /// </summary>
        protected void CopyLongParam(IGetSetParamDisp gsp, int prop)
        {
            int n = 0;
            if (GetLongParam(gsp, prop, ref n))
                m_Params[prop] = n;
        }

        #region Trace
        /// <summary>
        /// Calls are compiled out unless TRACEPARAM is defined. Frame 1 is the calling method, and
        /// T must be an enum for Enum.GetName to name the Id.
        /// </summary>
        [System.Diagnostics.Conditional("TRACEPARAM")]
        void TraceParam(int Id, object val)
        {
            var st = new System.Diagnostics.StackTrace();
            System.Diagnostics.StackFrame sf = st.GetFrame(1);

            PTrace.D1("{0,-15}.{1,-15}: {2,-30} = {3}",
                GetType().Name,
                sf.GetMethod().Name,
                Enum.GetName(typeof(T), Id),
                val
            );
        }
        #endregion Trace

        /// <summary>
        /// Boxed values keyed by id. The static GetLongParam reads other instances' dictionaries
        /// directly, and CopyLongParam fills this one.
        /// </summary>
        protected Dictionary<int, object> m_Params = new Dictionary<int, object>();
    }
}
