/*
 * A dual COM interface, callable through its vtable or by dispatch IDs 1 to 5. It registers
 * sources by name and sinks by name and media type, and returns an IAMStreamSelect for a source
 * index.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, Guid("cd4a1cd3-a90c-4a81-b4a9-8fabeec65cb2"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	public interface IMediaConverter
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)]
		void BeginSetup();
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
		void EndSetup();
				
 		/// <summary>
 		/// Returns an unsigned 32-bit value, the same type that GetStreamSelection takes as its
 		/// source index.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)]
		System.UInt32 AddSource ( [In, MarshalAs(UnmanagedType.LPWStr)] System.String pszSourceName );
				
 		/// <summary>
 		/// The sink's media type is passed by ref, so one must always be supplied.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(4)]
		void AddSink ( [MarshalAs(UnmanagedType.LPWStr), In] System.String pszDestName, [In] ref _AMMediaType pmt);
				
 		/// <summary>
 		/// The result is marshaled as a COM interface and wrapped as IAMStreamSelect.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IAMStreamSelect GetStreamSelection( [In] System.UInt32 uSrcIdx );
	}
}
