/*
 * Exposes the TBone sink's Notify callback as a .NET event. ComEventInterface names the provider
 * type that does the connection work. The provider's explicit Notify accessors pass each add and
 * remove on to its own add_Notify and remove_Notify.
 */
using System.Runtime.InteropServices;
namespace WELTETIX.TBone
{
	[ComEventInterface(typeof(WELTETIX.TBone.IMediaEventSink), typeof(WELTETIX.TBone.IMediaEventSink_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
	public interface IMediaEventSink_Event
	{
		event WELTETIX.TBone.IMediaEventSink_NotifyEventHandler Notify;
	}
}

namespace WELTETIX.TBone
{
	internal sealed partial class IMediaEventSink_EventProvider
	{
		event WELTETIX.TBone.IMediaEventSink_NotifyEventHandler WELTETIX.TBone.IMediaEventSink_Event.Notify
		{
			add { add_Notify(value); }
			remove { remove_Notify(value); }
		}
	}
}
