/*
 * One selectable recording profile: a name and description for display, plus the video and audio
 * information for encoding.
 */
using System;
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.Record
{
  public interface IRecordingProfile
  {
    // identification for UI
    String       DisplayName { get; }
    String       Description  { get; }
    // encoding parameters
    IVideoInformation    VideoInformation  { get; }
    IAudioInformation    AudioInformation  { get; }

  }
}
