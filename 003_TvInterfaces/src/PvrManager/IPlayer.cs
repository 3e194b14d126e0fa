/*
 * A playback device object built on the channel object. It holds the PvrControl graph and switches
 * timeshift mode asynchronously with a finished callback. It exposes position, volume, signal
 * readings and video output settings, and can take a snapshot.
 */
using System;
using System.Drawing;
using Interop.TaldeVel;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.PvrManager
{
  public interface IPlayer : IPvrChannelObj, IDisposable
  {
    // graph state
    IPvrControl3        PvrControl { get; set; }
    // timeshifting
    IAsyncResult        SetTimeshiftMode(bool bEnable, EventHandlerT<Object, Object> finished);
    Boolean             IsTimeshiftMode { get; }
    // playback
    Int64               CurrentPosition { get; set; }
    Int64               MinPosition { get; }
    Int64               MaxPosition { get; }
    // audio
    Int32               Volume { get; set; }
    Boolean             IsMuted  { get; set; }
    // signal
    Int32               SignalStrength { get; }
    Int32               SignalQuality { get; }
    Int32               TransportStreamQuality { get; }
    // video
    Int32               Brightness { get; set; }
    Int32               Contrast { get; set; }
    Int32               Saturation { get; set; }
    Int32               Hue { get; set; }
    /// <summary>
    /// Size is read-only here, while IRecorder.Size is settable.
    /// </summary>
    Size                Size {get; }
    Fraction            AspectRatio {get; }
    Rectangle           DestRect { get; set; }
    Rectangle           ZoomRect { get; set; }
    DVResolution        Resolution { get; set; }
    Interlace           Interlacing { get; set; }
    bool                LetterBox { get; set; }
    bool                PreferDXVA { get; set; }
    bool                PreferSPDIF { get; set; }
    PreviewFormat       PreviewFormat { get; }
    VideoRendererMode   VideoRendererMode { get; set;}
    String              DestinationPath { get; set;}

    /// <summary>
    /// Bitmap holds GDI+ resources and implements IDisposable, so whoever keeps the returned image
    /// needs to dispose it.
    /// </summary>
    Bitmap       Snapshot();
  }
}
