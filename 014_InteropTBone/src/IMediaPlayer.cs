/*
 * A dual COM interface with two dispatch IDs: one returns a stream selector and the other renders
 * a file into a graph builder supplied by the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, Guid("da11c998-8c20-4ef7-891e-e305dcae1d5d"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	public interface IMediaPlayer
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IAMStreamSelect GetStreamSelection();
				
 		/// <summary>
 		/// The file name crosses as a BSTR, unlike the UTF-16 pointers used elsewhere.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
		void RenderFileInGraph([In, MarshalAs(UnmanagedType.Interface)] WELTETIX.TBone.IGraphBuilder pGraphBuilder, [In, MarshalAs(UnmanagedType.BStr)] System.String FileName);
	}
}
