using System;
using System.Collections.Generic;

namespace WELTETIX.TV.Channels
{
  /// <summary>
  /// IChannelListFilter interface into NPCTV channel list filter property collection.
  /// </summary>
  public interface IChannelListFilter
  {
    /// <summary>
    /// Gets the FilterOperand.
    /// </summary>
    FilterOperand Operand { get; }

    /// <summary>
    /// Gets the ChannelType.
    /// </summary>
    ChannelType Type { get; }

    /// <summary>
    /// Gets the SqlCondition.
    /// </summary>
    string SqlCondition { get; }

    /// <summary>
    /// Gets the SubFilter.
    /// </summary>
    IList<IChannelListFilter> SubFilter { get; }

    /// <summary>
    /// Matches the specified IChannelList instance with the FilterCriteria of this IChannelListFilter instance.
    /// </summary>
    /// <param name="channelList">An IChannelList instance.</param>
    /// <returns>Returns true if succesful, else false.</returns>
    bool Match(IChannelList channelList);
  }
}
