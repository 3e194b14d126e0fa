/*
 * Lists forward error correction methods, bounded by NotSet and Max.
 */
namespace WELTETIX.Misc.Media
{
  public enum FecMethod
  {
    NotSet = -1,
    NotDefined = 0,
    Viterbi = 1,
    ReedSolomon_204_188 = 2,
    Max = 3,
  }
}
