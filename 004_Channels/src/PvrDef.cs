/*
 * Defines the serializable exception the manager throws, which carries a Result code along with
 * the message so callers can branch on the code.
 */
using System;
using WELTETIX.TV.Helper;
using Interop_TaldeVel = Interop.TaldeVel;

//---------------------------------------------------------------

namespace WELTETIX.TV.PvrManager
	{
	/////////////////////////////////
	// exceptions

	[ Serializable ]
	public class PvrMgrException : Exception
		{
		public PvrMgrException( Result a_Result, string a_strText ) : base( a_strText ) { this.m_Result = a_Result; }

		public Result Result { get { return m_Result; } }

		private Result m_Result;
		}
	} //namespace WELTETIX.TV.PvrManager
