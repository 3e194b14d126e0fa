/*
 * Turns COM event callbacks into managed handler registration. The constructor only stores the
 * connection-point container, and the first add_Notify looks up the connection point and advises a
 * new sink helper for each handler. remove_Notify unadvises one matching helper and releases the
 * point when it was the last, and Dispose does this for all helpers. Each public path locks on the
 * instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using ComTypes = System.Runtime.InteropServices.ComTypes;
namespace WELTETIX.TBone
{
	internal sealed partial class IMediaEventSink_EventProvider : WELTETIX.TBone.IMediaEventSink_Event, System.IDisposable
	{
		private ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		
		/// <summary>
		/// Holds one sink helper per added handler, in the order they were added; it is null
		/// whenever the connection point is null.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;
		
		private ComTypes.IConnectionPoint m_ConnectionPoint;
		
		private void Init() 
		{
			ComTypes.IConnectionPoint tmp;
			Guid tmp2;
			tmp2 = new Guid(new byte[]
			{
				0xa2,
				0x68,
				0xa8,
				0x56,
				0xd4,
				0x0a,
				0xce,
				0x11,
				0xb0,
				0x3a,
				0x00,
				0x20,
				0xaf,
				0x0b,
				0xa7,
				0x70
			});
			// The interface ID built from the byte array above is passed by ref, as the COM call
			// requires.
			this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp2, out tmp);
			this.m_ConnectionPoint = ((ComTypes.IConnectionPoint)(tmp));
			this.m_aEventSinkHelpers = new ArrayList();
		}
		
		public void add_Notify(WELTETIX.TBone.IMediaEventSink_NotifyEventHandler h) 
		{
			System.Threading.Monitor.Enter(this);
			try 
			{
				if (this.m_ConnectionPoint == null) 
				{
					Init();
				}
				WELTETIX.TBone.IMediaEventSink_SinkHelper tmp;
				tmp = new WELTETIX.TBone.IMediaEventSink_SinkHelper();
				int tmp2 = 0;
				// Advise runs before the delegate is set, so an event arriving in between finds a
				// null delegate and the helper ignores it.
				this.m_ConnectionPoint.Advise(tmp, out tmp2);
				tmp.m_dwCookie = tmp2;
				tmp.m_NotifyDelegate = h;
				this.m_aEventSinkHelpers.Add(tmp);
			}
			finally 
			{
				System.Threading.Monitor.Exit(this);
			}
		}
		
		public void remove_Notify(WELTETIX.TBone.IMediaEventSink_NotifyEventHandler h) 
		{
			System.Threading.Monitor.Enter(this);
			try 
			{
				if (this.m_aEventSinkHelpers != null) 
				{
					int tmp = this.m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < tmp) 
					{
						do 
						{
							WELTETIX.TBone.IMediaEventSink_SinkHelper tmp2;
							tmp2 = ((WELTETIX.TBone.IMediaEventSink_SinkHelper)(this.m_aEventSinkHelpers[i]));
							// Adding the same handler twice creates two helpers; each remove takes
							// out only the first match.
							if ((tmp2.m_NotifyDelegate != null) && (tmp2.m_NotifyDelegate.Equals(h))) 
							{
								this.m_aEventSinkHelpers.RemoveAt(i);
								this.m_ConnectionPoint.Unadvise(tmp2.m_dwCookie);
								// tmp is the count before removal: with 2 helpers one remains and
								// the point is kept, while with 1 the point is released and both
								// fields are nulled, so the next add calls Init again.
								if (tmp > 1) break;
								Marshal.ReleaseComObject(this.m_ConnectionPoint);
								this.m_ConnectionPoint = null;
								this.m_aEventSinkHelpers = null;
								break;
							}
							i++;
						}
						while (i < tmp);
					}
				}
			}
			finally 
			{
				System.Threading.Monitor.Exit(this);
			}
		}
		
		/// <summary>
		/// The cast queries the object for IConnectionPointContainer and throws
		/// InvalidCastException if it is not supported.
		/// </summary>
		public IMediaEventSink_EventProvider(object container) 
		{
			this.m_ConnectionPointContainer = ((ComTypes.IConnectionPointContainer)(container));
		}
		
		private void Cleanup() 
		{
			System.Threading.Monitor.Enter(this);
			try 
			{
				// A null point means nothing was ever added or everything was removed, so there is
				// nothing to unadvise.
				if (this.m_ConnectionPoint == null) return;
				foreach (WELTETIX.TBone.IMediaEventSink_SinkHelper helper in this.m_aEventSinkHelpers)
					this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
				this.m_aEventSinkHelpers.Clear();
				Marshal.ReleaseComObject(this.m_ConnectionPoint);
				this.m_ConnectionPoint = null;
				this.m_aEventSinkHelpers = null;
			}
			finally 
			{
				System.Threading.Monitor.Exit(this);
			}
		}
		
		public void Dispose() 
		{
			this.Cleanup();
			System.GC.SuppressFinalize(this);
		}
	}
}
