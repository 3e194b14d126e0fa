namespace WELTETIX.TV.PvrManager
{
  /// <summary>
  /// The base class used to specify properties of objects to be retrieved.
  /// </summary>
  public class PvrMgrObjDesc
  {
    /// <summary>
    /// Initializes the object with a source name.
    /// </summary>
    /// <param name="sourceName"></param>
    public PvrMgrObjDesc(string sourceName) : this(sourceName, -1) {}

    /// <summary>
    /// Initializes the object with a tuner type.
    /// </summary>
    /// <param name="tunerType"></param>
    public PvrMgrObjDesc(int tunerType) : this(null, tunerType) {}

    /// <summary>
    /// Initializes the object with a source name and a tuner type.
    /// </summary>
    /// <param name="sourceName"></param>
    /// <param name="tunerType"></param>
    public PvrMgrObjDesc(string sourceName, int tunerType)
    {
      // The single-argument constructors mark the missing part with a null source name or with
      // tuner type -1. Consumers must treat those values as "not given".
      SourceName = sourceName;
      TunerType = tunerType;
    }

    /// <summary>
    /// Gets the source name of the object.
    /// </summary>
    public string SourceName { get; private set; }

    /// <summary>
    /// Gets the tuner type.
    /// </summary>
    public int TunerType { get; private set; }
  }
}
