/*
 * A dual COM interface, also callable by dispatch IDs 1 to 3, that takes a media file path and
 * returns its description, an opened stream or a thumbnail result.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, Guid("98a80ff0-d212-419e-8e6a-6e89c6634631"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	public interface IMediaImporter
	{
		/// <summary>
		/// One call yields four results through out parameters: the major media type, a signed
		/// 64-bit duration, a stream selector and a parameter object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)]
		void GetMediaInfo([In, MarshalAs(UnmanagedType.LPWStr)] System.String pszMediaFile, out WELTETIX.TBone._AMMediaType pmtMajor, out System.Int64 pPlaybackDuration, [MarshalAs(UnmanagedType.Interface)] out WELTETIX.TBone.IAMStreamSelect ppEnumSubStreams, [MarshalAs(UnmanagedType.Interface)] out WELTETIX.TBone.IParameters ppDrmParams);
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IStream OpenStream([In, MarshalAs(UnmanagedType.LPWStr)] System.String pszMediaFile);
				
 		/// <summary>
 		/// The requested width and height are unsigned, and the result is a signed 32-bit value.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(3)]
		System.Int32 GetThumbnail([In, MarshalAs(UnmanagedType.LPWStr)] System.String pszMediaFile, [In] System.UInt32 uWidth, [In] System.UInt32 uHeight);
	}
}
