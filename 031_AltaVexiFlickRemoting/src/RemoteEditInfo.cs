/*
 * Serializable IRemoteEditInfo. Conflicts stays null until it is assigned, so callers must check
 * it before they iterate.
 */
using System;
using System.Collections.Generic;

namespace WELTETIX.TV.Remoting
{
	[Serializable]
	public class RemoteEditInfo : IRemoteEditInfo
	{
		#region IRemoteEditInfo Members

		public long TaskId
		{
			get;
			set;
		}
		public EditResult Result
		{
			get;
			set;
		}
		public IList<IRemoteRecordingTask> Conflicts
		{
			get;
			set;
		}
		#endregion
	}
}
