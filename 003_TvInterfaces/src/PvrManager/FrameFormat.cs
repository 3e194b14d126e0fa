/*
 * Seven frame layouts, numbered 0 to 6. IRecorder.TopField is typed with this enum.
 */
namespace WELTETIX.TV.PvrManager
{
  public enum FrameFormat
  {
    Progressive,
    Interlaced,
    TopFirst,
    BottomFirst,
    FieldsStacked,
    TopFirstStacked,
    BottomFirstStacked
  }
}
