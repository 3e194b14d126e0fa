/*
 * Recording task description: callers set channel, times, offsets and EpgData, while Id, State and
 * Result are read-only through this interface.
 */
using System;

namespace WELTETIX.TV.Remoting
{
	public interface IRemoteRecordingTask
	{
		long Id { get; }
		int ChannelId { get; set; }
		string EpgData { get; set; }
		DateTime StartTime { get; set; }
		DateTime EndTime { get; set; }
		TimeSpan StartOffset { get; set; }
		TimeSpan EndOffset { get; set; }
		TaskState State { get; }
		TaskResult Result { get; }
	}
}
