/*
 * Exposes an unmanaged object's selectable streams through COM. Count reports how many streams
 * exist, Info describes the stream at an index, and Enable changes one stream's state using flags.
 * A failed HRESULT surfaces as a COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComConversionLoss, Guid("C1960960-17F5-11d1-ABE1-00A0C905F375")]
	public interface IAMStreamSelect
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Count(out System.UInt32 pcStreams );
		
 		/// <summary>
 		/// ppmt is a raw IntPtr, so the caller reads the media type itself through Marshal; the
 		/// name and both objects come back as marshaled values.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Info( [In] System.Int32 lIndex, [Out] System.IntPtr ppmt, out System.UInt32 pdwFlags, out System.UInt32 plcid, out System.UInt32 pdwGroup, [MarshalAs ( UnmanagedType.LPWStr )] out System.String ppszName, [MarshalAs ( UnmanagedType.IUnknown )] out System.Object ppObject, [MarshalAs ( UnmanagedType.IUnknown )] out System.Object ppUnk );
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Enable( [In] System.Int32 lIndex, [In] System.UInt32 dwFlags );
	}
}
