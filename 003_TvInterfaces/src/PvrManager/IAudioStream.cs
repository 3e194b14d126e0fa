/*
 * Adds a language code and an AudioType to the stream fields shared through IMediaStream.
 */
using System;
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.PvrManager
{
  public interface IAudioStream : IMediaStream
  {
    String    LanguageCode    { get;  }
    AudioType AudioType       { get; }
  }
}
