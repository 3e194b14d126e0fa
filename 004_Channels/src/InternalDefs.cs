/*
 * Declares two contracts: a factory that builds stream wrappers for a channel object, and a dual
 * COM interface that reads and writes typed parameters by numeric id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Helper;
using Interop_TaldeVel = Interop.TaldeVel;

namespace WELTETIX.TV.PvrManager
	{
	/// <summary>
	/// One call builds the whole stream list for a channel object; the other wraps a single
	/// parameter-bearing stream of the given media type.
	/// </summary>
	interface IStreamInfo
		{
		IList			CreateStreamCollection( PvrChannelObj a_Obj );
		IMediaStream	CreateStream( IGetSetParamDispWrapper a_Stream, Interop_TaldeVel._MediaStreamType a_Type );
		}

	/// <summary>
	/// PreserveSig methods hand back the raw HRESULT as an int for the caller to check.
	/// GetGuidParam and GetObjectParam lack PreserveSig, so the interop layer turns their failing
	/// HRESULTs into exceptions.
	/// </summary>
	[ ComImport, ComVisible( true ), Guid("43A3F45C-1930-43FA-8499-41620B75D8FF"), InterfaceType( ComInterfaceType.InterfaceIsDual ) ]
	public interface IGetSetParamDispHr
		{
		[ PreserveSig ] int SetLongParam( int id, int val );
		[ PreserveSig ] int GetLongParam( int id, ref int val );

		[ PreserveSig ] int SetDoubleParam( int id, double val );
		[ PreserveSig ] int GetDoubleParam( int id, ref double val );

		[ PreserveSig ] int SetGuidParam( int id, ref Guid val );
		int GetGuidParam( int id, ref Guid val );

		[ PreserveSig ] int SetStringParam( int id, [ MarshalAs(UnmanagedType.LPWStr) ] string val );
		[ PreserveSig ] int GetStringParam( int id, [ MarshalAs(UnmanagedType.BStr) ] ref string val );

		[ PreserveSig ] int SetObjectParam( int id, [ MarshalAs(UnmanagedType.Interface) ] object val );
		int GetObjectParam( int id, [ MarshalAs(UnmanagedType.Interface) ] ref object val );
		}
	} //namespace WELTETIX.TV.PvrManager
