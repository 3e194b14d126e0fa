/*
 * A COM cursor over media types with Next, Skip, Reset and Clone; unlike the pin and filter
 * cursors, its Next works on raw memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss, Guid("89c31040-846b-11ce-97d3-00aa0055595a")]
	public interface IEnumMediaTypes
	{
		/// <summary>
		/// ppMediaTypes is a plain IntPtr, so the caller passes the pointer array and reads the
		/// entries with Marshal; pcFetched tells how many were filled.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Next( [In] System.UInt32 cMediaTypes, [Out] System.IntPtr ppMediaTypes, out System.UInt32 pcFetched );
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Skip( [In] System.UInt32 cMediaTypes );
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Reset();
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Clone ( [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IEnumMediaTypes ppEnum );
	}
}
