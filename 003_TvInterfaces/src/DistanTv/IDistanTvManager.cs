using System.ComponentModel;

namespace WELTETIX.TV.DistanTv
{
  /// <summary>
  /// Interface for components responsible for managing DistanTV.
  /// </summary>
  public interface IDistanTvManager : INotifyPropertyChanged
  {
    /// <summary>
    /// Gets whether the server is running.
    /// </summary>
    bool IsServerRunning { get; }

    /// <summary>
    /// Starts the server if not already started.
    /// </summary>
    void StartServer();

    /// <summary>
    /// Stops (if running) then starts the server anew.
    /// </summary>
    void RestartServer();

    /// <summary>
    /// Stops the server, does nothing if it isn't running.
    /// </summary>
    void StopServer();

    /// <summary>
    /// Gets the IP port the server is using.
    /// </summary>
    int ServerPort { get; }

    /// <summary>
    /// Gets whether the functionality is currently available.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Converts our channels into the specific serialized XML channel file for the player.
    /// </summary>
    void UpdateChannelLists();
  }
}
