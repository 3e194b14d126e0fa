using System.ComponentModel;

namespace WELTETIX.TV
{
  /// <summary>
  /// Manages auto start, suspend prevention and shutdown. Auto start and prevent-suspend clients
  /// are registered by string id, while shutdown clients are registered as instances.
  /// CheckForShutdown passes allowUI on to each client's QueryShutdown, whereas ForceShutdown
  /// queries no client at all.
  /// </summary>
  public interface ILifeTimeManager : INotifyPropertyChanged
  {
    #region AutoStart

    /// <summary>
    /// Registers an auto start client.
    /// </summary>
    /// <param name="id"></param>
    void AutoStartRegister(string id);

    /// <summary>
    /// Removes an AutoStart client from the manager.
    /// </summary>
    /// <param name="id"></param>
    void AutoStartUnregister(string id);

    /// <summary>
    /// Gets wether the application's service should be started automatically when the OS is booted.
    /// </summary>
    bool IsAutoStartEnabled { get; }

    #endregion

    #region PreventSuspend

    /// <summary>
    /// Registers a client thread. When there is at least one client, no suspend operation can happen.
    /// </summary>
    /// <param name="id"></param>
    void PreventSuspendRegister(string id);

    /// <summary>
    /// Removes a client thread from the manager.
    /// </summary>
    /// <param name="id"></param>
    void PreventSuspendUnregister(string id);

    /// <summary>
    /// Gets the PreventSuspend setting.
    /// </summary>
    bool IsPreventSuspendEnabled { get; }

    #endregion

    #region Life Time Management

    /// <summary>
    /// Registers a client that will participate in query shutdown operations.
    /// </summary>
    /// <param name="client"></param>
    void RegisterClient(ILifeTimeManagerClient client);

    /// <summary>
    /// Removes a client from the manager.
    /// </summary>
    /// <param name="client"></param>
    void UnregisterClient(ILifeTimeManagerClient client);

    /// <summary>
    /// Checks the status of the application, checks when the last user input was, for example.
    /// </summary>
    /// <param name="allowUI">Parameter is propagated to Client's QueryShutdown operation.</param>
    void CheckForShutdown(bool allowUI);

    /// <summary>
    /// Forces the SHutdown operation, without querying any clients.
    /// </summary>
    void ForceShutdown();

    #endregion
  }
}
