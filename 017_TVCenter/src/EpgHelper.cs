using System;
using System.Collections.Generic;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Epg;
using WELTETIX.Misc.Util;

namespace TvApp
{
  public class EpgHelper
  {
    /// <summary>
    /// Looks up current and next EPG entries for one device channel within the day after utcNow.
    /// Returns true only when both are found; current may still be set on a false return.
    /// </summary>
    public static bool GetNearEpg(int deviceChannelId, DateTime utcNow, out IEpgEntry current, out IEpgEntry next)
    {
      current = null;
      next = null;
      IEpgManager epgManager = PublicInterface.Get<IEpgManager>();
      if (epgManager == null)
        return false;

      Range<DateTime> range = new Range<DateTime>(utcNow, utcNow.AddDays(1.0));
      List<IEpgEntry> entries = new List<IEpgEntry>();
      epgManager.GetEpgEntries(entries, deviceChannelId, range, 4);
      // The first entry must cover utcNow, with both bounds inclusive; otherwise both outs stay
      // null.
      if ((entries.Count > 0) && (entries[0].StartTime <= utcNow) && (entries[0].EndTime >= utcNow))
      {
        current = entries[0];
        for (int i = 1; i < entries.Count; i++)
        {
          // Only an entry that starts exactly when current ends counts as next, so a gap leaves
          // next null.
          if (current.EndTime == entries[i].StartTime)
          {
            next = entries[i];
            break;
          }
        }
      }
      return ((current != null) && (next != null));
    }
    /// <summary>
    /// Determines virtual channel current and next EPG entries.
    /// </summary>
    /// <param name="channel">A <see cref="IChannelBase"/> object which represents a <see cref="VirtualChannel"/>.</param>
    /// <param name="utcNow">The current time in UTC format.</param>
    /// <param name="current">If successfully, the current EPG entry, null otherwise.</param>
    /// <param name="next">If successfully, the next EPG entry, null otherwise.</param>
    /// <returns><c>true</c> and EPG entries for this channel are available or <c>false</c> otherwise.</returns>
    public static bool GetNearEpg(IChannelBase channel, DateTime utcNow, out IEpgEntry current, out IEpgEntry next)
    {
      current = null;
      next = null;
      if ((channel == null) || (channel.ChannelType != ChannelType.Virtual))
        return false;

      WELTETIX.TV.Configuration.IConfiguration configuration = null;
      if (App.Current != null)
        configuration = App.Current.TvContext.Configuration;
      if (configuration == null)
        return false;

      IEpgEntry current2 = null;
      IEpgEntry next2 = null;

      int channelId = ChannelHelper.GetVirtualChannelId(channel);
      int[] deviceChannels = configuration.ChannelManager.ChannelGetDeviceChannels(channelId);

      foreach (int deviceChannelId in deviceChannels)
      {
        // The first device channel yielding both entries wins, and its own pair is returned.
        if (GetNearEpg(deviceChannelId, utcNow, out current, out next))
          return true;
        // The outs are overwritten on each pass, so the earliest partial results are kept here.
        if (current2 == null)
          current2 = current;
        if (next2 == null)
          next2 = next;
      }

      // With no device channels both stay null. Otherwise they fall back to the earliest partial
      // results, which may come from different device channels.
      if (current == null)
        current = current2;
      if (next == null)
        next = next2;
      return ((current != null) && (next != null));
    }
  }
}
