/*
 * Bridges the COM connection-point event model to .NET events for ten callbacks, and each
 * subscription made through the explicit _IPvrEvents_Event members goes to a matching add_ or
 * remove_ method. The first subscription calls Init, which asks the container given to the
 * constructor for one connection point and creates the list of sink helpers. Each add creates a
 * new _IPvrEvents_SinkHelper holding just that handler, advises it on the connection point and
 * stores it with its cookie. Each remove finds the first helper whose field for that event equals
 * the handler, unadvises it, and releases the connection point once the list held only that
 * helper. All add and remove methods lock on the instance around this shared state.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
namespace Interop.TaldeVel
{
	/// <summary>
	/// _IPvrEvents_EventProvider
	/// </summary>
	internal sealed class _IPvrEvents_EventProvider : 
		_IPvrEvents_Event, 
		IDisposable
	{
		/// <summary>
		/// Source object that Init queries for the connection point; the constructor sets it and
		/// nothing in this class replaces it.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Holds one sink helper per subscribed handler, for all ten events, in subscription order;
		/// it is null before the first add and null again after the last helper is removed.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		/// <summary>
		/// Connection point that every sink helper is advised on; the add methods call Init while
		/// it is null.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Looks up the connection point by a fixed interface ID and starts a new, empty helper
		/// list; it is reached only from add methods, under the lock, while m_ConnectionPoint is
		/// null.
		/// </summary>
		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
			// Interface ID passed to FindConnectionPoint to select which connection point of the
			// container to use.
			Guid g = new Guid(new byte[]
				{
					0x39,
					0x5a,
					0x8f,
					0x93,
					0x5c,
					0x8d,
					0x35,
					0x4e,
					0x97,
					0x34,
					0xc8,
					0x47,
					0xf4,
					0x3b,
					0xea,
					0xba
				});
			// The connection point comes back through pCP and is stored only after the call
			// returns.
			m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
			m_ConnectionPoint = pCP;
			// Created together with the connection point, so both fields become non-null in the
			// same Init call.
			m_aEventSinkHelpers = new ArrayList();
		}
		/// <summary>
		/// Subscribes one OnRun handler with its own helper and its own cookie; for example, adding
		/// two handlers gives two helpers in the list and two Advise calls, so the source calls
		/// OnRun on each helper separately.
		/// </summary>
		public void add_OnRun(_IPvrEvents_OnRunEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					// Nothing is looked up on the source until the first handler of any event is
					// added, and the lookup runs again after a release.
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				// Advise hands the helper to the source as its event sink; if this call throws,
				// the helper has not yet been added to the list.
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				// The cookie is kept on the helper because the remove methods pass exactly this
				// value to Unadvise.
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				// Only this one delegate field is set, so every other callback on this helper
				// finds null and does nothing.
				_IPvrEvents_SinkHelper.m_OnRunDelegate = 
					handler;
				// The returned index is not used; the remove methods find helpers by scanning the
				// list.
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Unsubscribes one OnRun handler by scanning helpers from index 0 and stopping at the
		/// first whose OnRun field equals handler by delegate equality; an unknown handler, or a
		/// call when nothing was added, changes nothing.
		/// </summary>
		public void remove_OnRun(_IPvrEvents_OnRunEventHandler handler)
		{
			lock (this)
			{
				// This is null when nothing was ever added, or after the last helper was removed.
				if (m_aEventSinkHelpers != null)
				{
					// count is read before any removal, so the release check below sees the list's
					// old size.
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							// Helpers made for other events have a null OnRun field and are
							// skipped by the null test.
							if (_IPvrEvents_SinkHelper.m_OnRunDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnRunDelegate.Equals(handler))
							{
								// The helper leaves the list before Unadvise is called on its
								// cookie.
								m_aEventSinkHelpers.RemoveAt(i);
								// Disconnects this helper alone; other helpers stay advised on the
								// same connection point.
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								// count <= 1 means the helper just removed was the last one; for
								// example, with three helpers the first remove sees count 3 and
								// keeps everything, and the third sees count 1 and releases.
								if (count <= 1)
								{
									// Releases the runtime wrapper's reference to the connection
									// point; after this, the next add calls Init to look it up
									// again.
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								// At most one helper is removed per call, so a handler added twice
								// needs two removes.
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Same steps as add_OnRun, storing the handler in the helper's OnPause field; OnPause and
		/// OnRun helpers share one list and one connection point.
		/// </summary>
		public void add_OnPause(_IPvrEvents_OnPauseEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnPauseDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Matches only on the OnPause field, so a helper holding an OnRun or any other handler is
		/// never removed here.
		/// </summary>
		public void remove_OnPause(_IPvrEvents_OnPauseEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnPauseDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnPauseDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors add_OnRun for OnStop; every add, whatever the event, calls Advise once, so the
		/// source holds one sink per subscribed handler.
		/// </summary>
		public void add_OnStop(_IPvrEvents_OnStopEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnStopDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Mirrors remove_OnRun for OnStop; the release check counts helpers of every event, so the
		/// connection point stays while any handler of any event remains.
		/// </summary>
		public void remove_OnStop(_IPvrEvents_OnStopEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnStopDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnStopDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors add_OnRun, storing the handler in the OnDestroy field.
		/// </summary>
		public void add_OnDestroy(_IPvrEvents_OnDestroyEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnDestroyDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Mirrors remove_OnRun for OnDestroy; for example, with one OnRun and one OnDestroy
		/// helper, removing the OnDestroy handler sees count 2 and keeps the connection point.
		/// </summary>
		public void remove_OnDestroy(_IPvrEvents_OnDestroyEventHandler handler	)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnDestroyDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnDestroyDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors add_OnRun; the handler later receives the string and object that the source
		/// passes to OnFilterAdded.
		/// </summary>
		public void add_OnFilterAdded(_IPvrEvents_OnFilterAddedEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnFilterAddedDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Mirrors remove_OnRun, matching on the OnFilterAdded field.
		/// </summary>
		public void remove_OnFilterAdded(_IPvrEvents_OnFilterAddedEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnFilterAddedDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnFilterAddedDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors add_OnRun for OnPreConnect, whose handler takes the four arguments forwarded by
		/// the sink helper.
		/// </summary>
		public void add_OnPreConnect(_IPvrEvents_OnPreConnectEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnPreConnectDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Mirrors remove_OnRun, matching on the OnPreConnect field.
		/// </summary>
		public void remove_OnPreConnect(_IPvrEvents_OnPreConnectEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnPreConnectDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnPreConnectDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors add_OnRun for OnPostConnect, which carries the same four arguments as
		/// OnPreConnect.
		/// </summary>
		public void add_OnPostConnect(_IPvrEvents_OnPostConnectEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnPostConnectDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Mirrors remove_OnRun, matching on the OnPostConnect field.
		/// </summary>
		public void remove_OnPostConnect(_IPvrEvents_OnPostConnectEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnPostConnectDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnPostConnectDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors add_OnRun for OnPreRender, whose handler gets a string and an object.
		/// </summary>
		public void add_OnPreRender(_IPvrEvents_OnPreRenderEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnPreRenderDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Mirrors remove_OnRun, matching on the OnPreRender field.
		/// </summary>
		public void remove_OnPreRender(_IPvrEvents_OnPreRenderEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnPreRenderDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnPreRenderDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors add_OnRun for OnPostRender, whose handler gets the same two arguments as
		/// OnPreRender.
		/// </summary>
		public void add_OnPostRender(_IPvrEvents_OnPostRenderEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnPostRenderDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Mirrors remove_OnRun, matching on the OnPostRender field.
		/// </summary>
		public void remove_OnPostRender(_IPvrEvents_OnPostRenderEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnPostRenderDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnPostRenderDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}
		/// <summary>
		/// Mirrors add_OnRun for OnMediaEvent, whose handler gets an int code and two objects.
		/// </summary>
		public void add_OnMediaEvent(_IPvrEvents_OnMediaEventEventHandler handler)
		{
			lock (this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}
				_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = new _IPvrEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(_IPvrEvents_SinkHelper, out cookie);
				_IPvrEvents_SinkHelper.m_dwCookie = cookie;
				_IPvrEvents_SinkHelper.m_OnMediaEventDelegate = 
					handler;
				int index = m_aEventSinkHelpers.Add(_IPvrEvents_SinkHelper);
			}
		}
		/// <summary>
		/// Mirrors remove_OnRun for OnMediaEvent; once it removes the last helper, both shared
		/// fields are null again, as before the first add.
		/// </summary>
		public void remove_OnMediaEvent(_IPvrEvents_OnMediaEventEventHandler handler)
		{
			lock (this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					int i = 0;
					if (0 < count)
					{
						do
						{
							_IPvrEvents_SinkHelper _IPvrEvents_SinkHelper = (_IPvrEvents_SinkHelper)
								m_aEventSinkHelpers[i];
							if (_IPvrEvents_SinkHelper.m_OnMediaEventDelegate != null && _IPvrEvents_SinkHelper. 

								m_OnMediaEventDelegate.Equals(handler))
							{
								m_aEventSinkHelpers.RemoveAt(i);
								m_ConnectionPoint.Unadvise(_IPvrEvents_SinkHelper.m_dwCookie);
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							i++;
						}
						while (i < count);
					}
				}
			}
		}

		/// <summary>
		/// Explicit implementations of the _IPvrEvents_Event events, so += and -= on that interface
		/// reach the add_ and remove_ methods above.
		/// </summary>
		event _IPvrEvents_OnRunEventHandler _IPvrEvents_Event.OnRun { add { add_OnRun(value); } remove { remove_OnRun(value); } }
		event _IPvrEvents_OnPauseEventHandler _IPvrEvents_Event.OnPause { add { add_OnPause(value); } remove { remove_OnPause(value); } }
		event _IPvrEvents_OnStopEventHandler _IPvrEvents_Event.OnStop { add { add_OnStop(value); } remove { remove_OnStop(value); } }
		event _IPvrEvents_OnDestroyEventHandler _IPvrEvents_Event.OnDestroy { add { add_OnDestroy(value); } remove { remove_OnDestroy(value); } }
		event _IPvrEvents_OnFilterAddedEventHandler _IPvrEvents_Event.OnFilterAdded { add { add_OnFilterAdded(value); } remove { remove_OnFilterAdded(value); } }
		event _IPvrEvents_OnPreConnectEventHandler _IPvrEvents_Event.OnPreConnect { add { add_OnPreConnect(value); } remove { remove_OnPreConnect(value); } }
		event _IPvrEvents_OnPostConnectEventHandler _IPvrEvents_Event.OnPostConnect { add { add_OnPostConnect(value); } remove { remove_OnPostConnect(value); } }
		event _IPvrEvents_OnPreRenderEventHandler _IPvrEvents_Event.OnPreRender { add { add_OnPreRender(value); } remove { remove_OnPreRender(value); } }
		event _IPvrEvents_OnPostRenderEventHandler _IPvrEvents_Event.OnPostRender { add { add_OnPostRender(value); } remove { remove_OnPostRender(value); } }
		event _IPvrEvents_OnMediaEventEventHandler _IPvrEvents_Event.OnMediaEvent { add { add_OnMediaEvent(value); } remove { remove_OnMediaEvent(value); } }
		/// <summary>
		/// Only casts and stores the container, with no connection point queried until the first
		/// add; an object that does not support IConnectionPointContainer makes the cast throw
		/// InvalidCastException.
		/// </summary>
		public _IPvrEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
		}
		/// <summary>
		/// Looks up Finalize by reflection with a NonPublic instance search, because Finalize is
		/// protected, invokes it, and then calls GC.SuppressFinalize so the garbage collector does
		/// not queue the finalizer for this object.
		/// </summary>
		public void Dispose()
		{
			GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
			GC.SuppressFinalize(this);
		}
	}
}
