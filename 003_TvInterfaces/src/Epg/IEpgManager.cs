/*
 * Declares how TV channels are tied to EPG providers. A TV channel id maps to an int provider id,
 * and providers are registered and looked up by that id. Time ranges, entry queries and updates
 * all take the TV channel id. Updates use the Begin/End asynchronous pattern, where EndUpdate
 * returns an int, and DataChanged signals new data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.Epg
{
  public interface IEpgManager
  {
    void               SetMapping(int tvChannelId, int epgProviderId);
    void               ClearMapping(int tvChannelId);
    int                GetMapping(int tvChannelId);
    void               Register(IEpgProvider provider);
    void               Unregister(IEpgProvider provider);
    IList<IEpgProvider> EpgProviders { get; }
    IEpgProvider       GetEpgProvider(int id);
    Range<DateTime>    GetTimeRange(int tvChannelId);
    IList<IEpgChannel>  EpgChannels { get; }
    void               GetEpgEntries(IList<IEpgEntry> list, int tvChannelId, Range<DateTime> timeRange, int maxCount);
    void               RemoveEntries(Range<DateTime> timeRange);
    IAsyncResult       BeginUpdate(int tvChannelId, Range<DateTime> timeRange, AsyncCallback callback);
    int                EndUpdate(IAsyncResult ar);
    event EventHandler DataChanged;
  }
}
