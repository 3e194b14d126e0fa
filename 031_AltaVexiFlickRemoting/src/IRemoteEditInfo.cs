/*
 * Result of adding or updating a task, with the conflicting tasks listed.
 */
using System.Collections.Generic;

namespace WELTETIX.TV.Remoting
{
	public interface IRemoteEditInfo
	{
		long TaskId { get; }
		EditResult Result { get; }
		IList<IRemoteRecordingTask> Conflicts { get; }
	}
}
