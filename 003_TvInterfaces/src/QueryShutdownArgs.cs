namespace WELTETIX.TV
{
  /// <summary>
  /// Params passed to a QueruShutdown operation.
  /// </summary>
  public class QueryShutdownArgs
  {
    ///<summary>
    /// Initializes the params with a Force Shutdown parameter.
    ///</summary>
    ///<param name="forceShutdown">Set this to true if the force shutdown operation is in progress.</param>
    public QueryShutdownArgs(bool forceShutdown)
    {
      // WantsToKeepAlive starts false and ShutdownMessage starts null until a client sets them.
      // Clients should not override a value already set by another client.
      IsForceShutdown = forceShutdown;
    }

    /// <summary>
    /// Gets the forceShutdown setting.
    /// </summary>
    public bool IsForceShutdown { get; private set; }

    /// <summary>
    /// Gets or sets the parameter to keep the caller alive.
    /// </summary>
    public bool WantsToKeepAlive { get; set; }

    /// <summary>
    /// Gets or sets the reason why we cannot shutdown.
    /// </summary>
    public string ShutdownMessage { get; set; }
  }
}
