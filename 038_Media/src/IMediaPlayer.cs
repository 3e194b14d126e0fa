/*
 * Declares read-only contracts that describe audio, video and text streams. It also declares a
 * renderer contract that exposes a filter and a mode, and accepts window, position and repaint
 * requests.
 */
using System;
using System.Drawing;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.DirectShow;

namespace WELTETIX.Misc.Media
{
  public interface IAudioInformation
  {
    int SampleRate { get; }

    int Bitrate { get; }

    int Channels { get; }

    string Language { get; }

    AudioType Type { get; }

    AudioFormat Format { get; }
  }


  public interface ITextInformation
  {
    string Language { get; }
  }


  public interface IVideoInformation
  {
    Size Size { get; }

    int Bitrate { get; }

    Fraction Framerate { get; }

    Fraction AspectRatio { get; }

    PreviewFormat Format { get; }
  }


  public interface IVideoRenderer
  {
    IBaseFilter Filter { get; }

    VideoRendererMode Mode { get; }

    /// <summary>
    /// Returns size and aspect ratio through out parameters, so both are assigned whenever the call
    /// returns normally.
    /// </summary>
    void GetVideoInfo(out Size videoSize, out Fraction videoAspectRatio);

    void RepaintVideo(IntPtr hWnd, IntPtr hDC);

    void SetVideoPosition(Rectangle srcRect, Rectangle dstRect);

    void SetVideoWindow(IntPtr hWnd);
  }
}
