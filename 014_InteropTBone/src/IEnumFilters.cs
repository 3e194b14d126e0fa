/*
 * A COM cursor over a graph's filters: Next fetches from the current position, Skip moves past
 * entries, Reset rewinds and Clone copies the cursor.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56A86893-0AD4-11CE-B03A-0020AF0BA770")]
	public interface IEnumFilters
	{
		/// <summary>
		/// Only one filter slot is marshaled back, so request one filter at a time and stop when
		/// pcFetched is zero.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Next([In] System.UInt32 cFilters, [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IBaseFilter ppFilter, out System.UInt32 pcFetched );
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Skip([In] System.UInt32 cFilters);
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Reset();
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Clone ( [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IEnumFilters ppEnum );
	}
}
