namespace WELTETIX.TV
{
  /// <summary>
  /// Interface to be implemented by external clients.
  /// </summary>
  public interface ILifeTimeManagerClient
  {
    /// <summary>
    /// A query if a shutdown operation is performed.
    /// Clients must explicitly return true for "WantsToKeepAlive".
    /// </summary>
    /// <param name="manager">Reference to the calling object.</param>
    /// <param name="args">Params exchanged with the call. If already set by another client, clients should not override this.</param>
    void QueryShutdown(ILifeTimeManager manager, QueryShutdownArgs args);
  }
}
