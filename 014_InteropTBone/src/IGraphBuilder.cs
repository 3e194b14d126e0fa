/*
 * The COM graph-building interface. It extends the filter graph with calls that connect or render
 * pins, render a file, add a source filter from a file name, take a log-file handle and handle
 * cancellation. Calls reach the unmanaged graph through its vtable, and failed HRESULTs come back
 * as exceptions rather than return values.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace WELTETIX.TBone
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56A868A9-0AD4-11CE-B03A-0020AF0BA770")]
	public interface IGraphBuilder : WELTETIX.TBone.IFilterGraph
	{
		/// <summary>
		/// These eight methods mirror IFilterGraph slot for slot because interop interfaces carry
		/// no base vtable; the builder's own methods must follow them, and inserting or reordering
		/// any of them sends calls to the wrong native method.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void AddFilter ( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IBaseFilter pFilter, [In, MarshalAs ( UnmanagedType.LPWStr )] System.String pName );
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void RemoveFilter ( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IBaseFilter pFilter );
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void EnumFilters ( [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IEnumFilters ppEnum );

 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void FindFilterByName ( [In, MarshalAs ( UnmanagedType.LPWStr )] System.String pName, [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IBaseFilter ppFilter );
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ConnectDirect ( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IPin ppinOut, [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IPin ppinIn, [In] ref WELTETIX.TBone._AMMediaType pmt );
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Reconnect ( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IPin pPin );
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Disconnect ( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IPin pPin );
				
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetDefaultSyncSource();

		/// <summary>
		/// Unlike ConnectDirect, this takes no media type, only the output pin and then the input
		/// pin.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Connect ( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IPin ppinOut, [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IPin ppinIn );
		
 		/// <summary>
 		/// Takes only an output pin, with no input pin named.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Render ( [In, MarshalAs ( UnmanagedType.Interface )] WELTETIX.TBone.IPin ppinOut );
		
 		/// <summary>
 		/// Both strings cross as null-terminated UTF-16 pointers; a null playlist string is
 		/// marshaled as a null pointer.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void RenderFile ( [In, MarshalAs ( UnmanagedType.LPWStr )] System.String lpcwstrFile, [In, MarshalAs ( UnmanagedType.LPWStr )] System.String lpcwstrPlayList );
		
 		/// <summary>
 		/// The new filter comes back through ppFilter as a managed wrapper over the COM object.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void AddSourceFilter ( [In, MarshalAs ( UnmanagedType.LPWStr )] System.String lpcwstrFileName, [In, MarshalAs ( UnmanagedType.LPWStr )] System.String lpcwstrFilterName, [MarshalAs ( UnmanagedType.Interface )] out WELTETIX.TBone.IBaseFilter ppFilter );
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetLogFile([In, ComAliasName("WELTETIX.TBone.ULONG_PTR")] System.UInt32 hFile);
		
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Abort();
		
 		/// <summary>
 		/// The void signature means only failure HRESULTs reach the caller, as exceptions; any
 		/// success code is discarded.
 		/// </summary>
 		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void ShouldOperationContinue();
	}
}
