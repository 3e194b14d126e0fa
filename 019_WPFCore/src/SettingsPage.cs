/*
 * Describes settings pages with a class attribute and turns each attributed type into a bindable
 * item that creates its page lazily. CreateFromType reads the attribute, passes its Name through
 * the global translator for the display text, and packs the minimum size. CreateInstance later
 * builds the page once by reflection. It prefers a constructor that takes the navigation object
 * and, when init data is present, the data as well. DisplayName raises PropertyChanged so bound
 * views see later changes.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

using WELTETIX.Translation;

namespace WELTETIX.WPFCore
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class SettingsPageInfoAttribute : Attribute
    {
        public String Name { get; set; }
        public Double MinWidth { get; set; }
        public Double MinHeight { get; set; }
        public String ImagePackURI { get; set; }

        public static SettingsPageInfoAttribute GetForType(Type type)
        {
            // Inherited attributes count, so a class derived from an attributed page is described
            // by its base's attribute. Returns null when there is none.
            Object[] attributes = type.GetCustomAttributes(typeof(SettingsPageInfoAttribute), true);
            if (attributes.Length > 0)
            {
                return attributes[0] as SettingsPageInfoAttribute;
            }
            return null;
        }
    }

    public class SettingsPageItem : INotifyPropertyChanged
    {
        public static SettingsPageItem CreateFromType(Type aType)
        {
            return CreateFromType(aType, null);
        }

        public static SettingsPageItem CreateFromType(Type aType, Object initData)
        {
            SettingsPageInfoAttribute info = SettingsPageInfoAttribute.GetForType(aType);
            // A type without the attribute gives null rather than an item.
            if (info != null)
            {
                String displayName = Translator.Global.Localize(info.Name);
                // Unset MinWidth and MinHeight give a zero Size; a negative value makes the Size
                // constructor throw.
                return new SettingsPageItem(aType, info.Name, displayName, info.ImagePackURI, new Size(info.MinWidth, info.MinHeight), initData);
            }
            return null;
		}

        internal SettingsPageItem(Type type, String name, String displayName, String imagePackURI,
			Size minSize, Object initData)
		{
			Type = type;
            Name = name;
            DisplayName = displayName;
            ImagePackURI = imagePackURI;
            MinSize = minSize;
            InitData = initData;
        }

        public Type Type
        {
            get;
			private set;
        }

		public SettingsView View
		{
			get;
			private set;
		}

        public String Name
        {
            get; private set;
        }

        public String ImagePackURI
        {
            get; private set;
        }

        public Size MinSize
        {
            get; private set;
        }

        public Object InitData
        {
            get; private set;
        }

		private String m_DisplayName;

        public String DisplayName
        {
            get { return m_DisplayName; }
            internal set { m_DisplayName = value; OnPropertyChanged("DisplayName"); }
        }

        public void CreateInstance(ISettingsNavigation param)
        {
            // Builds at most once. If construction failed, Instance stays null and a later call
            // tries again.
            if (m_Instance == null)
            {
                // Any exception, including one from the page's own constructor, is swallowed.
                try
                {
                    // GetConstructors lists public instance constructors only.
                    ConstructorInfo[] constructors = Type.GetConstructors();
                    if (InitData != null)
                    {
                        foreach (ConstructorInfo mi in constructors)
                        {
                            ParameterInfo[] pi = mi.GetParameters();
                            // Parameter types must match exactly, so a constructor that takes a
                            // narrower type for the data is not chosen.
                            if (pi.Length == 2 && pi[0].ParameterType == typeof(ISettingsNavigation) && pi[1].ParameterType == typeof(Object))
                            {
                                m_Instance = mi.Invoke(new Object[] { param, InitData });
                                return;
                            }
                        }
                    }
                    else
                    {
                        foreach (ConstructorInfo mi in constructors)
                        {
                            ParameterInfo[] pi = mi.GetParameters();
                            if (pi.Length == 1 && pi[0].ParameterType == typeof(ISettingsNavigation))
                            {
                                m_Instance = mi.Invoke(new Object[] { param });
                                return;
                            }
                        }
                    }
                    // Reached when no matching constructor exists; it needs a public parameterless
                    // constructor.
                    m_Instance = Activator.CreateInstance(Type);
                }
                catch
                { }
            }
        }

		private Object m_Instance;

		public Object Instance
        {
            get { return m_Instance; }
        }

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
