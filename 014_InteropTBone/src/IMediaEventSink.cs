/*
 * A COM event-sink interface whose Notify receives an event code and two parameters, with a
 * matching managed delegate to which the sink helper forwards those calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56a868a2-0ad4-11ce-b03a-0020af0ba770")]
	public interface IMediaEventSink
	{
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Notify([In] System.Int32 EventCode, [In, ComAliasName("WELTETIX.TBone.LONG_PTR")] System.Int32 EventParam1, [In, ComAliasName("WELTETIX.TBone.LONG_PTR")] System.Int32 EventParam2);
	}
	
	/// <summary>
	/// Hidden from COM; its signature matches Notify exactly, so the arguments pass straight
	/// through.
	/// </summary>
	[ComVisible(false)]
	public delegate void IMediaEventSink_NotifyEventHandler([In] System.Int32 EventCode, [In, ComAliasName("WELTETIX.TBone.LONG_PTR")] System.Int32 EventParam1, [In, ComAliasName("WELTETIX.TBone.LONG_PTR")] System.Int32 EventParam2);
}
