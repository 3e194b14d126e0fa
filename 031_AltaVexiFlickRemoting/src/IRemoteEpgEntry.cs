/*
 * Read-only guide entry for one channel between StartTime and EndTime, fetched through IService.
 */
using System;

namespace WELTETIX.TV.Remoting
{
	public interface IRemoteEpgEntry
	{
		long Id { get; }
		int ChannelId { get; }
		DateTime StartTime { get; }
		DateTime EndTime { get; }
		string Title { get; }
		string ShortDescription { get; }
		string LongDescription { get; }
	}
}
