/*
 * Serializable recording task that travels by value. Here every member is settable, including Id,
 * State and Result, which the interface exposes read-only.
 */
using System;

namespace WELTETIX.TV.Remoting
{
	[Serializable]
	public class RemoteRecordingTask : IRemoteRecordingTask
	{
		public long Id
		{
			get;
			set;
		}
		#region IRemoteRecordingTask Members
		public int ChannelId
		{
			get;
			set;
		}
		public string EpgData
		{
			get;
			set;
		}
		public DateTime StartTime
		{
			get;
			set;
		}
		public DateTime EndTime
		{
			get;
			set;
		}
		public TimeSpan StartOffset
		{
			get;
			set;
		}
		public TimeSpan EndOffset
		{
			get;
			set;
		}
		public TaskState State
		{
			get;
			set;
		}
		public TaskResult Result
		{
			get;
			set;
		}
		#endregion
		/// <summary>
		/// This returns null when EpgData has not been set.
		/// </summary>
		public override string ToString()
		{
			return EpgData;
		}
	}
}
