/*
 * The COM interface for a single filter: run-state control, clock binding, pin discovery and
 * joining a graph. Its vtable repeats the IPersist and IMediaFilter slots before adding its own.
 * The runtime forwards each call to the unmanaged object, and failure HRESULTs are thrown as
 * exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56A86895-0AD4-11CE-B03A-0020AF0BA770")]
	public interface IBaseFilter : WELTETIX.TBone.IMediaFilter
	{
		/// <summary>
		/// Interop interfaces do not inherit base vtable slots, so the base methods are redeclared
		/// here first, in the base order; moving or dropping one shifts every later call into the
		/// wrong slot.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetClassID( out System.Guid pClassID );
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Stop();
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Pause();
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Run( System.Int64 tStart );
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetState( [In] System.UInt32 dwMilliSecsTimeout, out WELTETIX.TBone._FilterState State );
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetSyncSource( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IReferenceClock pClock );
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetSyncSource( [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IReferenceClock pClock );
		
		/// <summary>
		/// Pins can be reached by enumeration here or by their string identifier through FindPin.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void EnumPins( [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IEnumPins ppEnum );
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void FindPin( [In, MarshalAs ( UnmanagedType.LPWStr )] System.String Id, [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IPin ppPin );
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void QueryFilterInfo( out WELTETIX.TBone._FilterInfo pInfo );
		
		/// <summary>
		/// Takes the graph and a name; the name crosses as a null-terminated UTF-16 pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void JoinFilterGraph( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IFilterGraph pGraph, [In, MarshalAs ( UnmanagedType.LPWStr )] System.String pName );
		
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void QueryVendorInfo ( [MarshalAs ( UnmanagedType.LPWStr )] out System.String pVendorInfo );
	}
}
