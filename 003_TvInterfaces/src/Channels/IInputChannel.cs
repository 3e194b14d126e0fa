using Interop.TaldeVel;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// IInputChannel interface into NPCTV input channel property collection.
  /// </summary>
  public interface IInputChannel : IChannelBase
  {
    /// <summary>
    /// Gets the device name.
    /// </summary>
    string DeviceName { get; }

    /// <summary>
    /// Gets the input name.
    /// </summary>
    string InputName { get; }

    /// <summary>
    /// Gets the _analogVideoStandard flag. Since this is input only, it can be a combination
    /// of all flags.
    /// </summary>
    tagAnalogVideoStandard VideoStandard { get; }
  }
}
