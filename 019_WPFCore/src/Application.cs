using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using WELTETIX.Misc.Util;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// None runs every start independently; Permissive allows only one instance per session.
    /// </summary>
    public enum SingleInstanceMode
    {
        None,
        /// <summary>A second start in the same session hands over to the running instance (OnExitForSingleInstance) and exits.</summary>
        Permissive,
    }

    /// <summary>Base of the suite's WPF applications: data paths, the settings store (registered as ISettings with
    /// PublicInterface on construction, saved on exit), the theme manager and single-instance mode.</summary>
    public class Application : System.Windows.Application
    {
        private readonly WPFSettings m_Settings;
        private ThemeManager m_ThemeManager;
        private SingleInstanceMode m_SingleInstanceMode;
        private Mutex m_InstanceMutex;

        public Application()
        {
            // Three layers of settings: per-user roaming, machine-wide, and beside the program.
            // The store is registered here, so it is available from the constructor on, before any
            // startup handler runs.
            m_Settings = new WPFSettings(
                Path.Combine(RoamingUserDataPath, "UserSettings.xaml"),
                Path.Combine(AppDataPath, "AppSettings.xaml"),
                Path.Combine(StartupPath, "InstallSettings.xaml"));
            PublicInterface.Register<ISettings>(m_Settings);
        }

        /// <summary>Directory of the program.</summary>
        public static string StartupPath
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                // GetEntryAssembly returns null when the process was not started from a managed
                // executable; the domain base directory stands in then.
                return entry != null ? Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>Machine-wide data of the program (common application data).</summary>
        public static string AppDataPath { get { return DataPath(Environment.SpecialFolder.CommonApplicationData); } }

        /// <summary>Per-user, per-machine data of the program (local application data).</summary>
        public static string LocalUserDataPath { get { return DataPath(Environment.SpecialFolder.LocalApplicationData); } }

        private static string RoamingUserDataPath { get { return DataPath(Environment.SpecialFolder.ApplicationData); } }

        /// <summary>&lt;folder&gt;/&lt;SettingsRootPath of the program, or WELTETIX/&lt;program name&gt;&gt;, created when missing.</summary>
        private static string DataPath(Environment.SpecialFolder folder)
        {
            SettingsRootPathAttribute root = SettingsRootPathAttribute.Get();
            Assembly entry = Assembly.GetEntryAssembly();
            string rel = root != null ? root.Path : Path.Combine("WELTETIX", entry != null ? entry.GetName().Name : "WPFCore");
            string path = Path.Combine(Environment.GetFolderPath(folder), rel);
            // Creation failure is only traced. The path is returned anyway and may not exist.
            try { Directory.CreateDirectory(path); }
            catch (Exception ex) { Trace.WriteLine(ex.ToString()); }
            return path;
        }

        public ThemeManager ThemeManager
        {
            // Created on first access, not in the constructor.
            get { return m_ThemeManager ?? (m_ThemeManager = new ThemeManager()); }
        }

        /// <summary>Set in the derived constructor; a second instance hands over and exits right here.</summary>
        public SingleInstanceMode SingleInstanceMode
        {
            get { return m_SingleInstanceMode; }
            set
            {
                m_SingleInstanceMode = value;
                // Only the first non-None assignment takes the mutex. Later assignments, including
                // None, keep it held.
                if (value == SingleInstanceMode.None || m_InstanceMutex != null) return;
                bool createdNew;
                // The "Local\" prefix scopes the name to the logon session, so instances in other
                // sessions do not see each other. The mutex is owned by this thread from creation.
                m_InstanceMutex = new Mutex(true, "Local\\" + UniqueAppId, out createdNew);
                if (createdNew) return;
                // Matches by process name only and hands over the first other process of that
                // name.
                OnExitForSingleInstance(FindRunningInstance());
                // The process ends inside this setter, so nothing after the assignment in the
                // derived constructor runs in a second instance.
                Environment.Exit(0);
            }
        }

        /// <summary>Names the program for single-instance mode and inter-process messages.</summary>
        protected virtual string UniqueAppId
        {
            get { return GetType().FullName; }
        }

        /// <summary>Called in a second instance before it exits; <paramref name="singleInstance"/> is the running one, or null if not found.</summary>
        protected virtual void OnExitForSingleInstance(Process singleInstance)
        {
        }

        /// <summary>Adds the application-wide commands and key bindings to a window; the base adds none.</summary>
        public virtual void AttachCommandAndInputBindings(UIElement sender)
        {
        }

        /// <summary>Writes changed settings to disk.</summary>
        public void FlushSettings()
        {
            m_Settings.Save();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Settings are written while the mutex is still held.
            FlushSettings();
            if (m_InstanceMutex != null)
            {
                // Mutex ownership is per thread, so this release must run on the thread that
                // assigned SingleInstanceMode.
                m_InstanceMutex.ReleaseMutex();
                m_InstanceMutex = null;
            }
            base.OnExit(e);
        }

        private static Process FindRunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            foreach (Process p in Process.GetProcessesByName(current.ProcessName))
                if (p.Id != current.Id) return p;
            return null;
        }
    }
}
