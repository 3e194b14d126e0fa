/*
 * Tracks which components want the program to start with Windows, which want to block system
 * suspend, and which clients may veto shutdown. Registering or unregistering an id recomputes a
 * flag; a change of that flag writes or deletes the current user's Run registry value, or sets the
 * global suspend block, and then raises PropertyChanged. Shutdown requests from any thread are
 * moved to the dispatcher thread, where clients are asked in turn and the application shuts down
 * unless one wants to stay alive. Initialize must run before any register call, because it creates
 * the id collections those calls lock on; Terminate saves the autostart ids back to settings.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

using WELTETIX.Misc.IO;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Windows;
using WELTETIX.QUASL;
using WELTETIX.TV;

#endregion Usings

namespace TvApp
{
	#region ILifeTimeManager implementation

	/// <summary>
	/// Inherits WPF's DispatcherObject
	/// </summary>
	public class LifeTimeManager : DispatcherObject, ILifeTimeManager, System.ComponentModel.INotifyPropertyChanged, IInitializable
	{
		#region Constants

		/// <summary>
		/// Settings key under which the autostart ids persist between runs.
		/// </summary>
		private const string c_AutoStartIds = "LifeTimeManager.AutoStartIds";

		#endregion Constants

		#region Member Variables

		private StringCollection m_AutoStartIds = null;
		private bool m_IsAutoStartEnabled = false;

		/// <summary>
		/// Prevent-suspend ids are not persisted; Initialize starts them empty on every run.
		/// </summary>
		private StringCollection m_PreventSuspendIds = null;
		private bool m_IsPreventSuspendEnabled = false;

		private List<ILifeTimeManagerClient> m_Clients = new List<ILifeTimeManagerClient>();

		/// <summary>
		/// m_WithinShutdownCheck blocks nested shutdown checks; once m_ShutdownInitiated is set,
		/// every later query returns at once.
		/// </summary>
		private bool m_WithinShutdownCheck = false;
		private bool m_ShutdownInitiated = false;

		#endregion Member Variables

		#region INotifyPropertyChanged members

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region ILifeTimeMananger

		/// <summary>
		/// ID of the component that wants to automatically get started
		/// </summary>
		public void AutoStartRegister(string id)
		{
			// Duplicate ids are ignored, so a single unregister removes a component however often
			// it registered. The flag setter only acts on a change: registering a second id keeps
			// Count > 0 true and causes no registry write.
			lock (m_AutoStartIds)
			{
				if (!m_AutoStartIds.Contains(id))
				{
					m_AutoStartIds.Add(id);
				}
			}
			IsAutoStartEnabled = (m_AutoStartIds.Count > 0);
		}

		public void AutoStartUnregister(string id)
		{
			lock (m_AutoStartIds)
			{
				if (m_AutoStartIds.Contains(id))
				{
					m_AutoStartIds.Remove(id);
				}
			}
			IsAutoStartEnabled = (m_AutoStartIds.Count > 0);
		}

		public bool IsAutoStartEnabled
		{
			get { return m_IsAutoStartEnabled; }

			private set
			{
				if (m_IsAutoStartEnabled != value)
				{
					m_IsAutoStartEnabled = value;
					OnPropertyChanged("IsAutoStartEnabled");
				}
			}
		}

		/// <summary>
		/// ID of the component that wants to prevent PC suspension/hibernation
		/// </summary>
		public void PreventSuspendRegister(string id)
		{
			lock (m_PreventSuspendIds)
			{
				if (!m_PreventSuspendIds.Contains(id))
				{
					m_PreventSuspendIds.Add(id);
				}
			}
			IsPreventSuspendEnabled = (m_PreventSuspendIds.Count > 0);
		}

		public void PreventSuspendUnregister(string id)
		{
			lock (m_PreventSuspendIds)
			{
				if (m_PreventSuspendIds.Contains(id))
				{
					m_PreventSuspendIds.Remove(id);
				}
			}
			IsPreventSuspendEnabled = (m_PreventSuspendIds.Count > 0);
		}

		public bool IsPreventSuspendEnabled
		{
			get { return m_IsPreventSuspendEnabled; }

			private set
			{
				if (m_IsPreventSuspendEnabled != value)
				{
					m_IsPreventSuspendEnabled = value;
					OnPropertyChanged("IsPreventSuspendEnabled");
				}
			}
		}

		public void RegisterClient(ILifeTimeManagerClient client)
		{
			lock (m_Clients)
			{
				if (!m_Clients.Contains(client))
				{
					m_Clients.Add(client);
				}
			}
		}

		public void UnregisterClient(ILifeTimeManagerClient client)
		{
			lock (m_Clients)
			{
				m_Clients.Remove(client);
			}
			// Removing a client re-runs the check without UI, so the application can exit as soon
			// as the last client that kept it alive is gone.
			CheckForShutdown(false);
		}

		public void CheckForShutdown(bool allowUI)
		{
			QueryShutdown(allowUI, false);
		}

		public void ForceShutdown()
		{
			QueryShutdown(false, true);
		}

		#endregion ILifeTimeMananger

		#region Implementation

		// WARNING: This *NEEDS* to be executed on the UI thread
		public void QueryShutdown(bool allowUI, bool forceShutdown)
		{
			if (m_ShutdownInitiated) return;

			if (!CheckAccess())
			{
				// Queued with the same arguments and returns at once, so a caller on another
				// thread never learns the outcome.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<bool, bool>(this.QueryShutdown), allowUI, forceShutdown);
				return;
			}

			lock (this)
			{
				// Guards against calls that arrive while clients are being queried or while the
				// message box is shown.
				if (m_WithinShutdownCheck) return; // avoid reentrancy
				m_WithinShutdownCheck = true;
			}

			bool bShutdown = true;
			StringCollection messages = new StringCollection();

			lock (m_Clients)
			{
				List<ILifeTimeManagerClient> removableClients = null;
				foreach (ILifeTimeManagerClient client in m_Clients)
				{
					// A fresh argument object per client keeps one client's answer from carrying
					// over to the next.
					QueryShutdownArgs ar = new QueryShutdownArgs(forceShutdown);
					try
					{
						client.QueryShutdown(this, ar);
						// When forced, keep-alive answers are ignored and every client is asked;
						// otherwise the first keep-alive ends the loop, and later clients are
						// neither queried nor asked for messages.
						if (!forceShutdown && ar.WantsToKeepAlive)
						{
							PTrace.D1("Wants to keep alive: " + client);
							bShutdown = false;
							break;
						}
						if (!string.IsNullOrEmpty(ar.ShutdownMessage))
						{
							messages.Add(ar.ShutdownMessage);
						}
					}
					catch // OK, ILifeTimeManagerClient might have disappeared (to avoid caller dependency), simply remove it
					{
						// A client that throws is treated as gone; it is collected here and
						// removed after the loop, because the list cannot change during the
						// foreach.
						if (removableClients == null)
						{
							removableClients = new List<ILifeTimeManagerClient>();
						}
						removableClients.Add(client);
					}
				}

				if (removableClients != null)
				{
					foreach (ILifeTimeManagerClient client in removableClients)
					{
						m_Clients.Remove(client);
					}
				}
			}

			if (allowUI)
			{
				// Messages gathered before a veto are still shown, even when no shutdown follows.
				if (messages.Count > 0)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					foreach (string message in messages)
					{
						sb.AppendLine(message);
					}

					WELTETIX.WPFCore.MessageBox.Show("ShutdownMessages", sb.ToString(), ((WELTETIX.Translation.ITranslate)WELTETIX.Translation.Translator.Global).Localize("App.Caption"));
				}
			}

			if (bShutdown)
			{
				// Set before Shutdown so that any query arriving during shutdown returns early.
				m_ShutdownInitiated = true;
				App.Current.Shutdown();
			}

			lock (this)
			{
				m_WithinShutdownCheck = false;
			}
		}

		#endregion Implementation

		#region IInitializable implementation

		public void Initialize(IInitializationData config)
		{
			// A missing setting, or one of another type, leaves an empty collection.
			m_AutoStartIds = config.Settings.Get(c_AutoStartIds, (object)null) as StringCollection;
			if (m_AutoStartIds == null)
			{
				m_AutoStartIds = new StringCollection();
			}

			// The field is assigned directly, so initialization neither touches the registry nor
			// raises PropertyChanged.
			m_IsAutoStartEnabled = (m_AutoStartIds.Count > 0);

			m_PreventSuspendIds = new StringCollection();
			m_IsPreventSuspendEnabled = (m_PreventSuspendIds.Count > 0);
		}

		public void Terminate(IInitializationData config)
		{
			config.Settings.Set(c_AutoStartIds, m_AutoStartIds, SettingsType.Shared);
		}

		#endregion IInitializable implementation

		#region Private managment code

		private void OnPropertyChanged(string propertyName)
		{
			// The registry or suspend side effect runs before listeners are notified.
			if (propertyName == "IsAutoStartEnabled")
			{
				SetAutoStart();
			}
			else if (propertyName == "IsPreventSuspendEnabled")
			{
				SetPreventSuspend();
			}

			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		private void SetAutoStart()
		{
			// Opened writable; if the Run key is missing, nothing is changed.
			RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
			if (regKey != null)
			{
				if (IsAutoStartEnabled)
				{
					// Add autostart to registry
					regKey.SetValue("TVCenter.exe", String.Format("{0} -server", InstallPath.TvCenterExe));
				}
				else
				{
					// The false argument means no exception is thrown when the value is already
					// absent.
					regKey.DeleteValue("TVCenter.exe", false);
				}
				regKey.Flush();
			}
		}

		private void SetPreventSuspend()
		{
			// Mirrors the flag: true while at least one id is registered.
			SystemHelper.Global.BlockSuspend = IsPreventSuspendEnabled;
		}

		#endregion Private managment code
	}

	#endregion ILifeTimeManager implementation
}
