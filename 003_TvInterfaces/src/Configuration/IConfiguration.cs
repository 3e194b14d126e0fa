using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IConfiguration interface into NPCTV configuration property collection.
  /// </summary>
  public interface IConfiguration : IInitializable
  {
    /// <summary>
    /// Gets the unique Id of the configuration.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets the name of the configuration.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets or sets the user-friendly name of the configuration.
    /// </summary>
    string DisplayName { get; set; }

    /// <summary>
    /// Gets the antenna configuration manager.
    /// </summary>
    IAntennaConfigManager AntennaConfigManager { get; }

    /// <summary>
    /// Gets the input configuration manager.
    /// </summary>
    IInputConfigManager InputConfigManager { get; }

    /// <summary>
    /// Gets the channel checker.
    /// </summary>
    IChannelChecker ChannelChecker { get; }

    /// <summary>
    /// Gets the channel manager.
    /// </summary>
    IChannelManager ChannelManager { get; }

    /// <summary>
    /// Gets the channel mapper.
    /// </summary>
    IChannelMapper ChannelMapper { get; }

    /// <summary>
    /// Gets the PVR manager.
    /// </summary>
    IPvrManager PvrManager { get; }
  }
}
