/*
 * Keeps an ordered list of settings items, and is itself an ISettings whose Apply, Reset, Cancel
 * and Has* members fan out over those items. Changes to the list raise Added and Removed, and a
 * change of SelectedIndex raises Selected, which SettingsControl handles to switch pages. Setting
 * Language pushes the culture to every item and then refreshes the owning control's UI. The
 * manager also holds the plugins, which are initialized and shut down in insertion order, and the
 * application options.
 */
namespace WELTETIX.RALRONOR
{
	#region SettingsManager
	using System;
	using System.Drawing;
	using System.Globalization;

	using System.Collections;
	using System.Windows.Forms;

	public class SettingsManager : SettingsBase, ISettingsManager, IList
	{
		public SettingsManager(SettingsControl sc)
		{
			m_SettingsControl = sc;

			// Assigning through base skips the override's item loop and its UpdateUiLanguage call;
			// the SettingsControl is still inside its constructor here and has not yet stored this
			// manager.
			base.Language = CultureInfo.CurrentUICulture;

			MinSize = new Size(640, 480);
		}

		#region ISettingsManager
		/// <summary>
		/// Returns the live list, so entries are added to it directly;
		/// SettingsControl.SetRalronorOptions expects every entry to be an Option.
		/// </summary>
		public ArrayList ApplicationOptions
		{
			get { return m_ApplicationOptions; }
		}
		#endregion

		#region external
		//////////////////////////////////
		// Plugins
		public void InitializePlugins()
		{
			// Each plugin is given this manager, in the order it was added.
			foreach (ISettingsPlugin plug in m_Plugins)
			{
				plug.Initialize(this);
			}
		}

		public void ShutdownPlugins()
		{
			foreach (ISettingsPlugin plug in m_Plugins)
			{
				plug.Shutdown();
			}
		}
		//////////////////////////////////
		#endregion

		#region public settings
		public void AddPlugin(ISettingsPlugin sp)
		{
			m_Plugins.Add(sp);
		}

		// Currently selected item index in SettingsManager.
		public int SelectedIndex
		{
			get { return m_nSelectedIndex; }
			set
			{
				if (value != m_nSelectedIndex)
				{
					m_nSelectedIndex = value;
					Fire(m_evtSelected, this, SelectedObject);
				}
			}
		}
		#endregion

		#region events
		public event SettingsEventHandler Added
		{
			add    { m_evtAdded   += value; }
			remove { m_evtAdded   -= value; }
		}

		public event SettingsEventHandler Removed
		{
			add    { m_evtRemoved += value; }
			remove { m_evtRemoved -= value; }
		}

		public event SettingsEventHandler Selected
		{
			add    { m_evtSelected += value; }
			remove { m_evtSelected -= value; }
		}
		#endregion

		#region IList interface
		public bool IsReadOnly
		{
			get { return m_Pages.IsReadOnly; }
		}

		public object this[int index]
		{
			get
			{
				return m_Pages[index];
			}
			// Replaces the item only when the old slot is non-null and holds a different object,
			// then raises Removed for the old item and Added for the new one.
			set
			{
				object oldValue = m_Pages[index];
				if (oldValue != null && oldValue != value)
				{
					m_Pages[index] = value;
					Fire(m_evtRemoved, this, oldValue);
					Fire(m_evtAdded,   this, value   );
				}
			}
		}

		public void RemoveAt(int index)
		{
			object oldValue = m_Pages[index];
			m_Pages.RemoveAt(index);
			Fire(m_evtRemoved, this, oldValue);
		}

		public void Insert(int index, object value)
		{
			m_Pages.Insert(index, value);
			Fire(m_evtAdded, this, value);
		}

		/// <summary>
		/// Removed is raised whether or not the value was in the list.
		/// </summary>
		public void Remove(object value)
		{
			m_Pages.Remove(value);
			Fire(m_evtRemoved, this, value);
		}

		public bool Contains(object value)
		{
			return m_Pages.Contains(value);
		}

		/// <summary>
		/// Removed is raised for each page before the list is emptied.
		/// </summary>
		public void Clear()
		{
			foreach (object page in m_Pages)
			{
				Fire(m_evtRemoved, this, page);
			}
			m_Pages.Clear();
		}

		public int IndexOf(object o)
		{
			return m_Pages.IndexOf(o);
		}

		/// <summary>
		/// Appends the item, raises Added, then recursively appends its AdditionalItems so they
		/// directly follow it. Example: on an empty list, item A with extras B and C gives indices
		/// 0, 1 and 2, and the call returns 0.
		/// </summary>
		public int Add(object o)
		{
			int iRet = m_Pages.Add(o);
			Fire(m_evtAdded, this, o);

			ISettings settings = o as ISettings;
			if (settings != null)
			{
				IList nodes = settings.AdditionalItems;
				if (nodes != null)
				{
					foreach (object node in nodes)
					{
						Add(node);
					}
				}
			}

			return iRet;
		}

		public bool IsFixedSize
		{
			get { return m_Pages.IsFixedSize; }
		}

		public bool IsSynchronized
		{
			get { return m_Pages.IsSynchronized; }
		}

		public int Count
		{
			get { return m_Pages.Count; }
		}

		public void CopyTo(Array array, int index)
		{
			m_Pages.CopyTo(array, index);
		}

		public Object SyncRoot
		{
			get { return m_Pages.SyncRoot; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_Pages.GetEnumerator();
		}
		#endregion

		#region overrides of SettingsBase

		#region ISettings
		/// <summary>
		/// Order of the setter: the base culture, then every item, then the control's UI. The
		/// control's Text is set last, and through OnTextChanged it updates the caption with the
		/// selected item's translated name.
		/// </summary>
		public override CultureInfo Language
		{
			get
			{
				return base.Language;
			}
			set
			{
				base.Language = value;
				foreach (object o in this)
				{
					ISettings settings = o as ISettings;
					if (settings != null)
					{
						settings.Language = value;
					}
				}
				if (m_SettingsControl != null)
				{
					m_SettingsControl.UpdateUiLanguage();

					ISettings settings = SelectedObject as ISettings;
					if (settings != null)
					{
						m_SettingsControl.Text = settings.Text;
					}
				}
			}
		}

		/// <summary>
		/// True as soon as any item reports true; HasReset and HasCancel follow the same rule.
		/// </summary>
		public override bool HasApply
		{
			get
			{
				foreach (object o in this)
				{
					ISettings settings = o as ISettings;
					if (settings != null && settings.HasApply)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Apply, Reset and Cancel each call every ISettings item in list order.
		/// </summary>
		public override void Apply()
		{
			foreach (object o in this)
			{
				ISettings settings = o as ISettings;
				if (settings != null)
				{
					settings.Apply();
				}
			}
		}

		public override bool HasReset
		{
			get
			{
				foreach (object o in this)
				{
					ISettings settings = o as ISettings;
					if (settings != null && settings.HasReset)
					{
						return true;
					}
				}
				return false;
			}
		}

		public override void Reset()
		{
			foreach (object o in this)
			{
				ISettings settings = o as ISettings;
				if (settings != null)
				{
					settings.Reset();
				}
			}
		}

		public override bool HasCancel
		{
			get
			{
				foreach (object o in this)
				{
					ISettings settings = o as ISettings;
					if (settings != null && settings.HasCancel)
					{
						return true;
					}
				}
				return false;
			}
		}

		public override void Cancel()
		{
			foreach (object o in this)
			{
				ISettings settings = o as ISettings;
				if (settings != null)
				{
					settings.Cancel();
				}
			}
		}
		#endregion

		/// <summary>
		/// The manager has no page of its own.
		/// </summary>
		protected override Control CreatePage()
		{
			return null;
		}
		#endregion

		#region private part

		private ArrayList		m_Pages		= new ArrayList();
		private ArrayList		m_ApplicationOptions = new ArrayList();

		/// <summary>
		/// Skips the call when the event has no subscribers.
		/// </summary>
		private void Fire(SettingsEventHandler handler, object sender, object item)
		{
			if (handler != null)
			{
				handler(sender, item);
			}
		}

		private object SelectedObject
		{
			get
			{
				// Returns null for the initial -1 and for any index beyond the current count.
				if (m_nSelectedIndex < 0 || m_nSelectedIndex >= Count)
				{
					return null;
				}
				return this[m_nSelectedIndex];
			}
		}

		private int             m_nSelectedIndex = -1;

		private SettingsEventHandler m_evtAdded;
		private SettingsEventHandler m_evtRemoved;
		private SettingsEventHandler m_evtSelected;

		private ArrayList		m_Plugins = new ArrayList();

		#endregion
		/// <summary>
		/// The owning control; it may be null, which the Language setter checks.
		/// </summary>
		private SettingsControl	m_SettingsControl;
	}
	#endregion
}
