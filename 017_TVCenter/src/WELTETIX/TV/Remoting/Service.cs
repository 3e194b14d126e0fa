/*
 * Serves remote clients channel, EPG, recording-task and remote-user data by copying internal
 * objects into Remote* transfer objects, and relays change notifications back to them. Initialize
 * registers the instance with ServiceHost.Global. Only the call that brings the client count to
 * one attaches handlers to the channel, EPG and task events, and the Terminate that brings the
 * count to zero detaches them. Source events are forwarded asynchronously through delegate
 * BeginInvoke to ChannelsChanged, EpgEntriesChanged and RecordingTasksChanged, and any subscriber
 * whose handler throws is dropped. Task times go out as UTC and come back converted to local time.
 * Every EPG query uses provider 1 and maps a virtual channel through its device channels.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Runtime.Remoting.Lifetime;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Events;
using WELTETIX.TV.Epg;
using WELTETIX.TV.Helper;
using WELTETIX.TV.RemoteTv;
using WELTETIX.TV.Record;
using WELTETIX.TV.Tasks;
using WELTETIX.Translation;
using WELTETIX.WPFCore;
using TvApp;

namespace WELTETIX.TV.Remoting
{
  public class Service : MarshalByRefObject, IService
  {
    DateTime id = DateTime.Now;

    /// <summary>
    /// A null lease tells .NET Remoting never to expire this object, so it is not disconnected
    /// while clients hold references.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      // we want to live forever
      return null;
    }

    /// <summary>
    /// Must be paired with Terminate, because event subscription depends on ServiceHost's client
    /// count and not on this instance alone.
    /// </summary>
    public void Initialize()
    {
      ServiceHost.Global.Add(this);
      if (ServiceHost.Global.ClientCount == 1)
      {
        // first client, so we subscribe to events
        ServiceHost.Global.Configuration.ChannelManager.DeviceChannelsChanged += OnDeviceChannelsChanged;
        PublicInterface.Get<IEpgManager>().DataChanged += OnEpgDataChanged;
        TaskManager.Global.TaskListChanged += OnTaskListChanged;
        TaskManager.Global.TaskStateChanged += OnTaskStateChanged;
      }
    }

    public void Terminate()
    {
      ServiceHost.Global.Remove(this);
      if (ServiceHost.Global.ClientCount == 0)
      {
        // no more clients, so we unsubscribe
        ServiceHost.Global.Configuration.ChannelManager.DeviceChannelsChanged -= OnDeviceChannelsChanged;
        PublicInterface.Get<IEpgManager>().DataChanged -= OnEpgDataChanged;
        TaskManager.Global.TaskListChanged -= OnTaskListChanged;
        TaskManager.Global.TaskStateChanged -= OnTaskStateChanged;
      }
    }

    public IList<IRemoteChannelList> GetTvChannelLists()
    {
      // get all TV channel lists, hence don't include AV input channel list or AM radio channel list
      List<IChannelList> lists = new List<IChannelList>();
      ServiceHost.Global.Configuration.ChannelManager.ChannelListsGet(lists, typeof(ChannelList), null);
      IList<IRemoteChannelList> result = new List<IRemoteChannelList>();
      RemoteChannelList remote;
      foreach (IChannelList list in lists)
      {
        // Lists are fetched without a filter and narrowed here, so AV input and other non-TV lists
        // are excluded; only Id and DisplayName are copied.
        if (list.Type == ChannelType.Tv)
        {
          remote = new RemoteChannelList();
          remote.Id = list.Id;
          remote.DisplayName = list.DisplayName;
          result.Add(remote);
        }
      }
      return result;
    }

    public IList<IRemoteChannel> GetChannels(int channellistId)
    {
      // Zero means "all TV channels" and is delegated to the filtered overload.
      if (channellistId == 0)
      {
        return GetChannels();
      }
      List<IChannelBase> channels = new List<IChannelBase>();
      ServiceHost.Global.Configuration.ChannelManager.ChannelListGetChannels(channels, channellistId, typeof(WELTETIX.TV.Channels.Channel));
      // An unknown or empty list returns null, while the parameterless overload returns an empty
      // list.
      if (channels.Count == 0)
      {
        return null;
      }
      IList<IRemoteChannel> result = new List<IRemoteChannel>();
      RemoteChannel remote;
      foreach (IChannelBase channel in channels)
      {
        remote = new RemoteChannel();
        remote.Id = channel.Id;
        remote.DisplayName = channel.DisplayName;
        remote.MajorChannelNo = channel.MajorChannelNo;
        remote.MinorChannelNo = channel.MinorChannelNo;
        result.Add(remote);
      }
      return result;
    }

    public IList<IRemoteChannel> GetChannels()
    {
      // Filters are combined with And: TV channels only, plus the not-scrambled condition when the
      // DisableScrambledChannels setting is on.
      ChannelFilter filter = new ChannelFilter();
      filter.Operand = FilterOperand.And;
      filter.Type = ChannelType.Tv;
      SettingsBag settings = App.Current.SettingsBag;
      if (settings.DisableScrambledChannels)
      {
        filter.ScrambleMode = ScrambleMode.NotScrambled;
      }
      IList<IChannelBase> channels = new List<IChannelBase>();
      ServiceHost.Global.Configuration.ChannelManager.ChannelsGet(channels, typeof(WELTETIX.TV.Channels.Channel), filter);
      IList<IRemoteChannel> result = new List<IRemoteChannel>();
      RemoteChannel remote;
      foreach (IChannelBase channel in channels)
      {
        remote = new RemoteChannel();
        remote.Id = channel.Id;
        remote.DisplayName = channel.DisplayName;
        remote.MajorChannelNo = channel.MajorChannelNo;
        remote.MinorChannelNo = channel.MinorChannelNo;
        result.Add(remote);
      }
      return result;
    }

    public IList<IRemoteDeviceChannel> GetDeviceChannels(int channelId)
    {
      IList<IChannelBase> devChannels = new List<IChannelBase>();
      ServiceHost.Global.Configuration.ChannelManager.ChannelGetDeviceChannels(devChannels,typeof(WELTETIX.TV.Helper.DeviceChannel), channelId);
      IList<IRemoteDeviceChannel> result = new List<IRemoteDeviceChannel>();
      RemoteDeviceChannel remote;
      // The foreach casts each IChannelBase to IDeviceChannel, so an element that does not
      // implement it throws InvalidCastException.
      foreach (IDeviceChannel devChannel in devChannels)
      {
        remote = new RemoteDeviceChannel();
        remote.Id = devChannel.Id;
        remote.DisplayName = devChannel.DisplayName;
        remote.ServiceId = devChannel.ServiceId;
        remote.OriginalNetworkId = devChannel.OriginalNetworkId;
        remote.TransportStreamId = devChannel.TransportStreamId;
        result.Add(remote);
      }
      return result;
    }

    public event EventHandler ChannelsChanged;

    public void ShowChannel(int channelId)
    {
      // The channel is looked up on the calling thread. Showing it is queued on the UI dispatcher
      // at ApplicationIdle, and the method returns without waiting; the channel is passed on as
      // is, null included.
      IChannel channel = ServiceHost.Global.Configuration.ChannelManager.ChannelGet(channelId, typeof(AppChannel));
      App.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new EventHandlerT<IChannelBase>(ch => MasterControl.CmdShowChannel.Execute(ch)), channel);
    }

    public void GetEpgRange(out DateTime startTime, out DateTime endTime)
    {
      // -1 asks for the provider's global range rather than one channel's range.
      GetEpgRange(-1, out startTime, out endTime);
    }

    public void GetEpgRange(int channelId, out DateTime startTime, out DateTime endTime)
    {
      // Both outputs stay MinValue when the provider is missing or unavailable, when the range is
      // empty, or when no mapped device channel has data.
      startTime = endTime = DateTime.MinValue;
      IEpgProvider epgProvider = PublicInterface.Get<IEpgManager>().GetEpgProvider(1);
      if (epgProvider == null || !epgProvider.IsAvailable)
      {
        return;
      }
      if (channelId == -1)
      {
        // not specific for one channel, so we ask for global range
        Range<DateTime> range = epgProvider.GetTimeRange(-1);
        if (!range.IsEmpty)
        {
          startTime = range.Start;
          endTime = range.End;
          return;
        }
      }
      else
      {
        // get range for this channel
        int[] devChannelIds = ServiceHost.Global.Configuration.ChannelManager.ChannelGetDeviceChannels(channelId);
        // The first device channel that is mapped (not -1) and has a non-empty range wins. For
        // example, with device channels 11 and 12, where 11 is unmapped and 12 maps to EPG channel
        // 7 with data, channel 7's range is returned.
        foreach (int devChannelId in devChannelIds)
        {
          long epgChannelId = epgProvider.GetMapping(devChannelId);
          if (epgChannelId != -1)
          {
            Range<DateTime> range = epgProvider.GetTimeRange(epgChannelId);
            if (!range.IsEmpty)
            {
              startTime = range.Start;
              endTime = range.End;
              return;
            }
          }
        }
      }
    }

    public IList<IRemoteEpgEntry> GetEpgEntries(int channelId, DateTime startTime, DateTime endTime)
    {
      IEpgProvider epgProvider = PublicInterface.Get<IEpgManager>().GetEpgProvider(1);
      if (epgProvider == null || !epgProvider.IsAvailable)
      {
        return null;
      }
      IList<IEpgEntry> entries = new List<IEpgEntry>();
      int[] devChannelIds = ServiceHost.Global.Configuration.ChannelManager.ChannelGetDeviceChannels(channelId);
      // Entries accumulate in one list; the loop stops after the first mapped device channel that
      // yields entries and tries the next one when a mapping gives none.
      foreach (int devChannelId in devChannelIds)
      {
        long epgChannelId = epgProvider.GetMapping(devChannelId);
        if (epgChannelId != -1)
        {
          epgProvider.GetEpgEntries(entries, epgChannelId, new Range<DateTime>(startTime, endTime), 0);
          if (entries.Count > 0)
          {
            break;
          }
        }
      }
      IList<IRemoteEpgEntry> result = new List<IRemoteEpgEntry>();
      foreach (IEpgEntry entry in entries)
      {
        RemoteEpgEntry remote = CreateRemoteEpgEntry(entry);
        // CreateRemoteEpgEntry sets -1, so the requested virtual channel id is written back here.
        remote.ChannelId = channelId;
        result.Add(remote);
      }
      return result;
    }

    public IRemoteEpgEntry GetEpgEntry(long epgEntryId)
    {
      IEpgProvider epgProvider = PublicInterface.Get<IEpgManager>().GetEpgProvider(1);
      if (epgProvider == null || !epgProvider.IsAvailable)
      {
        return null;
      }
      IEpgEntry entry = epgProvider.GetEpgEntry(epgEntryId);
      if (entry == null)
      {
        return null;
      }
      RemoteEpgEntry remote = CreateRemoteEpgEntry(entry);
      // The virtual channel is found by a reverse lookup: every device channel is scanned for one
      // whose mapping equals the entry's EPG channel. The first match supplies VirtualChannelId,
      // otherwise ChannelId stays -1.
      remote.ChannelId = -1;
      IList<IDeviceChannel> devChannels = new List<IDeviceChannel>();
      ServiceHost.Global.Configuration.ChannelManager.DeviceChannelsGet(devChannels, typeof(WELTETIX.TV.Helper.DeviceChannel), null);
      foreach (IDeviceChannel devChannel in devChannels)
      {
        long epgChannelId = epgProvider.GetMapping(devChannel.Id);
        if (epgChannelId == entry.EpgChannelId)
        {
          remote.ChannelId = devChannel.VirtualChannelId;
          break;
        }
      }
      return remote;
    }

    public event EventHandler EpgEntriesChanged;

    public IRemoteRecordingTask CreateRecordingTask()
    {
      // Returns a new task in remote form; it is not added to TaskManager until AddRecordingTask
      // is called.
      IRecordingTask task = TvApp.RecordHelper.CreateRecordingTask();
      return CreateRemoteRecordingTask(task);
    }

    public IRemoteEditInfo AddRecordingTask(IRemoteRecordingTask task, EditOptions options)
    {
      IRecordingTask realTask = CreateRecordingTask(task);
      TvApp.RecordHelper.SetDefaultDisplayName(realTask);
      // Options are cast between the remote and internal enums by numeric value, so both enums
      // must keep matching values.
      IEditInfo info = TaskManager.Global.Add(realTask, (WELTETIX.TV.Tasks.EditOptions)options);
      return CreateRemoteEditInfo(info);
    }

    public IRemoteEditInfo UpdateRecordingTask(IRemoteRecordingTask task, EditOptions options)
    {
      // Null comes back when no task has that id or the task is not a recording task; in that case
      // no update is attempted.
      IRecordingTask real = UpdateRecordingTask(task);
      if (real == null)
      {
        return null;
      }
      IEditInfo info = TaskManager.Global.Update(real, (WELTETIX.TV.Tasks.EditOptions)options);
      return CreateRemoteEditInfo(info);
    }

    public void RemoveRecordingTask(long taskId)
    {
      TaskManager.Global.Remove(taskId);
    }

    public IList<IRemoteRecordingTask> GetRecordingTasks(TaskState state, DateTime startTime, DateTime endTime)
    {
      // TaskState is also cast by numeric value between the remote and internal enums.
      IList<ITask> tasks = TaskManager.Global.GetTasks(typeof(IRecordingTask), (WELTETIX.TV.Tasks.TaskState)state, startTime, endTime);
      PTrace.D1("{0} tasks", tasks.Count);
      IList<IRemoteRecordingTask> result = new List<IRemoteRecordingTask>();
      RemoteRecordingTask remote;
      foreach (IRecordingTask task in tasks)
      {
        if (task.IsRecurrent)
        {
          continue; // GUI doesn't deal with recurrent tasks under recording task tree node
        }
        remote = CreateRemoteRecordingTask(task);
        PTrace.D1("  taskId={0}", task.Id);
        result.Add(remote);
      }
      return result;
    }

    public event EventHandler RecordingTasksChanged;

    public IList<IRemoteUser> GetRemoteUsers()
    {
      IRemoteTvServerHttp http = PublicInterface.Get<IRemoteTvServerHttp>();
      if (http != null)
      {
        // Returns a copy of the current users, or null when no HTTP server interface is
        // registered.
        return new List<IRemoteUser>(http.RemoteUsers);
      }
      return null;
    }

    public void SetRemoteUserData(string remoteUserId, string userdataKey, object userDataValue)
    {
      // OpenRemoteUserFromId creates the user when the id is unknown, so setting or reading data
      // for a new id also creates that user.
      IRemoteUser user = OpenRemoteUserFromId(remoteUserId);
      if (user != null)
      {
        user.Data[userdataKey] = userDataValue;
      }
    }

    public object GetRemoteUserData(string remoteUserId, string userdataKey)
    {
      IRemoteUser user = OpenRemoteUserFromId(remoteUserId);
      // A missing key returns null instead of reading the indexer.
      if (user != null && user.Data.ContainsKey(userdataKey))
      {
        return user.Data[userdataKey];
      }
      return null;
    }

    private IRemoteUser OpenRemoteUserFromId(string remoteUserId)
    {
      IRemoteTvServerHttp http = PublicInterface.Get<IRemoteTvServerHttp>();
      if (http == null)
      {
        return null;
      }
      IRemoteUser user = http.RemoteUsers.GetRemoteUserFromId(remoteUserId);
      if (user == null)
      {
        ITranslator translator = Translator.Global;
        // New users get the translator's current two-letter language, or "en" when there is no
        // translator.
        string culture = translator != null ? translator.CurrentCulture.TwoLetterISOLanguageName : "en";
        user = http.CreateUser(remoteUserId, culture);
      }
      return user;
    }

    public string GetApplicationVersionString()
    {
      return App.Version;
    }

    private void OnDeviceChannelsChanged(object sender, DataChangedEventArgs e)
    {
      // BeginInvoke runs the relay on a thread-pool thread, so the thread raising the source event
      // does not wait on remote clients.
      MethodNoParam invoker = new MethodNoParam(OnDeviceChannelsChangedInvoked);
      invoker.BeginInvoke(null, null);
    }

    private void OnDeviceChannelsChangedInvoked()
    {
      if (ChannelsChanged == null)
      {
        return;
      }

      // GetInvocationList returns a snapshot array, so removing a handler inside the loop does not
      // disturb the iteration, and one failing client does not stop the others.
      foreach (Delegate handler in ChannelsChanged.GetInvocationList())
      {
        EventHandler eventHandler = (EventHandler)handler;
        try
        {
          eventHandler(null, EventArgs.Empty);
        }
        catch (Exception ex)
        {
          PTrace.DERR(ex);
          // A handler that throws is logged and unsubscribed, so a client that has gone away stops
          // receiving notifications.
          ChannelsChanged -= eventHandler;
        }
      }
    }

    private void OnEpgDataChanged(object sender, EventArgs e)
    {
      MethodNoParam invoker = new MethodNoParam(OnEpgDataChangedInvoked);
      invoker.BeginInvoke(null, null);
    }

    private void OnEpgDataChangedInvoked()
    {
      if (EpgEntriesChanged == null)
      {
        return;
      }

      foreach (Delegate handler in EpgEntriesChanged.GetInvocationList())
      {
        EventHandler eventHandler = (EventHandler)handler;
        try
        {
          eventHandler(null, EventArgs.Empty);
        }
        catch (Exception ex)
        {
          PTrace.DERR(ex);
          EpgEntriesChanged -= eventHandler;
        }
      }
    }

    private void OnTaskListChanged(object sender, DataChangedEventArgs e)
    {
      MethodNoParam invoker = new MethodNoParam(OnTaskListChangedInvoked);
      invoker.BeginInvoke(null, null);
    }

    private void OnTaskStateChanged(ITask task)
    {
      MethodNoParam invoker = new MethodNoParam(OnTaskListChangedInvoked);
      // Task state changes reuse the task-list relay, so clients see the same
      // RecordingTasksChanged event for both kinds of change.
      invoker.BeginInvoke(null, null);
    }

    private void OnTaskListChangedInvoked()
    {
      if (RecordingTasksChanged == null)
      {
        return;
      }

      foreach (Delegate handler in RecordingTasksChanged.GetInvocationList())
      {
        EventHandler eventHandler = (EventHandler)handler;
        try
        {
          eventHandler(null, EventArgs.Empty);
        }
        catch (Exception ex)
        {
          PTrace.DERR(ex);
          RecordingTasksChanged -= eventHandler;
        }
      }
    }

    private RemoteEpgEntry CreateRemoteEpgEntry(IEpgEntry entry)
    {
      return new RemoteEpgEntry()
      {
        Id = entry.Id,
        ChannelId = -1,
        StartTime = entry.StartTime,
        EndTime = entry.EndTime,
        Title = entry.Title,
        ShortDescription = entry.ShortDescription,
        LongDescription = entry.LongDescription
      };
    }

    private RemoteEditInfo CreateRemoteEditInfo(IEditInfo info)
    {
      RemoteEditInfo remote = new RemoteEditInfo();
      remote.TaskId = info.TaskId;
      remote.Result = (EditResult)info.Result;
      // When there are no conflicts, Conflicts stays unset. Each conflict is cast to
      // IRecordingTask by the foreach.
      if (info.Conflicts != null)
      {
        remote.Conflicts = new List<IRemoteRecordingTask>();
        RemoteRecordingTask rrtask;
        foreach (IRecordingTask ctask in info.Conflicts)
        {
          rrtask = CreateRemoteRecordingTask(ctask);
          remote.Conflicts.Add(rrtask);
        }
      }
      return remote;
    }

    private RemoteRecordingTask CreateRemoteRecordingTask(IRecordingTask task)
    {
      RemoteRecordingTask remote = new RemoteRecordingTask();
      remote.Id = task.Id;
      remote.EpgData = task.Settings.EpgData;
      IChannelBase chbase = task.Settings.Source as IChannelBase;
      // ChannelId is set only when the source is a channel, mapped to its virtual id by
      // ChannelHelper.
      if (chbase != null)
      {
        remote.ChannelId = ChannelHelper.GetVirtualChannelId(chbase);
      }
      // Times are sent as UTC and converted back with ToLocalTime on input; for example, 20:00
      // local time at UTC+1 goes out as 19:00 and returns as 20:00.
      remote.StartTime = task.RealStartTime.ToUniversalTime();
      remote.EndTime = task.RealEndTime.ToUniversalTime();
      remote.StartOffset = task.StartOffset;
      remote.EndOffset = task.EndOffset;
      remote.State = (TaskState)task.State;
      remote.Result = (TaskResult)task.Result;
      return remote;
    }

    private IRecordingTask CreateRecordingTask(IRemoteRecordingTask remoteTask)
    {
      IRecordingTask task = TvApp.RecordHelper.CreateRecordingTask();
      task.RealStartTime = remoteTask.StartTime.ToLocalTime();
      task.RealEndTime = remoteTask.EndTime.ToLocalTime();
      task.StartOffset = remoteTask.StartOffset;
      task.EndOffset = remoteTask.EndOffset;
      // The source channel is looked up again from the remote ChannelId, rather than taken from
      // the remote object.
      task.Settings.Source = ServiceHost.Global.Configuration.ChannelManager.ChannelGet(remoteTask.ChannelId, typeof(WELTETIX.TV.Channels.Channel));
      task.Settings.EpgData = remoteTask.EpgData;
      return task;
    }

    private IRecordingTask UpdateRecordingTask(IRemoteRecordingTask remoteTask)
    {
      // The existing task is changed in place and then passed to TaskManager.Update by the caller.
      IRecordingTask task = TaskManager.Global.GetTask(remoteTask.Id) as IRecordingTask;
      if (task == null)
      {
        return null;
      }
      task.RealStartTime = remoteTask.StartTime.ToLocalTime();
      task.RealEndTime = remoteTask.EndTime.ToLocalTime();
      task.StartOffset = remoteTask.StartOffset;
      task.EndOffset = remoteTask.EndOffset;
      task.Settings.Source = ServiceHost.Global.Configuration.ChannelManager.ChannelGet(remoteTask.ChannelId, typeof(WELTETIX.TV.Channels.Channel));
      task.Settings.EpgData = remoteTask.EpgData;
      return task;
    }
  }
}
