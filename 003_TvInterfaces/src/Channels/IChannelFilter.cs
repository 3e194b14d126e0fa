using System;
using System.Collections.Generic;
using Interop.TaldeVel;
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// IChannelFilter interface into NPCTV channel filter property collection.
  /// </summary>
  public interface IChannelFilter
  {
    /// <summary>
    /// Gets the FilterOperand.
    /// </summary>
    FilterOperand Operand { get; }

    /// <summary>
    /// Gets the device name.
    /// </summary>
    string Device { get; }

    /// <summary>
    /// Gets the antenna.
    /// </summary>
    string Antenna { get; }

    /// <summary>
    /// Gets the ChannelType.
    /// </summary>
    ChannelType Type { get; }

    /// <summary>
    /// Gets the _TunerType flag to match.
    /// </summary>
    _TunerType Tuner { get; }

    /// <summary>
    /// Gets the ScrambleMode.
    /// </summary>
    ScrambleMode ScrambleMode { get; }

    /// <summary>
    /// Gets the SqlCondition.
    /// </summary>
    string SqlCondition { get; }

    /// <summary>
    /// Gets the SubFilter.
    /// </summary>
    IList<IChannelFilter> SubFilter { get; }

    /// <summary>
    /// Matches the specified IChannelBase instance with the FilterCriteria of this IChannelFilter instance.
    /// </summary>
    /// <param name="channelBase">An IChannelBase instance.</param>
    /// <returns>Returns true if successful, else false.</returns>
    bool Match(IChannelBase channelBase);
  }
}
