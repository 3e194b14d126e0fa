/*
 * Classifies media streams as video, audio or subtitle, with Unknown as zero.
 */
namespace WELTETIX.Misc.Media
{
  public enum FFMpegCodecType
  {
    Unknown = 0,
    Video,
    Audio,
    SubTitle
  }
}
