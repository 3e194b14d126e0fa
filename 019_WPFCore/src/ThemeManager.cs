/*
 * Keeps the list of available themes and applies the chosen one by merging its resource dictionary
 * into the application's resources. Enabling fills the list with a built-in default, the themes
 * declared on the entry assembly and those in Theme.*.dll files beside it. It then restores the
 * saved id, or falls back to the first theme. Selecting swaps the merged dictionary, saves the id
 * and raises notifications; disabling clears the list and the selection.
 */
using System;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace WELTETIX.WPFCore
{
    //
    // Provides theme selection capacity
    //
    public class ThemeManager : INotifyPropertyChanged
	{
        internal ThemeManager()
		{
		}

		// Accessors and methods
		//
		public bool IsEnabled
		{
            get { return m_IsEnabled; }
            // Initialize and Terminate run only on a real change, so setting the same value twice
            // does not load the themes twice.
            set
			{
                if (m_IsEnabled != value)
				{
                    m_IsEnabled = value;
                    if (m_IsEnabled)
                        Initialize();
                    else
                        Terminate();
                }
          }
        }

		public ObservableCollection<ThemeDescription> Themes
		{
			get { return m_Themes; }
		}

		public ThemeDescription SelectedTheme
		{
			get { return m_SelectedTheme; }
			set
			{
				if (m_SelectedTheme != value)
				{
					// The comparisons here are by reference; any theme not in Themes, including
					// null, throws ArgumentException.
					if (!this.Themes.Contains(value))
					{
						throw new ArgumentException("Unknown ThemeDescription");
					}
					// SelectTheme swaps the dictionaries before the field changes; since it
					// returns true on every path, saving and notifying follow unless it throws.
					if (SelectTheme(value))
					{
						m_SelectedTheme = value;
						// The id is saved so that Initialize can restore it on the next enable;
						// without a settings service the choice is kept only in memory.
						Misc.Util.ISettings settings = Misc.Util.PublicInterface.Get<Misc.Util.ISettings>();
						if (settings != null)
						{
							// store theme id
							settings.Set(s_SelectedThemeKey, m_SelectedTheme.Id, Misc.Util.SettingsType.Auto);
						}
						OnPropertyChanged("SelectedTheme");
						OnPropertyChanged("SelectedThemeId");
					}
				}
			}
		}

		public String SelectedThemeId
		{
			get { return (m_SelectedTheme != null) ? m_SelectedTheme.Id : null; }
			set
			{
				// Unknown, null or empty ids are ignored without error, unlike assigning an
				// unknown SelectedTheme.
				ThemeDescription theme = ThemeDescriptionForId(value);
                if (theme != null)
                {
					SelectedTheme = theme;
                }
			}
		}

		private void Initialize()
		{
            // get application path
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // Without an entry assembly the list stays empty and nothing is selected.
            if (entryAssembly == null)
            {
                return;
            }

			// create default theme
			m_Themes.Add(new ThemeDescription("Id_Default", "Default", null));

			// add internal themes
			object[] attributes = entryAssembly.GetCustomAttributes(typeof(ThemeDescriptionAttribute), false);
			foreach (ThemeDescriptionAttribute themeAttribute in attributes)
			{
				m_Themes.Add(new ThemeDescription(themeAttribute.Id, themeAttribute.DisplayName, themeAttribute.Uri));
			}

			// list all external theme plugins
			try
			{
				// get application folder path
				string folderPath = Path.GetDirectoryName(entryAssembly.Location);

				// list all "Theme.*.dll" in folder
				DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
				// Only the executable's own folder is searched, and each matching file is loaded
				// into the process even if it declares no theme.
				FileInfo[] fileInfos = directoryInfo.GetFiles("Theme.*.dll");

				// inspect all selected files
				foreach (FileInfo fileInfo in fileInfos)
				{
					// load assembly
					Assembly assembly = Assembly.LoadFrom(fileInfo.FullName);

					// get theme description attributes
					attributes = assembly.GetCustomAttributes(typeof(ThemeDescriptionAttribute), false);
					foreach (ThemeDescriptionAttribute themeAttribute in attributes)
					{
						m_Themes.Add(new ThemeDescription(themeAttribute.Id, themeAttribute.DisplayName, themeAttribute.Uri));
					}
				}
			}
			catch (Exception e)
			{
				// Any failure ends the scan; themes added before it are kept and the error only
				// goes to trace output.
				Trace.WriteLine(e.ToString());
			}

			// get saved theme
			Misc.Util.ISettings settings = Misc.Util.PublicInterface.Get<Misc.Util.ISettings>();
			if (settings != null && settings.ContainsKey(s_SelectedThemeKey))
			{
				// test selected's theme id
				ThemeDescription themeDescription = ThemeDescriptionForId(settings.Get(s_SelectedThemeKey, null));
				if (themeDescription != null)
				{
					// Going through the setter merges the theme's dictionary and saves its id
					// again.
					SelectedTheme = themeDescription;
				}
			}
			// if not, use first item
			if (SelectedTheme == null && Themes.Count > 0)
			{
				// Themes[0] is the default added above, which has no URI, so no dictionary is
				// merged for it.
				SelectedTheme = Themes[0];
			}
        }

		private void Terminate()
		{
			// remove all themes
			m_Themes.Clear();
			// Only the list and the field are reset and no change notification is raised; the
			// merged dictionary is left in the application resources.
			m_SelectedTheme = null;
		}

		private bool SelectTheme(ThemeDescription theme)
		{
			// remove previous theme, it its existing
			if (m_SelectedResourceDictionary != null)
			{
				// The old dictionary is removed first so that only one theme's resources are
				// merged at a time.
				Application.Current.Resources.MergedDictionaries.Remove(m_SelectedResourceDictionary);
				m_SelectedResourceDictionary = null;
			}

			// add selected theme, if its not default theme
			if (!string.IsNullOrEmpty(theme.Uri))
			{
				// build relative uri
                Uri uri = new Uri(theme.Uri, System.UriKind.Relative);

				// The relative URI names compiled XAML inside the application; if that XAML is not
				// a ResourceDictionary, the as cast yields null.
				m_SelectedResourceDictionary = Application.LoadComponent(uri) as ResourceDictionary;
                Application.Current.Resources.MergedDictionaries.Add(m_SelectedResourceDictionary);
			}

            return true;
		}

		private ThemeDescription ThemeDescriptionForId(string id)
		{
			if (!string.IsNullOrEmpty(id))
			{
				foreach (ThemeDescription themeItem in this.Themes)
				{
					// The first match wins, so a plugin with a duplicate id never replaces the
					// default or an entry-assembly theme.
					if (themeItem.Id.CompareTo(id) ==0)
					{
						return themeItem;
					}
				}
			}
            return null;
		}

		// INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		// variables
        private bool m_IsEnabled;
		private static String s_SelectedThemeKey = "ThemeManager.Selected";
		private ObservableCollection<ThemeDescription> m_Themes = new ObservableCollection<ThemeDescription>();
		private ThemeDescription m_SelectedTheme;
		private ResourceDictionary m_SelectedResourceDictionary;
	}
}
