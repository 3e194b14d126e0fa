/*
 * Serializable guide entry that travels by value. It adds a computed Duration, and ToString
 * returns Title.
 */
using System;

namespace WELTETIX.TV.Remoting
{
	[Serializable]
	public class RemoteEpgEntry : IRemoteEpgEntry
	{
		public long Id
		{
			get;
			set;
		}
		#region IRemoteEpgEntry Members
		public int ChannelId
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
		/// <summary>
		/// This is computed on every read. For example, 20:00 to 21:30 gives 1:30, and the value is
		/// negative if EndTime precedes StartTime.
		/// </summary>
		public TimeSpan Duration
		{
			get { return EndTime - StartTime; }
		}
		public string Title
		{
			get;
			set;
		}
		public string ShortDescription
		{
			get;
			set;
		}
		public string LongDescription
		{
			get;
			set;
		}
		#endregion
		public override string ToString()
		{
			return Title;
		}
	}
}
