/*
 * Receives _ITunerConnectionEvents3 callbacks as a COM sink and forwards each one to the matching
 * delegate field, skipping it when that field is null. It has the same shape as the _IPvrEvents
 * sink helper: seven delegate slots plus an m_dwCookie field that starts at 0.
 */
using System.Runtime.InteropServices;
namespace Interop.TaldeVel
{
	/// <summary>
	/// _ITunerConnectionEvents3_SinkHelper
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _ITunerConnectionEvents3_SinkHelper : 
		_ITunerConnectionEvents3
	{
		/// <summary>
		/// Starts at 0; nothing in this class writes it afterwards.
		/// </summary>
		public int m_dwCookie;

		public _ITunerConnectionEvents3_OnChannelChangeBegin3EventHandler 
			m_OnChannelChangeBegin3Delegate;

		public _ITunerConnectionEvents3_OnChannelChangeEnd3EventHandler 
			m_OnChannelChangeEnd3Delegate;

		public _ITunerConnectionEvents3_OnChannelScanBegin3EventHandler 
			m_OnChannelScanBegin3Delegate;

		public _ITunerConnectionEvents3_OnChannelScanEnd3EventHandler 
			m_OnChannelScanEnd3Delegate;

		public _ITunerConnectionEvents3_OnChannelFound3EventHandler 
			m_OnChannelFound3Delegate;

		public _ITunerConnectionEvents3_OnScanInfoUpdate3EventHandler 
			m_OnScanInfoUpdate3Delegate;

		public _ITunerConnectionEvents3_OnTuned3EventHandler 
			m_OnTuned3Delegate;

		/// <summary>
		/// Passes the channel object through unchanged to the handler, if one is set.
		/// </summary>
		public void OnChannelChangeBegin3(object channelObject)
		{
			if (m_OnChannelChangeBegin3Delegate != null)
			{
				m_OnChannelChangeBegin3Delegate(channelObject);
				return;
			}
		}
		public void OnChannelChangeEnd3(object channelObject)
		{
			if (m_OnChannelChangeEnd3Delegate != null)
			{
				m_OnChannelChangeEnd3Delegate(channelObject);
				return;
			}
		}
		public void OnChannelScanBegin3()
		{
			if (m_OnChannelScanBegin3Delegate != null)
			{
				m_OnChannelScanBegin3Delegate();
				return;
			}
		}
		public void OnChannelScanEnd3()
		{
			if (m_OnChannelScanEnd3Delegate != null)
			{
				m_OnChannelScanEnd3Delegate();
				return;
			}
		}
		public void OnChannelFound3(object channelFoundObject)
		{
			if (m_OnChannelFound3Delegate != null)
			{
				m_OnChannelFound3Delegate(channelFoundObject);
				return;
			}
		}
		/// <summary>
		/// Forwards the IScanInfo reference exactly as the source supplied it.
		/// </summary>
		public void OnScanInfoUpdate3(IScanInfo ScanInfo)
		{
			if (m_OnScanInfoUpdate3Delegate != null)
			{
				m_OnScanInfoUpdate3Delegate(ScanInfo);
				return;
			}
		}
		public void OnTuned3(object newChanneltuned)
		{
			if (m_OnTuned3Delegate != null)
			{
				m_OnTuned3Delegate(newChanneltuned);
				return;
			}
		}

		/// <summary>
		/// Internal constructor, so helpers are created only inside this assembly; every delegate
		/// starts null, so each callback does nothing until a handler is assigned.
		/// </summary>
		internal _ITunerConnectionEvents3_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnChannelChangeBegin3Delegate = null;
			m_OnChannelChangeEnd3Delegate = null;
			m_OnChannelScanBegin3Delegate = null;
			m_OnChannelScanEnd3Delegate = null;
			m_OnChannelFound3Delegate = null;
			m_OnScanInfoUpdate3Delegate = null;
			m_OnTuned3Delegate = null;
		}
	}
}
