/*
 * Adds a language code, a subtitle type and two page numbers to the shared IMediaStream fields.
 */
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.PvrManager
{
  public interface ISubtitleStream : IMediaStream
  {
    string       LanguageCode { get;  }
    SubtitleType SubtitleType { get;  }
    int          SubtitlePage { get; }
    int          AncillaryPage { get; }
  }
}
