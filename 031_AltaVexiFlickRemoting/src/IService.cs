/*
 * Contract that ServiceClient both implements and consumes, grouping channel, guide, recording
 * task, user data and version calls. ServiceClient forwards every member to a remoting proxy of
 * this interface. Arguments and results therefore cross a process boundary and must be
 * serializable or marshal-by-reference. Through ServiceClient, Initialize has to run first because
 * it creates the proxy that every other member uses.
 */
using System;
using System.Collections.Generic;

namespace WELTETIX.TV.Remoting
{
	public interface IService
	{
        // Initial

        void Initialize();
        void Terminate();

        // Channels

        IList<IRemoteChannelList> GetTvChannelLists();
        IList<IRemoteChannel> GetChannels();
        IList<IRemoteChannel> GetChannels(int id);
        IList<IRemoteDeviceChannel> GetDeviceChannels(int channelId);

        event EventHandler ChannelsChanged;

        void ShowChannel(int channelId);

        // EPG

        void GetEpgRange(out DateTime startTime, out DateTime endTime);
        void GetEpgRange(int channelId, out DateTime startTime, out DateTime endTime);
        IList<IRemoteEpgEntry> GetEpgEntries(int channelId, DateTime startTime, DateTime endTime);
        IRemoteEpgEntry GetEpgEntry(long epgEntryId);

        event EventHandler EpgEntriesChanged;

        // Tasks

        IRemoteRecordingTask CreateRecordingTask();
        /// <summary>
        /// Returns an IRemoteEditInfo whose Result and Conflicts report clashes with other tasks.
        /// </summary>
        IRemoteEditInfo AddRecordingTask(IRemoteRecordingTask task, EditOptions options);
        IRemoteEditInfo UpdateRecordingTask(IRemoteRecordingTask task, EditOptions options);
        void RemoveRecordingTask(long taskId);
        IList<IRemoteRecordingTask> GetRecordingTasks(TaskState state, DateTime startTime, DateTime endTime);

        event EventHandler RecordingTasksChanged;

        // RemoteUsers
        IList<IRemoteUser> GetRemoteUsers();
        void SetRemoteUserData(string remoteUserId, string userdataKey, object userDataValue);
        object GetRemoteUserData(string remoteUserId, string userdataKey);

        // Misc
        string GetApplicationVersionString();
	}
}
