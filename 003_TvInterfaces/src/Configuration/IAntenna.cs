using System.Collections.Generic;
using Interop.TaldeVel;

namespace WELTETIX.TV.Configuration
{
  /// <summary>
  /// IAntenna interface into NPCTV antenna property collection.
  /// </summary>
  public interface IAntenna
  {
    /// <summary>
    /// Gets the unique Id of the antenna.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// Gets the unique configuration name of the antenna.
    /// </summary>
    string ConfigurationName { get; }

    /// <summary>
    /// Gets or sets the user-friendly name of the antenna.
    /// </summary>
    string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the type of the antenna.
    /// </summary>
    _AntennaType Type { get; set; }

    /// <summary>
    /// Gets the list of LNBs of the antenna.
    /// </summary>
    IList<ILnb> Lnbs { get; }
  }
}
