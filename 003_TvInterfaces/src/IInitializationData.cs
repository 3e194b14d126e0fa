using WELTETIX.Misc.Util;

namespace WELTETIX.TV
{
  /// <summary>
  /// This interface contains data used in Initialize and Terminate operations of IInitializable interface.
  /// It is extended by higher level interfaces containing information relevant to this level.
  /// </summary>
  public interface IInitializationData
  {
    /// <summary>
    /// Gets a reference to the settings.
    /// </summary>
    ISettings Settings { get; }

    /// <summary>
    /// Gets the path to the folder containing user specific files.
    /// </summary>
    string UserSettingsFolder { get; }

    /// <summary>
    /// Gets the path to settings files owned by this application or such data that affects every user.
    /// </summary>
    string AppSettingsFolder { get; }
  }
}
