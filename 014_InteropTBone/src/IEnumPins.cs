/*
 * A COM cursor over a filter's pins, as returned by IBaseFilter.EnumPins, with Next, Skip, Reset
 * and Clone.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56A86892-0AD4-11CE-B03A-0020AF0BA770")]
	public interface IEnumPins
	{
		/// <summary>
		/// The void signature drops success codes, so the end of the list shows only as pcFetched
		/// below cPins; with a single out slot, cPins should be 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Next ( [In] System.UInt32 cPins, [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IPin ppPins, out System.UInt32 pcFetched );
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Skip([In] System.UInt32 cPins);
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Reset();
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Clone ( [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IEnumPins ppEnum );
	}
}
