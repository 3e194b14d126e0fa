/*
 * The COM sink created for each added handler: the connection point calls Notify, which forwards
 * to the stored delegate, and the cookie lets the provider unadvise it later.
 */
using System.Runtime.InteropServices;
namespace WELTETIX.TBone
{
	[TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
	public sealed class IMediaEventSink_SinkHelper : WELTETIX.TBone.IMediaEventSink
	{
		public WELTETIX.TBone.IMediaEventSink_NotifyEventHandler m_NotifyDelegate;

		public int m_dwCookie;
		
		public void Notify(int EventCode, int EventParam1, int EventParam2) 
		{
			// With no delegate set, the event is ignored.
			if (this.m_NotifyDelegate != null) 
			{
				this.m_NotifyDelegate( EventCode,  EventParam1,  EventParam2);
				return;
			}
		}
		internal IMediaEventSink_SinkHelper() 
		{
			m_dwCookie = 0;
			m_NotifyDelegate = null;
		}
	}
}
