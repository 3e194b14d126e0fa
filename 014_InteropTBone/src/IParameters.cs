/*
 * An IUnknown-based COM interface that reads and writes values keyed by a 32-bit ID.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible), Guid("2FA67CDC-B9C4-489d-A848-9D9FC971B2C9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IParameters
	{
		/// <summary>
		/// Values cross as VARIANTs, so the managed object must be a type that marshals to one.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object GetParameter([In] System.Int32 Id);
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetParameter([In] System.Int32 Id, [In, MarshalAs(UnmanagedType.Struct)] object value);
	}
}
