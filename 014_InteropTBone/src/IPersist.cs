/*
 * The root COM interface, whose single method reports the object's class ID; IMediaFilter and
 * IBaseFilter repeat this slot first.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000010C-0000-0000-C000-000000000046")]
	public interface IPersist
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetClassID ( out System.Guid pClassID );
	}
}
