/*
 * A device object that records the current channel to DestinationPath. The container format and
 * the video and audio encoder settings are plain get/set properties layered on the channel object.
 */
using System;
using System.Drawing;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.PvrManager
{
  /// <summary>
  /// Seven formats, mpeg_ps 0 to mpa 6. The second set of names aliases them; for example, Ts is 2
  /// and Pcm is 6.
  /// </summary>
  public enum RecordingFormat
  {
    mpeg_ps, 
    mpeg_ps_direct,
    mpeg_ts,
    divx,
    dvd,
    mp4,
    mpa,
    Mpeg = mpeg_ps, Mpeg1 = mpeg_ps_direct, Ts = mpeg_ts, Avi = divx, Mpg = dvd, Mp4 = mp4, Pcm = mpa
  }

  /// <summary>
  /// Keep this interface in sync with the AvTuner1 interface defined in AvTuner1.cpp
  /// </summary>
  public interface IRecorder : IPvrChannelObj, IDisposable
  {
    // recording format
    RecordingFormat     RecordingFormat { get; set; }
    // output file
    String              DestinationPath { get; set; }
    // video codec
    Size                Size { get; set; }
    /// <summary>
    /// TopField is a FrameFormat, while Interlaced is a separate Boolean, so the two are set
    /// independently.
    /// </summary>
    FrameFormat         TopField { get; set; }
    Boolean             Interlaced { get; set; }
    Int32               FrameRate { get; set; }
    // mpeg 1
    Int32               Type { get; set; }
    Int32               GopSize { get; set; }
    Boolean             GopClosed { get; set; }
    Int32               MinQuant { get; set; }
    // video options
    Int32               Quality { get; set; }
    Boolean             VariableBitRate { get; set; }
    Int32               AverageBitRate { get; set; }
    Int32               MaximumBitRate { get; set; }
    Int32               LimiterBits { get; set; }
    Int32               LimiterLength { get; set; }
    Int32               IPDistance { get; set; }
    // audio options
    Int32               AudioSampleRate { get; set; }
    Int32               AudioBitPerSample { get; set; }
    Int32               AudioBitRate { get; set; }
    Boolean             AudioCRC { get; set; }
    Int32               AudioQuality { get; set; }
    Int32               AudioMode { get; set; }
    Int32               AudioFormat { get; set; }
  }
}
