/*
 * Aliases each transport action to its PlayerCapabilities flag, so a handler can test support
 * against the current capabilities with one named constant.
 */
namespace WELTETIX.Misc.Media
{
  // The transport names the TV window's handler tests on IMediaPlayer.CurrentCapabilities.
  public static class MediaPlayerCapabilities
  {
    /// <summary>
    /// Being const, each alias is fixed at compile time to its flag's value.
    /// </summary>
    public const PlayerCapabilities Play = PlayerCapabilities.CanPlay;
    public const PlayerCapabilities Pause = PlayerCapabilities.CanPause;
    public const PlayerCapabilities StepForward = PlayerCapabilities.CanJumpStepFw;
    public const PlayerCapabilities StepBackward = PlayerCapabilities.CanJumpStepBw;
    public const PlayerCapabilities JumpStart = PlayerCapabilities.CanJumpStart;
    public const PlayerCapabilities JumpEnd = PlayerCapabilities.CanJumpEnd;
  }
}
