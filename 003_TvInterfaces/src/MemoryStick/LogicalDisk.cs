using System;

namespace WELTETIX.TV.MemoryStick
{
  /// <summary>
  /// A logical disk on a MemoryStick device.
  /// </summary>
  public class LogicalDisk
  {
    /// <summary>
    /// Initializes a MemoryStick logical disk.
    /// </summary>
    /// <param name="path">The logical path of this logical disk.</param>
    /// <param name="volumeName">The volume name of this logical disk.</param>
    /// <param name="associatedPvrId">The id of the corresponding PvrDevice (Device) instance.</param>
    public LogicalDisk(String path, String volumeName, String associatedPvrId)
    {
      // Values are stored as given, with no checks. Because the setters are private, they are
      // fixed after construction.
      Path = path;
      VolumeName = volumeName;
      AssociatedPvrId = associatedPvrId;
    }

    /// <summary>
    /// Gets the path of this logical disk.
    /// </summary>
    public String Path { get; private set; }

    /// <summary>
    /// Gets the volume name of this logical disk.
    /// </summary>
    public String VolumeName { get; private set; }

    /// <summary>
    /// Gets the Id of the corresponding MemoryStickPvr (PvrDevice) instance.
    /// </summary>
    public String AssociatedPvrId { get; private set; }

    /// <summary>
    /// Creates a string representation of this logical disk instance.
    /// </summary>
    public override string ToString()
    {
      // For example, path "E:", volume "Stick" and id "3" give "E: (Stick) - 3". A null member
      // prints as empty text.
      return String.Format("{0} ({1}) - {2}", Path, VolumeName, AssociatedPvrId);
    }
  }
}
