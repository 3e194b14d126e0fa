using System;

namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// IEpgChannel interface to retrieve EPG channel information.
  /// </summary>
  public interface IEpgChannel
  {
    /// <summary>
    /// Gets channel Id.
    /// </summary>
    Int64 Id { get; }

    /// <summary>
    /// Gets the provider Id.
    /// </summary>
    Int32 ProviderId { get; }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Gets the original network Id.
    /// </summary>
    Int32 OriginalNetworkId { get; }

    /// <summary>
    /// Gets the transport stream Id.
    /// </summary>
    Int32 TransportStreamId { get; }

    /// <summary>
    /// Gets teh service Id.
    /// </summary>
    Int32 ServiceId { get; }
  }
}
