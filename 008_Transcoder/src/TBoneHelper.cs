/*
 * Drives one COM media converter through a single transcode job and reports the outcome through
 * TBoneDone. Start checks the job, creates or reuses the converter, registers this object as the
 * converter's event sink, turns the job's media type and compression profile into a destination
 * media type and encoder parameters, picks an output file name that does not clash, and runs the
 * graph. While the job runs, Progress computes a fraction from the converter's seek position and
 * the duration cached at start, and Notify maps the converter's completion events to TBoneResult.
 * Cancel stops the graph and flags the state so Progress reads 0. Stop tears down the graph, the
 * event connection and the converter, so the next Start creates a fresh converter.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;

namespace WELTETIX.Transcode {
  using WELTETIX.QUASL;
  using WELTETIX.Misc.DirectShow;
  using WELTETIX.Misc.DirectShow.TBone;
  using WELTETIX.Misc.Util;
  using WELTETIX.BaseMedia;

  /// <summary>
  /// Provides TBone encapsulation
  /// </summary>
  internal class TBoneHelper : IMediaEventSink {
    #region Events
    /// <summary>
    /// Raised from Notify on the converter's callback; with no subscriber, converter events are
    /// dropped.
    /// </summary>
    public event TBoneDoneEventHandler TBoneDone;
    #endregion

    #region Public Code
    /// <summary>
    /// starts the transcode process
    /// </summary>
    /// <param name="Job"></param>
    public void Start(ref ITranscodeJob Job) {
      // Set before StartCore so Progress reports 0 for the whole setup. Any exception before Run
      // leaves the flag set, so Progress keeps returning 0 until a later start reaches Run.
      m_bIsStarting = true;
      StartCore(ref Job, false);
    }

    /// <summary>
    /// stops the transcodeprocess immediatly! data might be lost
    /// </summary>
    public void Stop() {
      // stop and release mediaseeek object
      m_MediaSeeking = null;
      // With seeking released and the duration cleared, Progress returns 0 from this point on.
      m_Duration = 0;

      // stop and release graph
      try {
        if(m_MediaControl!=null) {
          // Stop is only issued while the graph is not already stopped; the loop after it waits
          // until TBoneState, polled with a 100 ms GetState timeout, reports Stopped.
          if(TBoneState!=FilterStates.Stopped) {
            m_MediaControl.Stop();
          }
          while(TBoneState!=FilterStates.Stopped);
          m_MediaControl = null;
        }
      } catch(Exception e) {
        PTrace.DERR(e.ToString());
      }

      // release com objects
      try {
        if(m_ConnectionPoint!=null) {
          // A cookie of 0 means Advise never succeeded, so Unadvise is skipped; resetting it keeps
          // a second Stop from unadvising twice.
          if(m_Cookie!=0) {
            m_ConnectionPoint.Unadvise(m_Cookie);
            m_Cookie = 0;
          }
          m_ConnectionPoint = null;
        }
        if(m_Transcoder !=null) {
          // Releasing and nulling the converter makes the next StartCore construct a new one.
          Marshal.ReleaseComObject(m_Transcoder);
          m_Transcoder = null;
        }
      } catch {
      }

      // try to free memory from tbone
      System.GC.Collect();
    }

    /// <summary>
    /// cancels transcode job, data might be lost
    /// </summary>
    public void Cancel() {
      // The canceling flag is set under m_StateLock for the span of the Stop call only, so
      // Progress returns 0 while the graph winds down; without a media control, Cancel does
      // nothing.
      if(m_MediaControl!=null) {
        lock(this.m_StateLock) {
          this.m_bIsCanceling = true;
        }
        m_MediaControl.Stop();
        lock(this.m_StateLock) {
          this.m_bIsCanceling = false;
        }
      }
    }

    /// <summary>
    /// returns current progress value
    /// </summary>
    public double Progress {
      get {
        double progress = 0;
        lock(this.m_StateLock) {
          // Checked under the same lock that Cancel uses, so a progress read during start or
          // cancel yields 0 instead of querying a graph that is changing.
          if(this.m_bIsStarting || this.m_bIsCanceling) {
            return progress;
          }
          // A zero duration (unknown source length) or released seeking interface leaves progress
          // at 0 instead of dividing by zero.
          if(m_Duration!=0 && m_MediaSeeking!=null) {
            long CurrentPosition = 0;
            if(m_MediaSeeking.GetCurrentPosition(out CurrentPosition)==0) {
              // Fraction of the cached duration, e.g. position 450 of duration 900 gives 0.5; a
              // position past the end is clamped to 1 below.
              progress = (double) CurrentPosition / (double) m_Duration;
            }
            if(progress > 1)
              progress = 1;
          }
        }
        return progress;
      }
    }

    /// <summary>
    /// returns the duration of the source
    /// </summary>
    public long Duration {
      get {
        return m_Duration;
      }
    }
    #endregion

    #region IMediaEventSink Members
    /// <summary>
    /// handles COM event
    /// </summary>
    public int Notify(int eventCode, int param1, int param2) {
      // Event code 1 maps to OK with hr 0, code 2 to Canceled with hr 0, and any other code to
      // Failed with param1 passed on as the error value.
      if(TBoneDone!=null) {
        TBoneResult r = TBoneResult.Failed;
        int hr = 0;
        if(eventCode==TBoneEventDone) {
          r = TBoneResult.OK;
        } else if(eventCode==TBoneEventCanceled) {
          r = TBoneResult.Canceled;
        } else {
          r = TBoneResult.Failed;
          hr = param1;
        }
        TBoneDone(r, hr);
      }
      // Always reports success to the converter, whether or not a handler ran.
      return 0;
    }
    #endregion

    #region Internal Code
    /// <summary>
    /// calls IParameters.SetParameter, if the Key exists in profile. 
    /// </summary>
    private void SetIfExists(CompressionProfile profile, string idProfile, AVParameters idTBone ) {
      // Keys missing from the profile leave the converter's own default for that parameter
      // untouched.
      if(profile.Contains(idProfile)) {
        m_Params.SetParameter((int) idTBone, profile[idProfile]);
      }
    }

    /// <summary>
    /// Called with bAllowHWAccel false from Start. The order matters: the destination media type
    /// must exist before setup, source and sink must be added between BeginSetup and EndSetup, and
    /// the duration is read after EndSetup but before Run. Every COM failure stores its error code
    /// in Job.InternalResult and is rethrown as a TranscodeException showing the code in hex.
    /// </summary>
    private void StartCore(ref ITranscodeJob Job, bool bAllowHWAccel) {
      m_bIsStarting = true;
      // mediatype
      if(Job==null) {
        // A null job is rejected with an ArgumentException; a job without a media type gets
        // ErrorCode.UnknownMediaType.
        throw new ArgumentException("MediaType not set.");
      }

      if(!Job.Parameters.Contains(TranscodeJobParams.MediaType)) {
        throw new TranscodeException("MediaType not set.", ErrorCode.UnknownMediaType);
      }

      MediaTypes mediaType = (MediaTypes) Job.Parameters[TranscodeJobParams.MediaType];

      // The converter is created only once and reused across jobs until Stop releases it; a failed
      // construction is reported as ErrorCode.MissingComponents.
      if(m_Transcoder==null) {
        try {
          m_Transcoder = new WELTETIX.Misc.DirectShow.TBone.MediaConverter() as WELTETIX.Misc.DirectShow.TBone.IMediaConverter;
        } catch {
          throw new TranscodeException("TBone component or interface missing.", ErrorCode.MissingComponents);
        }
      }
      // Control, seeking and parameter access are all interfaces queried from the same converter
      // object.
      m_MediaControl = (IMediaControl) m_Transcoder;
      m_MediaSeeking = (IMediaSeeking) m_Transcoder;
      m_Params = (IParameters) m_Transcoder;

      // add event sink
      UCOMIConnectionPointContainer connectionPointContainer = (UCOMIConnectionPointContainer) this.m_Transcoder;
      // Uses the GUID declared on IMediaEventSink to find the converter's matching connection
      // point.
      Guid guid = typeof(IMediaEventSink).GUID;
      connectionPointContainer.FindConnectionPoint(ref guid, out m_ConnectionPoint);

      // Registers this object so the converter calls Notify; the returned cookie is kept for
      // Unadvise in Stop.
      m_ConnectionPoint.Advise(this, out m_Cookie);

      AMMediaType destParams = new AMMediaType();
      // Runs before BeginSetup, so an unsupported audio codec throws before the converter is
      // touched, and MPEG-4 video targets change the process's current directory here.
      GetDestinationParams(Job, bAllowHWAccel, out destParams);

      // start TBone
      try {
        m_Transcoder.BeginSetup();
      } catch(COMException e) {
        // The raw COM error code is kept on the job for callers, separate from the ErrorCode in
        // the exception.
        Job.InternalResult = e.ErrorCode;
        throw new TranscodeException(
          string.Format("TBone BeginSetup failed (0x{0}).", e.ErrorCode.ToString("x")),
          ErrorCode.Failed);
      }

      string sourcePath = (string)Job.Parameters[TranscodeJobParams.SourcePath];
      try {
        m_Transcoder.AddSource(sourcePath);
      } catch(COMException e) {
        Job.InternalResult = e.ErrorCode;
        throw new TranscodeException(
          string.Format("TBone setting source failed (0x{0}).", e.ErrorCode.ToString("x")),
          ErrorCode.Failed);
      }

      string destinationPath = (string)Job.Parameters[TranscodeJobParams.DestinationPath];

      // check for existing directory
      if(!Directory.Exists(Path.GetDirectoryName(destinationPath))) {
        // Failures creating the output directory are swallowed; a directory that still does not
        // exist makes AddSink fail later with its own error.
        try {
          Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
        } catch {
        }
      }

      // check if file exists, append index if necessary
      if(System.IO.File.Exists(destinationPath)) {
        // Appends an increasing index before the extension until the name is free, e.g. with
        // C:\out\a.mpg and a1.mpg both present, the job gets a2.mpg.
        int nFileExistsIndex = 0;
        string sNewDestinationPath;
        do {
          nFileExistsIndex++;
          sNewDestinationPath =
            Path.GetDirectoryName(destinationPath) + Path.DirectorySeparatorChar +
            Path.GetFileNameWithoutExtension(destinationPath) + nFileExistsIndex.ToString() + Path.GetExtension(destinationPath);
        } while(System.IO.File.Exists(sNewDestinationPath));
        destinationPath = sNewDestinationPath;
        // Writes the chosen name back into the job so callers see the file that was actually
        // produced.
        Job.Parameters[TranscodeJobParams.DestinationPath] = sNewDestinationPath;
      }

      try {
        m_Transcoder.AddSink(destinationPath, destParams);
      } catch(COMException e) {
        Job.InternalResult = e.ErrorCode;
        throw new TranscodeException(
          string.Format("TBone setting destination failed (0x{0}).", e.ErrorCode.ToString("x")),
          ErrorCode.Failed);
      }

      // A title is passed only for video jobs and only when the Title parameter holds a value.
      if(mediaType==MediaTypes.Video) {
        // set title
        object title = (string)Job.Parameters[TranscodeJobParams.Title];
        if(title != null) {
          m_Params.SetParameter((int) AVParameters.TBONE_PARAM_TITLE, title);
        }
      }

      // set compression profile parameters:
      CompressionProfile profile = (CompressionProfile) Job.Parameters[TranscodeJobParams.CompressionProfile];
      // Width, height and aspect ratio are withheld only when the profile's video codec is
      // MPEG2_DVDLP or MPEG2_DVDLP_NTSC; a profile without a video codec entry skips this whole
      // block.
      if(profile.Contains(CompressionProfile.Param_VCodec)) {
        Guid subTypeDestination = (Guid)profile[CompressionProfile.Param_VCodec];
        if((subTypeDestination!= MediaSubType.MPEG2_DVDLP_NTSC) && (subTypeDestination!=MediaSubType.MPEG2_DVDLP)) {
          // For VCD/SVCD/DVD we must NOT set the size because TBone rounds the value down to multiple of 8.
          // but resizing of VCD/SVCD/DVD must not be done!
          SetIfExists(profile, CompressionProfile.Param_VWidth, AVParameters.TBONE_PARAM_WIDTH);
          SetIfExists(profile, CompressionProfile.Param_VHeight,AVParameters.TBONE_PARAM_HEIGHT);
          if(profile.Contains(CompressionProfile.Param_VAspectRatio)) {
            AspectRatio aspectRatio = (AspectRatio)profile[CompressionProfile.Param_VAspectRatio];
            object ratio = aspectRatio.Ratio;
            m_Params.SetParameter((int) AVParameters.TBONE_PARAM_ASPECT_RATIO, ratio);
          }
        }
      }
      // Bitrates and frame rate are applied whatever the codec, as long as the profile has the
      // key.
      SetIfExists(profile, CompressionProfile.Param_VBitRate, AVParameters.TBONE_PARAM_VIDEO_BIT_RATE);
      SetIfExists(profile, CompressionProfile.Param_VMaxBitRate, AVParameters.TBONE_PARAM_VIDEO_MAX_BIT_RATE);
      if(profile.Contains(CompressionProfile.Param_VFrameRate)) {
        // The frame rate is passed as thousandths of a frame per second, e.g. 25.0 becomes 25000.
        object frameRate = (int)((double)profile[CompressionProfile.Param_VFrameRate]*1000);
        m_Params.SetParameter((int) AVParameters.TBONE_PARAM_ENCODE_FPS, frameRate);
      }

      SetIfExists(profile, CompressionProfile.Param_ABitRate, AVParameters.TBONE_PARAM_AUDIO_BIT_RATE);


      try {
        m_Transcoder.EndSetup();
      } catch(COMException e) {
        Job.InternalResult = e.ErrorCode;
        throw new TranscodeException(
          string.Format("TBone EndSetup failed (0x{0}).", e.ErrorCode.ToString("x")),
          ErrorCode.Failed);
      }

      // Starts at a non-S_OK value so a missing seeking interface falls through to reading the
      // duration from the source file.
      int hr = 1;

      if(m_MediaSeeking != null) {
        hr = m_MediaSeeking.GetDuration(out m_Duration);
      }
      // The fallback returns 0 when the file cannot be inspected, which keeps Progress at 0 for
      // this job.
      if(hr != (int) HResult.S_OK) {
        m_Duration = GetDuration(sourcePath);
      }


      // Only a negative HRESULT counts as failure; any non-negative result, success codes
      // included, lets the job run.
      hr = m_MediaControl.Run();

      m_bIsStarting = false;
      // The starting flag is cleared before this check, so a failed Run still lets Progress query
      // the graph.
      if(hr<0) {
        Job.InternalResult = hr;
        throw new TranscodeException(string.Format("TBone Run failed (0x{0}).", hr.ToString("x")), ErrorCode.Failed);
      }
    }

    // checks if transcoding is done
    private FilterStates TBoneState {
      // With no media control the state reads as Stopped, which lets Stop's wait loop end at once.
      get {
        if (m_MediaControl==null)
          return FilterStates.Stopped;
        
        int state;
        // Waits up to 100 ms for the state; its return value is not checked, and the integer is
        // cast straight to FilterStates (0 Stopped, 1 Paused, 2 Running).
        m_MediaControl.GetState(100, out state);
        return (FilterStates) state;

      }
    }


    /// <summary>
    /// Uses a separate importer object just to read the media length; any exception leaves the
    /// result at 0.
    /// </summary>
    public static long GetDuration(string filePath) {
      IMediaImporter importer = new WELTETIX.Misc.DirectShow.TBone.MediaImporter() as IMediaImporter;

      AMMediaType mediaType = new AMMediaType();
      long duration = 0;
      IAMStreamSelect dummy1 = null; IParameters dummy2 = null;
      try {
        // Only duration is used afterwards; the media type and the two out interfaces are just
        // placeholders for the call.
        importer.GetMediaInfo(filePath, mediaType, ref duration, ref dummy1, ref dummy2);
      } catch {
      }

      // Released at once so the importer does not outlive this call.
      if(Marshal.IsComObject(importer)) Marshal.ReleaseComObject(importer);
      return duration;
    }

    /// <summary>
    /// Collects the profile keys GetDestinationParams has consumed; cleared at the start of each
    /// call.
    /// </summary>
    ArrayList m_HandledParams = new ArrayList();

    /// <summary>
    /// Fills the destination media type by media type: audio supports only the MPEG-1 audio payload
    /// and throws UnsupportedDestinationFormat otherwise, video maps the profile codec to a stream
    /// subtype, and image builds an RGB32 format block. Any other media type returns the empty
    /// media type set up first.
    /// </summary>
    private void GetDestinationParams(ITranscodeJob Job, bool bAllowHWAccel, out AMMediaType destParams) {
      // convert job params into TBone params
      MediaTypes mediaType = (MediaTypes) Job.Parameters[TranscodeJobParams.MediaType];
      CompressionProfile profile =
        (CompressionProfile) Job.Parameters[TranscodeJobParams.CompressionProfile];

      // Every field starts at an empty or zero value so the video and other branches can hand back
      // a type with no format block.
      m_HandledParams.Clear();
      destParams = new AMMediaType();
      destParams.majortype = Guid.Empty;
      destParams.subtype = Guid.Empty;
      destParams.bFixedSizeSamples = true;
      destParams.bTemporalCompression = false;
      destParams.lSampleSize = 0;
      destParams.formattype = Guid.Empty;
      destParams.pUnk = IntPtr.Zero;
      destParams.cbFormat = 0;
      destParams.pbFormat = IntPtr.Zero;

      // The profile must hold the audio codec as a Guid for the cast below.
      if(mediaType == MediaTypes.Audio) {
        Guid destinationSubType = (Guid)profile[CompressionProfile.Param_ACodec];
        destParams.majortype = MediaType.Audio;
        // Fixed output of 2 channels, 16 bits, 44100 Hz and a 192000 bit/s header bitrate,
        // whatever the profile holds besides the codec.
        if(destinationSubType==MediaSubType.MPEG1AudioPayload) {
          Mpeg1WaveFormat Mpeg1AudioInfo = new Mpeg1WaveFormat();
          Mpeg1AudioInfo.fwHeadLayer = 4;
          Mpeg1AudioInfo.dwHeadBitrate = 192000;
          Mpeg1AudioInfo.fwHeadMode = 1;

          Mpeg1AudioInfo.wfx.wFormatTag = (ushort)WAVE_FORMAT.WAVE_FORMAT_MPEG;
          Mpeg1AudioInfo.wfx.nChannels = 2;
          Mpeg1AudioInfo.wfx.wBitsPerSample = 16;
          Mpeg1AudioInfo.wfx.nSamplesPerSec = 44100;
          // Bytes per sample frame, e.g. 2 channels × 16 bits / 8 = 4, giving 4 × 44100 = 176400
          // average bytes per second below.
          Mpeg1AudioInfo.wfx.nBlockAlign = (ushort) (Mpeg1AudioInfo.wfx.nChannels * Mpeg1AudioInfo.wfx.wBitsPerSample / 8);
          Mpeg1AudioInfo.wfx.nAvgBytesPerSec = Mpeg1AudioInfo.wfx.nBlockAlign * Mpeg1AudioInfo.wfx.nSamplesPerSec;
          // The struct is copied into task memory so the converter can read it through pbFormat,
          // with cbFormat giving its size.
          IntPtr buf = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Mpeg1WaveFormat)));
          Marshal.StructureToPtr(Mpeg1AudioInfo, buf, false);

          destParams.subtype = MediaSubType.MPEG1AudioPayload;
          destParams.formattype = MediaFormatType.WaveEx;       // WaveEx
          destParams.cbFormat = (uint) Marshal.SizeOf(typeof(Mpeg1WaveFormat));
          destParams.pbFormat = buf;
          return;
        }
        // unhandled Format
        throw new TranscodeException(ErrorCode.UnsupportedDestinationFormat);
      } else if(mediaType == MediaTypes.Video) {
        // SVCD, VCD, DVD, DVDLP
        // NT -> 29.97
        // MPEG1VideoCD
        // MPEG2Svcd
        // MPEG2DVD, MPEG2DVDLP

        double frameRate = 0.0;
        // A missing or non-double frame rate leaves 0.0, which counts as NTSC below.
        bool frameRateNTSC = true;
        object tmp = profile[CompressionProfile.Param_VFrameRate];
        if((tmp!=null) && (tmp is double)) {
          frameRate = (double)tmp;
          m_HandledParams.Add(CompressionProfile.Param_VFrameRate);                          
        }
        // Only exactly 25.0 selects the PAL subtypes; 29.97, 30 or an absent rate pick the NTSC
        // variants.
        frameRateNTSC = (frameRate != 25.0);

        Guid destinationSubType = (Guid)profile[CompressionProfile.Param_VCodec];
        bool is_HW = false;
        // VCD, SVCD, DVD and DVD long-play profiles are each mapped to their NTSC or PAL subtype
        // by the frame rate.
        if(destinationSubType==MediaSubType.MPEG1VideoCD) {
          destParams.subtype = frameRateNTSC?MediaSubType.MPEG1VideoCD_NTSC:MediaSubType.MPEG1VideoCD;
        } else if(destinationSubType==MediaSubType.MPEG2_SVCD) {
          destParams.subtype = frameRateNTSC?MediaSubType.MPEG2_SVCD_NTSC:MediaSubType.MPEG2_SVCD;
        } else if(destinationSubType==MediaSubType.MPEG2_DVDLP) {
          destParams.subtype = frameRateNTSC?MediaSubType.MPEG2_DVDLP_NTSC:MediaSubType.MPEG2_DVDLP;
        } else if(destinationSubType==MediaSubType.MPEG2_DVD) {
          destParams.subtype = frameRateNTSC?MediaSubType.MPEG2_DVD_NTSC:MediaSubType.MPEG2_DVD;
        } else if(destinationSubType==MediaSubType.TBONE_MPEG4_PSP_SP) {
          // The hardware subtype is used only when bAllowHWAccel is true, but is_HW is set either
          // way, so the directory change below happens for both MPEG-4 variants.
          if(bAllowHWAccel) {
            destParams.subtype = MediaSubType.TBONE_MPEG4_PSP_HW;
          } else {
            destParams.subtype = MediaSubType.TBONE_MPEG4_PSP_SP;
          }
          is_HW = true;
        } else if(destinationSubType==MediaSubType.TBONE_MPEG4_SP) {
          if(bAllowHWAccel) {
            destParams.subtype = MediaSubType.TBONE_MPEG4_SP_HW;
          } else {
            destParams.subtype = MediaSubType.TBONE_MPEG4_SP;
          }
          is_HW = true;
        } else {
          // Any other codec Guid is passed to the converter unchanged.
          destParams.subtype = destinationSubType;
        }

        if(is_HW) {
          // HW encoders are instantiated using CLSIDs on tuner devices which are in the application's starting directory. 
          // WORKAROUND: change directory to temp path before instantiating a HW encoder object
          try {
            System.Environment.CurrentDirectory = System.IO.Path.GetTempPath();
          } catch { }
        }

        // Video output uses the stream major type with no format block, so subtype alone describes
        // the destination.
        destParams.majortype = MediaType.Stream;
        destParams.formattype = MediaFormatType.None;
        destParams.pUnk = IntPtr.Zero;
        destParams.cbFormat = 0;
        destParams.pbFormat = IntPtr.Zero;
        return;
      } else if(mediaType == MediaTypes.Image) {
        // Width and height must be stored as doubles in the profile for these casts.
        VideoInfoHeader2 imageInfo = new VideoInfoHeader2();
        imageInfo.bmiHeader.biWidth = (int)(double)profile[CompressionProfile.Param_IWidth];
        // Rounds down to a multiple of 8, e.g. a width of 722 gives remainder 2 and becomes 720.
        int diff = imageInfo.bmiHeader.biWidth % 8;
        if(diff != 0) {
          imageInfo.bmiHeader.biWidth -= diff; // some algorithm seems to dislike ..., 
        }
        imageInfo.bmiHeader.biHeight = (int)(double)profile[CompressionProfile.Param_IHeight];
        diff = imageInfo.bmiHeader.biHeight % 8;
        if(diff != 0) {
          imageInfo.bmiHeader.biHeight -= diff; // some algorithm seems to dislike ..., 
        }
        // The picture aspect ratio is taken from the rounded size, e.g. 720 × 576 gives 720:576.
        imageInfo.dwPictAspectRatioX = (uint) imageInfo.bmiHeader.biWidth;
        imageInfo.dwPictAspectRatioY = (uint) imageInfo.bmiHeader.biHeight;

        if(profile.Contains(CompressionProfile.Param_IPixelAspectRatio)) {
          double factor = (double)profile[CompressionProfile.Param_IPixelAspectRatio];
          // Encodes the pixel aspect ratio against a fixed 1000, e.g. a factor of 1.5 gives 1500
          // and 1000.
          imageInfo.bmiHeader.biXPelsPerMeter = (int) (factor * 1000);
          imageInfo.bmiHeader.biYPelsPerMeter = 1000;
          m_HandledParams.Add(CompressionProfile.Param_IPixelAspectRatio);
        } else {
          // 1-1 (for 320 x 240)
          imageInfo.bmiHeader.biXPelsPerMeter = imageInfo.bmiHeader.biWidth;
          // Without a pixel aspect ratio the resolution fields mirror the picture size, giving
          // square pixels.
          imageInfo.bmiHeader.biYPelsPerMeter = imageInfo.bmiHeader.biHeight;
        }
        // As with audio, the header is copied into task memory and handed over through pbFormat
        // and cbFormat.
        IntPtr buf = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VideoInfoHeader2)));
        Marshal.StructureToPtr(imageInfo, buf, false);

        destParams.majortype = MediaType.Image;
        destParams.subtype = MediaSubType.RGB32;
        destParams.formattype = MediaFormatType.VideoInfo2;  // VideoInfo2
        destParams.cbFormat = (uint) Marshal.SizeOf(typeof(VideoInfoHeader2));
        destParams.pbFormat = buf;
      }
    }
    #endregion

    #region Internal Variables
    // TBone event codes
    const int TBoneEventDone = 1;
    /// <summary>
    /// Event codes that Notify compares against: 1 means done, 2 means canceled; anything else is
    /// treated as failure.
    /// </summary>
    const int TBoneEventCanceled = 2;

    // TBone
    IMediaConverter m_Transcoder;

    /// <summary>
    /// Parameter interface of the converter, used for title, size, aspect ratio, bitrates and frame
    /// rate.
    /// </summary>
    IParameters m_Params;

    IMediaControl m_MediaControl;
      
    IMediaSeeking m_MediaSeeking;


    // event handling
    UCOMIConnectionPoint m_ConnectionPoint;
    /// <summary>
    /// Connection cookie from Advise; 0 means no active connection.
    /// </summary>
    int m_Cookie;
    /// <summary>
    /// Source length in the converter's seek units, cached at start and reset to 0 by Stop;
    /// Progress divides by it.
    /// </summary>
    long m_Duration;
    /// <summary>
    /// Both flags make Progress return 0; m_bIsCanceling is only changed under m_StateLock.
    /// </summary>
    bool m_bIsStarting = false;
    bool m_bIsCanceling = false;
    /// <summary>
    /// Lock object shared by Progress and Cancel.
    /// </summary>
    object m_StateLock = new object();
    #endregion
  }
}
