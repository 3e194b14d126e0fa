namespace WELTETIX.TV
{
  /// <summary>
  /// An object which implements IInitializable interface may participate in System wide initialization.
  /// </summary>
  public interface IInitializable
  {
    /// <summary>
    /// Initialize the object.
    /// </summary>
    /// <param name="config">Reference to the Initialization data given by caller.</param>
    void Initialize(IInitializationData config);

    /// <summary>
    /// Terminates the object (i.e. closes all used resources).
    /// </summary>
    /// <param name="config">Reference to the Initialization data given by caller for validation.</param>
    void Terminate(IInitializationData config);
  }
}
