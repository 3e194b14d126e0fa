/*
 * Sets up recording tasks with defaults from the app's SettingsBag, names them after the current
 * EPG programme, and works out the file path a recording is written to. CreateRecordingTask makes
 * a one-off scheduled task and CreateInstantRecordingTask makes a task that starts now. Once a
 * task has a source, SetDefaultDisplayName can give it a name. RecordingPathResolver then builds
 * the path from that name, or from a channel-and-time fallback, under the audio or the video
 * folder.
 */
using System;
using System.IO;

using WELTETIX.TV.Channels;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Record;
using WELTETIX.TV.Tasks;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.IO;

namespace TvApp
{
  public class RecordHelper
  {
    public static IRecordingTask CreateRecordingTask()
    {
      App app = App.Current;
      SettingsBag settingsBag = app.SettingsBag;

      IRecordingTask recordingTask = new RecordingTask(app.TvContext.Configuration);
      recordingTask.RealStartTime = DateTime.Now;
      recordingTask.RealDuration = settingsBag.RecordingTaskDuration;
      // DayOfWeek numbers Sunday as 0, so the shift sets exactly one bit for today; on a Wednesday
      // (3) this gives 1 << 3 = 8.
      recordingTask.DaysOfWeek = (DaysOfWeek)(1 << (int)DateTime.Now.DayOfWeek);
      // An expiry of today together with ExpireCount 1 limits the task to a single run today.
      recordingTask.ExpireDate = DateTime.Now.Date;
      recordingTask.ExpireCount = 1;

      recordingTask.StartOffset = settingsBag.RecordingTaskStartOffset;
      recordingTask.EndOffset = settingsBag.RecordingTaskEndOffset;
      recordingTask.ShutdownType = settingsBag.RecordingTaskShutdownType;

      return recordingTask;
    }

    public static IRecordingTask CreateInstantRecordingTask()
    {
      App app = App.Current;
      SettingsBag settingsBag = app.SettingsBag;

      IRecordingTask recordingTask = new InstantRecordingTask(app.TvContext.Configuration);
      recordingTask.RealStartTime = DateTime.Now;
      recordingTask.RealDuration = settingsBag.RecordingTaskDuration;

      // Unlike the scheduled task, the instant task ignores the configured offsets, so it starts
      // and stops exactly at its real times.
      recordingTask.StartOffset = TimeSpan.Zero;
      recordingTask.EndOffset = TimeSpan.Zero;
      recordingTask.ShutdownType = settingsBag.RecordingTaskShutdownType;

      return recordingTask;
    }

    /// <summary>
    /// Sets DisplayName to the filename-safe title of the EPG entry found for the task's start. The
    /// name stays unchanged if the source is not a channel or is an input channel. It also stays
    /// unchanged if the channel maps to no Channel, is not television, or has no titled entry.
    /// </summary>
    public static void SetDefaultDisplayName(IRecordingTask recordingTask)
    {
      IRecordingSettings recordingSettings = recordingTask.Settings;
      IChannelBase channel = recordingSettings.Source as IChannelBase;
      if (channel == null || channel is IInputChannel)
      {
        return;
      }

      IChannelBase strippedChannel = channel;
      if (strippedChannel is DeviceChannel)
      {
        // The EPG lookup needs the plain channel, so a device channel is first mapped to its
        // Channel through the channel manager; the result may be null.
        strippedChannel = ChannelHelper.DeviceChannel2Channel(App.Current.TvContext.ChannelManager, strippedChannel, typeof(Channel));
      }
      if (strippedChannel == null || strippedChannel.ChannelType != ChannelType.Television)
      {
        return;
      }

      IEpgEntry epgEntry, epgEntryNext;
      // RealStartTime is local time and is converted to UTC for the EPG query; only the current
      // entry is used, and the next one is ignored.
      EpgHelper.GetNearEpg(strippedChannel, recordingTask.RealStartTime.ToUniversalTime(), out epgEntry, out epgEntryNext);

      if (epgEntry != null && !string.IsNullOrEmpty(epgEntry.Title))
      {
        recordingTask.DisplayName = FileHelper.ValidateFilename(epgEntry.Title);
      }
    }
  }

  public class RecordingPathResolver : IRecordingPathResolver
  {
    private SettingsBag m_SettingsBag;

    public RecordingPathResolver(SettingsBag bag)
    {
      m_SettingsBag = bag;
    }

    public string GetResolvedPath(IRecordingTask recordingTask)
    {
      IRecordingSettings recordingSettings = recordingTask.Settings;
      IChannelBase channel = recordingSettings.Source as IChannelBase;
      // A source that is not a channel is treated as television, so its file goes to the video
      // folder.
      ChannelType channelType = (channel != null) ? channel.ChannelType : ChannelType.Television;
      string folderPath = (channelType == ChannelType.Radio) ? m_SettingsBag.AudioRecordingFolderPath : m_SettingsBag.VideoRecordingFolderPath;
      string name = recordingTask.DisplayName;
      if (string.IsNullOrEmpty(name))
      {
        // The fallback name is the channel name plus the local time. For example, channel "X" at
        // 9:05:03 gives "X_YYYY-MM-DD_09-05-03", with a four-digit year and two-digit fields;
        // without a channel the name starts with "_".
        DateTime now = DateTime.Now;
        name = string.Format("{0}_{1,4:0000}-{2,2:00}-{3,2:00}_{4,2:00}-{5,2:00}-{6,2:00}", (channel != null) ? channel.DisplayName : string.Empty,
          now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
      }
      else if ((recordingTask.Flags & TaskFlags.ExecutionCountAsPostfix) != 0)
      {
        // With ExecutionCountAsPostfix set, a name "News" at execution count 3 becomes "News 3",
        // so repeated runs of one task write to different files.
        name = string.Format("{0} {1}", name, recordingTask.ExecutionCount.ToString());
      }
      // The name is cleaned here with "_" as the replacement, because the fallback and postfix
      // forms were never cleaned. The extension is always ".mpeg", whatever the channel type.
      name = FileHelper.ValidateFilename(name, "_");

      return Path.Combine(folderPath, string.Format("{0}.mpeg", name));
    }
  }
}
