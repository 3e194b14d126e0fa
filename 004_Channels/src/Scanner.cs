/*
 * Runs a channel scan on the current tuner input and relays the scan callbacks to subscribers as
 * events. The properties hold the scan settings: country code, video standard, LNB, band range,
 * tuning strategy and antenna configuration. OnPrepare switches the Pvr to its "scan" mode,
 * creates the channel list the scan fills, then runs the Pvr once and pushes antenna, satellite,
 * country code, input type and video standard to the tuner. OnRun starts the tuner scan over
 * StartPos..EndPos into that list, so preparation must come first. The flags m_bStopped and
 * m_bPvrStarted keep the stop and Pvr start from happening twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interop.TaldeVel;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;
using WELTETIX.QUASL;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;

namespace WELTETIX.TV.PvrManager
{
   class Scanner : PvrMgrObj, IScanner, IPvrMgrObj, IDisposable
   {
      #region events
      private EventHandlerT<IScanner> m_ChannelScanBegin;
      /// <summary>
      /// The accessors only combine into the private delegates, which the callback overrides check
      /// for null before invoking.
      /// </summary>
      public event EventHandlerT<IScanner> ChannelScanBegin {
         add {
            m_ChannelScanBegin += value;
         }
         remove {
            m_ChannelScanBegin -= value;
         }
      }
      private EventHandlerT<IScanner> m_ChannelScanEnd;
      public event EventHandlerT<IScanner> ChannelScanEnd {
         add {
            m_ChannelScanEnd += value;
         }
         remove {
            m_ChannelScanEnd -= value;
         }
      }
      private EventHandlerT<IScanner,IScanInfo> m_ScanInfoUpdate;
      public event EventHandlerT<IScanner,IScanInfo> ScanInfoUpdate {
         add {
            m_ScanInfoUpdate += value;
         }
         remove {
            m_ScanInfoUpdate -= value;
         }
      }
      private EventHandlerT<IScanner, IDeviceChannel> m_ChannelFound;
      public event EventHandlerT<IScanner, IDeviceChannel> ChannelFound {
         add {
            m_ChannelFound += value;
         }
         remove {
            m_ChannelFound -= value;
         }
      }
      #endregion

      #region Scanner params 

      /// <summary>
      /// Passed to the tuner when the Pvr is started in __RunPvr.
      /// </summary>
      int m_CountryCode = 1;
      public int CountryCode {
         get { return m_CountryCode; }
         set { m_CountryCode = value; }
      }

      tagAnalogVideoStandard m_VideoStandard;
      public tagAnalogVideoStandard VideoStandard {
         get { return m_VideoStandard; }
         set { m_VideoStandard = value; }
      }

      ILnb m_Lnb;
      public ILnb Lnb {
         get { return m_Lnb; }
         set {
            m_Lnb = value;
         }
      }

      int m_StartPos;
      public int StartPos {
         get {
            // Zero means unset: the first read replaces it with AvailableStartPos (1), so the
            // default range covers every band.
            if (m_StartPos == 0)
               m_StartPos = AvailableStartPos;
            return m_StartPos;
         }
         set {
            // Clamped into [1, AvailableEndPos]: with 40 bands, 0 becomes 1 and 55 becomes 40.
            // With no bands AvailableEndPos is 0, and any value becomes 1.
            m_StartPos = Math.Max(AvailableStartPos, Math.Min(value, AvailableEndPos));
         }
      }

      int m_EndPos;
      public int EndPos {
         get {
            // Zero means unset and is replaced by the band count on read. If there are no bands it
            // stays 0 and is re-queried on every read.
            if (m_EndPos == 0)
               m_EndPos = AvailableEndPos;
            return m_EndPos;
         }
         set {
            m_EndPos = Math.Max(AvailableStartPos, Math.Min(value, AvailableEndPos));
         }
      }

      public int AvailableStartPos { get { return 1; } }

      int m_AvailableEndPos;
      public int AvailableEndPos {
         get {
            // Re-queried on every read, so the cached field is always overwritten; a null band
            // list gives 0, and __Bands throws if the input is not an ITunerInput.
            IBands bands = __Bands;
            m_AvailableEndPos = (bands != null) ? bands.Count : 0;
            return m_AvailableEndPos;
         }
      }

      public IScannerBand[] AvailableBands {
         get {
            IBands bands = __Bands;
            if (bands == null)
               return null;

            List<IScannerBand> lst = new List<IScannerBand>();
            // The three type checks are independent, so a band matching several interfaces gets
            // one entry per interface. Bands matching none are skipped.
            foreach (IBand band in bands) {
               if (band is IDVBBand)
                  lst.Add(new ScannerBand(band as IDVBBand));
               if (band is IAnalogTvBand)
                  lst.Add(new ScannerBand(band as IAnalogTvBand));
               if (band is IFMRadioBand)
                  lst.Add(new ScannerBand(band as IFMRadioBand));
            }

            return lst.ToArray();
         }
      }

      tagTuningStrategy m_Strategy;
      public tagTuningStrategy Strategy {
         get { return m_Strategy; }
         set {
            m_Strategy = value;
         }
      }

      IAntennaConfig m_AntennaConfig;
      public IAntennaConfig Config {
         get { return m_AntennaConfig; }
         set {
            m_AntennaConfig = value;
         }
      }
      #endregion

      public override void OnChannelFound3(object Channel)
      {
         if (m_ChannelFound != null) {
            try {
               // The raw channel is converted with the current antenna configuration only when
               // someone subscribes. Conversion and handler exceptions are traced and not
               // propagated back to the callback's caller.
               IDeviceChannel dc = PvrChannel.CreateDeviceChannel(Channel as IGetSetParamDisp, m_AntennaConfig);
               m_ChannelFound(this, dc);
            } catch (Exception e) {
               PTrace.DERR(e.Message);
            }
         }
      }

      public override void OnChannelScanBegin3()
      {
         if (m_ChannelScanBegin != null)
            try {
               m_ChannelScanBegin(this);
            } catch (Exception e) {
               PTrace.DERR(e.Message);
            }
      }

      /// <summary>
      /// Set by OnStop just before StopScan3 and cleared in OnPrepare. This lets OnChannelScanEnd3
      /// tell a scan that ended by itself, which still needs _Stop, from one already stopped.
      /// </summary>
      bool m_bStopped;

      public override void OnChannelScanEnd3()
      {
         // _Stop runs before ChannelScanEnd is raised.
         if (!m_bStopped)
            _Stop();
         if (m_ChannelScanEnd != null) {
            try {
               m_ChannelScanEnd(this);
            } catch (Exception e) {
               PTrace.DERR(e.Message);
            }
         }
      }

      public override void OnScanInfoUpdate3(IScanInfo scaninfo)
      {
         if (m_ScanInfoUpdate != null) {
            try {
               m_ScanInfoUpdate(this, scaninfo);
            } catch (Exception e) {
               PTrace.DERR(e.Message);
            }
         }
      }

      internal override DeviceInfo.Service GetServiceType()
      {
         return DeviceInfo.Service.Scanner;
      }

      protected override Result OnPrepare()
      {
         // The order matters. The flag is reset first, and a missing "scan" mode returns
         // NotSupported before any channel manager exists. The channel list must exist before
         // __RunPvr, which writes the LNB list into it for satellite tuners, and before OnRun,
         // which scans into it.
         m_bStopped = false;
         SetupSource();
         IPvrMode mode = PvrUtil.GetModeByName(Pvr, "scan");
         if (mode == null)
            return Result.NotSupported;
         m_ChannelManager = new ChannelManager() as IChannelManager4;
         m_ChannelManager.Create(TunerType, out m_ChannelListCookie, ref m_ChannelList);
         Pvr.Mode = mode;
         __RunPvr();
         return Result.Success;
      }

      /// <summary>
      /// True once __RunPvr has called Pvr.Run. It is cleared in OnStop, so the next preparation
      /// starts the Pvr again.
      /// </summary>
      bool m_bPvrStarted;
      IChannelManager4 m_ChannelManager;
      IChannelList3 m_ChannelList;
      int m_ChannelListCookie;

      protected override void OnRun()
      {
         ITuner3 tuner = Source.CurrentInput as ITuner3;
         if (tuner == null)
            throw new PvrMgrException(Result.NotSupported, "ITuner3 interface not available.");
         int start = StartPos;
         int end = EndPos;
         // A reversed range starts no scan and raises no error: with start 10 and end 5 nothing
         // happens.
         if (end >= start)
            tuner.StartScan3(start, end, m_Strategy, m_ChannelList);
      }
      protected override void OnStop()
      {
         // StopScan3 is called only on the first stop. The base stop and the reset of
         // m_bPvrStarted still run every time.
         if (!m_bStopped) {
            ITuner3 tuner = Source.CurrentInput as ITuner3;
            if (tuner == null)
               throw new PvrMgrException(Result.NotSupported, "ITuner3 interface not available.");
            m_bStopped = true;
            tuner.StopScan3();
         }
         base.OnStop();
         m_bPvrStarted = false;
      }

      private Result __SetTunerCountryCode(int countryCode)
      {
         IInput tuner = Source.CurrentInput;
         // DVB-T, unified, DVB-C and ATSC tuners all go through IDVBTTuner. An input lacking the
         // expected interface is skipped silently. Satellite and unknown tuners are ignored, and
         // any other type returns Unexpected, which __RunPvr turns into an exception.
         switch (TunerType) {
            case _TunerType.FMRadioTuner:
               IFMRadioTuner radioTuner = tuner as IFMRadioTuner;
               if (radioTuner != null)
                  radioTuner.SetCountryCode(countryCode);
               break;
            case _TunerType.AnalogTvTuner:
               IAnalogTvTuner analogTvTuner = tuner as IAnalogTvTuner;
               if (analogTvTuner != null)
                  analogTvTuner.SetCountryCode(countryCode);
               break;
            case _TunerType.DvbtTuner:
            case _TunerType.UnifiedTuner:
            case _TunerType.DvbCTuner:
            case _TunerType.AtscDvbTuner:
               IDVBTTuner dvbtTuner = tuner as IDVBTTuner;
               if (dvbtTuner != null)
                  dvbtTuner.SetCountryCode(countryCode);
               break;
            case _TunerType.Unknown:
            case _TunerType.DvbsTuner:
               // ignore
               break;
            default:
               PTrace.DERR("__SetTunerCountryCode on invalid Tuner");
               return Result.Unexpected;
         }
         return Result.Success;
      }

      private Result __SetTunerInputType(_AntennaType antennaType)
      {
         // Only analog TV tuners take an input type, mapped from the antenna type; every listed
         // digital, radio or unknown type succeeds without change.
         switch (TunerType) {
            case _TunerType.AnalogTvTuner:
               IAnalogTvTuner tuner = Source.CurrentInput as IAnalogTvTuner;
               if (tuner != null)
                  tuner.SetInputType(AntennaHelper.AntennaType2AnalogTvInputType(antennaType));
               break;
            case _TunerType.FMRadioTuner:
            case _TunerType.Unknown:
            case _TunerType.DvbsTuner:
            case _TunerType.DvbtTuner:
            case _TunerType.DvbCTuner:
            case _TunerType.UnifiedTuner:
            case _TunerType.AtscDvbTuner:
               // ignore
               break;
            default:
               PTrace.DERR("__SetTunerInputType set on invalid Tuner");
               return Result.Unexpected;
         }
         return Result.Success;
      }

      private void __RunPvr()
      {
         if (m_bPvrStarted) return;

         // The flag is set before Pvr.Run, so an exception in the configuration below leaves it
         // true until OnStop. Configuration happens after Run because these settings belong to the
         // running Pvr mode.
         m_bPvrStarted = true;
         Pvr.Run();

         // set up some parameters for the Pvr as a whole

         // note that we don't store these per-scanner, because these are specific to Pvr mode...

         ITunerInput tuner = Source.CurrentInput as ITunerInput;
         if (tuner == null)
            throw new PvrMgrException(Result.NotSupported, "ITunerInput interface not available.");

         // first antenna
         SetAntenna(tuner as IAntennaConfig4, m_AntennaConfig);

         // Satellite tuners require Lnb. It is wrapped and stored in the channel list as the LNB
         // list. The active satellite is then copied from the tuner's contest parameter, with
         // satIdFirst kept if the read leaves satID unchanged. Finally the tuner is pointed at the
         // LNB's satellite.
         if (TunerHelper.IsSat(TunerType)) {
            if (m_Lnb == null)
               throw new PvrMgrException(Result.NotSupported, "Lnb property not set.");

            // then the LNB list
            var lnblist_setparams = new IGetSetParamDispWrapper(m_ChannelList);
            var mylnb = new PvrLnb(m_Lnb);
            lnblist_setparams.SetObject((int)_PARAMS_ID.PARAM_ID_DVB_LNBLIST, mylnb);

            // satellite id
            var tuner_getparams = Source.CurrentInput as IGetSetParamDisp; // same caps but different dispinterfaces have different sets of member functions
            if (tuner_getparams != null) {
               int satID = (int)_SatelliteId.satIdFirst;
               tuner_getparams.GetLongParam((int)_PARAMS_ID.PARAM_ID_DVB_SATELLITE_CONTEST, ref satID);
               tuner_getparams.SetLongParam((int)_PARAMS_ID.PARAM_ID_DVB_ACTIVESATELLITE, satID);
            }

            var dvbstuner = tuner as IDVBSTuner;
            dvbstuner.SetSatellite(m_Lnb.SatelliteId);
         }

         // country code
         Result ret = __SetTunerCountryCode(m_CountryCode);
         if (ret != Result.Success)
            throw new PvrMgrException(ret, "Cannot set country code.");

         // input type
         ret = __SetTunerInputType(m_AntennaConfig.AntennaType);
         if (ret != Result.Success)
            throw new PvrMgrException(ret, "Cannot set Tuner Input Type.");

         // video standard
         if (TunerHelper.IsAnalog(TunerType))
            __SetupVideoStandard();
      }

      private void __SetupVideoStandard()
      {
         IInput input = Source.CurrentInput;
         // The standard is written to the device parameter and also converted into width, height
         // and frame rate on the source parameters, so the source format matches the tuned signal.
         if (PvrUtil.SupportsVideoStandard(input)) {
            // set it in the device
            var videoStandard = VideoStandard;
            
            var input2 = input as IGetSetParamDisp;
            if (input2 != null)
               input2.SetLongParam((int)_PARAMS_ID.PARAM_ID_ANLG_VIDEOSTANDARD, (int)videoStandard);

            // also set it to the source
            var p = Source.Parameters;
            int width, height, fps;
            PvrUtil.GetAnalogVideoStandardParams(videoStandard, out width, out height, out fps);
            p["Video.Width"].Value = width;
            p["Video.Height"].Value = height;
            p["Video.FrameRate"].Value = fps;
         }
      }

      IBands __Bands {
         get {
            // Every band query goes through here and throws when the current input is not an
            // ITunerInput.
            ITunerInput tuner = Source.CurrentInput as ITunerInput;
            if (tuner == null)
               throw new PvrMgrException(Result.NotSupported, "ITunerInput interface not available.");
            return tuner.Bands;
         }
      }
   }

   public class ScannerBand : IScannerBand
   {
      /// <summary>
      /// Each constructor copies the band's Id, Name and MidFrequency unchanged into Pos, Name and
      /// Frequency.
      /// </summary>
      public ScannerBand(IDVBBand band)
      {
         Pos = band.Id; Name = band.Name; Frequency = band.MidFrequency;
      }
      public ScannerBand(IAnalogTvBand band)
      {
         Pos = band.Id; Name = band.Name; Frequency = band.MidFrequency;
      }
      public ScannerBand(IFMRadioBand band)
      {
         Pos = band.Id; Name = band.Name; Frequency = band.MidFrequency;
      }
      public int Pos { get; internal set; }
      public string Name { get; internal set; }
      public int Frequency { get; internal set; }
   }
}
