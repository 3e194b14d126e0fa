/*
 * Acts as the COM sink object advised on the _IPvrEvents connection point: the source calls its
 * ten interface methods, and each passes its arguments unchanged to the matching delegate field,
 * or does nothing when that field is null. The event provider creates one helper per subscribed
 * handler, sets a single delegate field and m_dwCookie on it, and later uses that cookie to
 * unadvise it.
 */
using System.Runtime.InteropServices;
namespace Interop.TaldeVel
{
	/// <summary>
	/// _IPvrEvents_SinkHelper
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _IPvrEvents_SinkHelper :  _IPvrEvents
	{
		/// <summary>
		/// Holds the cookie from Advise, which the provider writes right after advising; it is 0
		/// until then.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// Each delegate field stays null unless assigned; the provider assigns exactly one per
		/// helper.
		/// </summary>
		public _IPvrEvents_OnRunEventHandler m_OnRunDelegate;

		public _IPvrEvents_OnPauseEventHandler m_OnPauseDelegate;

		public _IPvrEvents_OnStopEventHandler m_OnStopDelegate;

		public _IPvrEvents_OnDestroyEventHandler m_OnDestroyDelegate;

		public _IPvrEvents_OnFilterAddedEventHandler m_OnFilterAddedDelegate;

		public _IPvrEvents_OnPreConnectEventHandler m_OnPreConnectDelegate;

		public _IPvrEvents_OnPostConnectEventHandler m_OnPostConnectDelegate;

		public _IPvrEvents_OnPreRenderEventHandler m_OnPreRenderDelegate;

		public _IPvrEvents_OnPostRenderEventHandler m_OnPostRenderDelegate;

		public _IPvrEvents_OnMediaEventEventHandler m_OnMediaEventDelegate;

		/// <summary>
		/// Returns without doing anything when no OnRun handler is held, which is the case for
		/// helpers made for other events.
		/// </summary>
		public void OnRun()
		{
			if (m_OnRunDelegate != null)
			{
				m_OnRunDelegate();
				return;
			}
		}
		public void OnPause()
		{
			if (m_OnPauseDelegate != null)
			{
				m_OnPauseDelegate();
				return;
			}
		}
		public void OnStop()
		{
			if (m_OnStopDelegate != null)
			{
				m_OnStopDelegate();
				return;
			}
		}
		public void OnDestroy()
		{
			if (m_OnDestroyDelegate != null)
			{
				m_OnDestroyDelegate();
				return;
			}
		}
		/// <summary>
		/// Both arguments are forwarded as received, with no conversion or checks.
		/// </summary>
		public void OnFilterAdded(string filter, object contolearg)
		{
			if (m_OnFilterAddedDelegate != null)
			{
				m_OnFilterAddedDelegate(filter, contolearg);
				return;
			}
		}
		public void OnPreConnect(string strucsFilter, object strucsPin, string rendererFilter, object rendererPin)
		{
			if (m_OnPreConnectDelegate != null)
			{
				m_OnPreConnectDelegate(strucsFilter, strucsPin, rendererFilter, rendererPin);
				return;
			}
		}
		public void OnPostConnect(string strucsFilter, object strucsPin, string rendererFilter, object rendererPin)
		{
			if (m_OnPostConnectDelegate != null)
			{
				m_OnPostConnectDelegate(strucsFilter, strucsPin, rendererFilter, rendererPin);
				return;
			}
		}
		public void OnPreRender(string filter, object pin)
		{
			if (m_OnPreRenderDelegate != null)
			{
				m_OnPreRenderDelegate(filter, pin);
				return;
			}
		}
		public void OnPostRender(string filter, object pin)
		{
			if (m_OnPostRenderDelegate != null)
			{
				m_OnPostRenderDelegate(filter, pin);
				return;
			}
		}
		/// <summary>
		/// eventCode and both parameters are passed straight through to the handler without
		/// interpretation.
		/// </summary>
		public void OnMediaEvent(int eventCode, object lParam1, object lParam2)
		{
			if (m_OnMediaEventDelegate != null)
			{
				m_OnMediaEventDelegate(eventCode, lParam1, lParam2);
				return;
			}
		}

		/// <summary>
		/// Internal, so only code in this assembly creates helpers; every field starts at 0 or
		/// null, the same as its default.
		/// </summary>
		internal _IPvrEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnRunDelegate = null;
			m_OnPauseDelegate = null;
			m_OnStopDelegate = null;
			m_OnDestroyDelegate = null;
			m_OnFilterAddedDelegate = null;
			m_OnPreConnectDelegate = null;
			m_OnPostConnectDelegate = null;
			m_OnPreRenderDelegate = null;
			m_OnPostRenderDelegate = null;
			m_OnMediaEventDelegate = null;
		}
	}
}
