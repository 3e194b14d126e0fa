/*
 * Describes one EPG source: its id, type and capability flags. It keeps its own mapping from an
 * int TV channel id to a long EPG channel id, and its queries and updates are keyed by that long
 * id. Entries are written into a list the caller passes in, and a single entry is fetched by a
 * long entry id.
 */
using System;
using System.Collections.Generic;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.Epg
{
  /// <summary>
  /// Flags enum with implicit values None 0, TipOfTheDay 1 and PrimeTime 2. A member added without
  /// an explicit value would get 3, which overlaps both bits.
  /// </summary>
  [Flags()]
  public enum ProviderCapabilities
  {
    None       = 0,
    TipOfTheDay,
    PrimeTime
  }

  public enum ProviderType
  {
    Broadcast,
    Premium,
    Eit = Broadcast, EpgProviderBroadcast = Broadcast
  }

  public enum ProviderId
  {
    Broadcast  = 1,
    GIST,
    tvtv,
  }

  public interface IEpgProvider
  {
    int                     Id { get; }
    ProviderType            Type { get; }
    ProviderCapabilities    Capabilities { get; }
    bool                    IsAvailable { get; }
    void                    SetMapping(int tvChannelId, long epgChannelId);
    long                    GetMapping(int tvChannelId);
    void                    ClearMapping(int tvChannelId);
    Range<DateTime>         GetTimeRange(long epgChannelId);
    IList<IEpgChannel>      EpgChannels { get; }
    void                    GetEpgEntries(IList<IEpgEntry> list, long epgChannelId, Range<DateTime> timeRange, int maxCount);
    IEpgEntry               GetEpgEntry(long epgEntryId);
    void                    RemoveEntries(Range<DateTime> timeRange);
    IAsyncResult            BeginUpdate(long epgChannelId, Range<DateTime> timeRange, AsyncCallback callback);
    int                     EndUpdate(IAsyncResult ar);
    event EventHandler      DataChanged;
  }
}
