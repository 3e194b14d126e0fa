/*
 * Finds and optionally acquires a PVR recorder for a set of channels while holding the PVR manager
 * lock. It tries free recorders first, then, if the flags allow, recorders that are already
 * acquired, and it releases the lock on every path.
 */
using System;
using System.Collections.Generic;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Channels;
using WELTETIX.QUASL;

namespace WELTETIX.TV.Assistant
{
	public class RecorderHelper
	{
		public static IRecorder AllocPvrRecorder(IPvrManager pvrMgr,
			IList<IChannelBase> channels, RecorderAllocFlags flags)
		{
			IRecorder recorder = null;
			pvrMgr.Lock();
			try
			{
				// Every search is limited to pre-installed, enabled recorders that are not
				// acquired; the second search also allows acquired ones.
				const GetObjFlags search = GetObjFlags.PreInstalled | GetObjFlags.NotAquired | GetObjFlags.Enabled;
				if (recorder == null && (flags & RecorderAllocFlags.AvailableOnly) != 0)
				{
					recorder = __GetFirstRecorder(pvrMgr, channels, search);
				}
				if (recorder == null && (flags & RecorderAllocFlags.UsedByPlayer) != 0)
				{
					recorder = __GetFirstRecorder(pvrMgr, channels, search | GetObjFlags.Aquired);
				}
				// Acquires the recorder found unless NoAcquire is given; with neither search flag
				// set, null is returned.
				if ( recorder != null && (flags & RecorderAllocFlags.NoAcquire) == 0)
				{
					recorder.Acquire();
				}
			}
			catch (Exception ex)
			{
				// Exceptions are only logged, so callers see whatever recorder had been found by
				// then, or null.
				PTrace.DERR(ex.ToString());
			}
			finally
			{
				pvrMgr.Unlock();
			}
			return recorder;
		}

		private static WELTETIX.TV.PvrManager.IRecorder __GetFirstRecorder(IPvrManager pvrMgr,
			IList<IChannelBase> channels, GetObjFlags flags)
		{
			// Only the first recorder in the returned list is used; an empty list gives null.
			IList<WELTETIX.TV.PvrManager.IRecorder> recorders = pvrMgr.GetRecorders(channels, 1, flags);
			if (recorders.Count > 0)
				return recorders[0];
			else
				return null;
		}
	}
}
