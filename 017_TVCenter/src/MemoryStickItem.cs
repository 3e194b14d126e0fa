/*
 * Presents one removable drive as a view model and runs one of four asynchronous jobs on it:
 * writing sync data to the stick, reading it back, restoring an install or backing one up. Each
 * job starts through a MemoryStickHelper Begin call whose IProgressiveAsyncResult is kept in its
 * own field. Progress callbacks are posted to the dispatcher to update Progress. The completion
 * callback AsyncResultDone ends the job, clears that field, refreshes cached device state and sets
 * MemoryStickItemOperation back to None. That value drives the Can predicates of the routed
 * commands, so while a job runs only its own command stays enabled and Eject is blocked.
 */
using System;
using System.IO;
using System.Windows.Input;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Helper;
using WELTETIX.TV.MemoryStick;
using WELTETIX.WPFCore;

namespace TvApp
{
    public class MemoryStickItem : ViewModel
    {
        #region Fields

        /// <summary>
        /// Drive this item stands for; its Path is the root from which both base paths are built.
        /// </summary>
        private LogicalDisk m_LogicalDisk;
        /// <summary>
        /// One handle per job kind; a non-null handle means that job was started and
        /// AsyncResultDone has not yet run for it, and AsyncResultDone tells the jobs apart by
        /// comparing references with these fields.
        /// </summary>
        private IProgressiveAsyncResult m_AsyncResultWrite;
        private IProgressiveAsyncResult m_AsyncResultRead;
        private IProgressiveAsyncResult m_AsyncResultRestoreInstall;
        private IProgressiveAsyncResult m_AsyncResultBackupInstall;
        private MemoryStickItemOperation m_MemoryStickItemOperation;
        /// <summary>
        /// Last value reported through SyncProgress, reset to 0 each time a job starts.
        /// </summary>
        private double m_Progress = 0;
        /// <summary>
        /// Stays MinValue until the constructor reads the date from the stick, and is re-read after
        /// each completed write.
        /// </summary>
        private DateTime m_ConfigurationDate = DateTime.MinValue;
        /// <summary>
        /// Read from the drive root in the constructor and read again after a completed restore.
        /// </summary>
        private string m_InstallVersionOnDevice;

        #endregion /Fields

        #region Constructors

        /// <summary>
        /// Reads the cached date and install version from the stick before the commands are wired,
        /// so bindings start with current values.
        /// </summary>
        public MemoryStickItem(LogicalDisk logicalDisk)
        {
            m_LogicalDisk = logicalDisk;

            ConfigurationDate = MemoryStickHelper.GetConfigurationDate(DefaultSyncBasePath);

            InstallVersionOnDevice = MemoryStickHelper.GetInstallVersion(DefaultInstallBasePath);
            
            // Each command gets a Can predicate plus an action; ShowInExplorer is registered
            // without a predicate.
            RegisterCommand(CmdWriteSyncData, param => CanWriteSyncData, param => WriteSyncData());
            RegisterCommand(CmdReadSyncData, param => CanReadSyncData, param => ReadSyncData());
            RegisterCommand(CmdRestoreInstall, param => CanRestoreInstall, param => RestoreInstall());
            RegisterCommand(CmdBackupInstall, param => CanBackupInstall, param => BackupInstall());
            RegisterCommand(CmdEject, param => CanEject, param => Eject());
            RegisterCommand(CmdShowInExplorer, param => ShowInExplorer());
        }

        #endregion /Constructors

        #region Properties

        #region LogicalDisk

        public LogicalDisk LogicalDisk
        {
            get
            {
                return m_LogicalDisk;
            }
        }

        #endregion /LogicalDisk

        #region Progress

        public double Progress
        {
            get { return m_Progress; }
            private set
            {
                if (m_Progress != value)
                {
                    m_Progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        #endregion /Progress

        #region ImageSourceId

        public string ImageSourceId
        {
            // Looks up device info by the source name of the drive's associated Pvr id and yields
            // null when no device info is found.
            get
            {
                // Find out device type of associated Pvr device
                DeviceInfo deviceInfo = ProductManager.Global.GetDeviceInfo(PvrDeviceHelper.GetSourceName(LogicalDisk.AssociatedPvrId));

                return (deviceInfo != null) ? deviceInfo.ImagePath : null;
            }
        }

        #endregion /ImageSourceId

        #region ConfigurationDate

        public DateTime ConfigurationDate
        {
            get
            {
                return m_ConfigurationDate;
            }
            set
            {
                if (m_ConfigurationDate != value)
                {
                    m_ConfigurationDate = value;
                    OnPropertyChanged("ConfigurationDate");
                }
            }
        }

        #endregion /ConfigurationDate

        #region HasConfigurationOnDevice

        public bool HasConfigurationOnDevice
        {
            // Asked of the stick on every read rather than cached, so AsyncResultDone raises its
            // change notification by hand after a write.
            get
            {
                return MemoryStickHelper.CanReadSync(DefaultSyncBasePath);
            }
        }

        #endregion /HasConfigurationOnDevice

        #region InstallVersionOnDevice

        public string InstallVersionOnDevice
        {
            get
            {
                return m_InstallVersionOnDevice;
            }
            set
            {
                if (m_InstallVersionOnDevice != value)
                {
                    m_InstallVersionOnDevice = value;
                    OnPropertyChanged("InstallVersionOnDevice");
                }
            }
        }

        #endregion /InstallVersionOnDevice

        #region HasInstallerOnDevice

        public bool HasInstallerOnDevice
        {
            // Live check of the drive root like HasConfigurationOnDevice; its change notification
            // is raised after a restore completes.
            get
            {
                return MemoryStickHelper.CanBackupInstall(DefaultInstallBasePath);
            }
        }

        #endregion /HasInstallerOnDevice

        #region MemoryStickItemOperation

        public MemoryStickItemOperation MemoryStickItemOperation 
        {
            get
            {
                return m_MemoryStickItemOperation;
            }
            // Also notifies IsWorking because that property is derived from this one, and calls
            // InvalidateRequerySuggested so WPF re-evaluates every Can predicate, all of which
            // test this value.
            private set
            {
                if (m_MemoryStickItemOperation != value)
                {
                    m_MemoryStickItemOperation = value;
                    OnPropertyChanged("MemoryStickItemOperation");
                    OnPropertyChanged("IsWorking");
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        #endregion /MemoryStickItemOperation

        #region IsWorking

        public bool IsWorking
        {
            get
            {
                return (MemoryStickItemOperation != MemoryStickItemOperation.None);
            }
        }

        #endregion /IsWorking

        #endregion /Properties

        #region Methods

        /// <summary>
        /// Stops only the first non-null handle, in the order write, read, restore, backup; jobs
        /// started through the commands run one at a time, so in that case at most one handle is
        /// set.
        /// </summary>
        public void StopOperations()
        {
            if (m_AsyncResultWrite != null)
            {
                m_AsyncResultWrite.Stop(); 
            }
            else if (m_AsyncResultRead != null)
            {
                m_AsyncResultRead.Stop();
            }
            else if (m_AsyncResultRestoreInstall != null)
            {
                m_AsyncResultRestoreInstall.Stop();
            }
            else if (m_AsyncResultBackupInstall != null)
            {
                m_AsyncResultBackupInstall.Stop();
            }
        }

        #region WriteSyncData

        /// <summary>
        /// Static, so every item shares the command; the can/execute handlers registered in the
        /// constructor bind it to this instance.
        /// </summary>
        public static RoutedCommand CmdWriteSyncData = new RoutedCommand();

        public bool CanWriteSyncData
        {
            get
            {
                // True while idle or while a write runs, so the same button can cancel the write.
                return (MemoryStickItemOperation == MemoryStickItemOperation.None
                    || MemoryStickItemOperation == MemoryStickItemOperation.WriteSyncData);
            }
        }

        /// <summary>
        /// Toggles the job: with no handle it starts a write, otherwise it asks the running one to
        /// stop. The handle is cleared only in AsyncResultDone.
        /// </summary>
        public void WriteSyncData()
        {
            if (m_AsyncResultWrite == null)
            {
                // Start

                Progress = 0;

                // Passes the device manager, the global configuration manager and the app's TV
                // configuration along with AsyncResultDone and SyncProgress as callbacks.
                m_AsyncResultWrite = MemoryStickHelper.BeginWriteSyncData(
                    PublicInterface.Get<IDeviceManager>(),
                    ConfigurationManager.Global,
                    App.Current.TvContext.Configuration,
                    DefaultSyncBasePath,
                    LogicalDisk,
                    AsyncResultDone,
                    SyncProgress
                    );

                // A completion reported from a worker thread is queued to the dispatcher, so it
                // runs only after this assignment.
                MemoryStickItemOperation = MemoryStickItemOperation.WriteSyncData;
            }
            else
            {
                // Stop
                m_AsyncResultWrite.Stop();
            }
        }

        #endregion /WriteSyncData

        #region ReadSyncData

        public static RoutedCommand CmdReadSyncData = new RoutedCommand();

        public bool CanReadSyncData
        {
            get
            {
                // Reading needs an idle item and sync data the helper can read at the sync base
                // path.
                return (
                    (MemoryStickItemOperation == MemoryStickItemOperation.None
                        && MemoryStickHelper.CanReadSync(DefaultSyncBasePath))
                    || MemoryStickItemOperation == MemoryStickItemOperation.ReadSyncData
                    );
            }
        }

        public void ReadSyncData()
        {
            // Starts only while idle. Unlike the other three jobs, calling it again has no stop
            // branch.
            if (!IsWorking && m_AsyncResultRead == null)
            {
                // Start

                Progress = 0;

                m_AsyncResultRead = MemoryStickHelper.BeginReadSyncData(
                    ConfigurationManager.Global,
                    App.Current.TvContext.Configuration,
                    DefaultSyncBasePath,
                    LogicalDisk,
                    AsyncResultDone,
                    SyncProgress
                    );

                MemoryStickItemOperation = MemoryStickItemOperation.ReadSyncData;
            }
        }

        #endregion /ReadSyncData

        #region RestoreInstall

        public static RoutedCommand CmdRestoreInstall = new RoutedCommand();

        public bool CanRestoreInstall
        {
            get
            {
                // Restore asks the helper through its parameterless CanRestoreInstall, without the
                // drive path, unlike backup.
                return (
                    (MemoryStickItemOperation == MemoryStickItemOperation.None
                        && MemoryStickHelper.CanRestoreInstall())
                    || MemoryStickItemOperation == MemoryStickItemOperation.RestoreInstall
                    );
            }
        }

        /// <summary>
        /// Same toggle as WriteSyncData; the helper gets the drive root as the install base path.
        /// </summary>
        public void RestoreInstall()
        {
            if (m_AsyncResultRestoreInstall == null)
            {
                // Start

                Progress = 0;

                m_AsyncResultRestoreInstall = MemoryStickHelper.BeginRestoreInstall(
                    DefaultInstallBasePath,
                    AsyncResultDone,
                    SyncProgress
                    );

                MemoryStickItemOperation = MemoryStickItemOperation.RestoreInstall;
            }
            else
            {
                // Stop
                m_AsyncResultRestoreInstall.Stop();
            }
        }

        #endregion /RestoreInstall

        #region BackupInstall

        public static RoutedCommand CmdBackupInstall = new RoutedCommand();

        public bool CanBackupInstall
        {
            get
            {
                return (
                    (MemoryStickItemOperation == MemoryStickItemOperation.None
                        && MemoryStickHelper.CanBackupInstall(DefaultInstallBasePath))
                    || MemoryStickItemOperation == MemoryStickItemOperation.BackupInstall
                    );
            }
        }

        /// <summary>
        /// Same start-or-stop toggle; a completed backup only clears its handle and refreshes no
        /// cached values.
        /// </summary>
        public void BackupInstall()
        {
            if (m_AsyncResultBackupInstall == null)
            {
                // Start

                Progress = 0;

                m_AsyncResultBackupInstall = MemoryStickHelper.BeginBackupInstall(
                    DefaultInstallBasePath,
                    AsyncResultDone,
                    SyncProgress
                    );

                MemoryStickItemOperation = MemoryStickItemOperation.BackupInstall;
            }
            else
            {
                // Stop
                m_AsyncResultBackupInstall.Stop();
            }
        }

        #endregion /BackupInstall

        #region ShowInExplorer

        public static RoutedCommand CmdShowInExplorer = new RoutedCommand();

        /// <summary>
        /// Opens Explorer with /select and the quoted drive path; any exception from launching is
        /// swallowed so the UI is left unchanged.
        /// </summary>
        public void ShowInExplorer()
        {
            try
            {
                System.Diagnostics.Process.Start("Explorer", String.Format("/select,\"{0}\"", LogicalDisk.Path));
            }
            catch
            {
            }
        }

        #endregion /ShowInExplorer

        #region Eject

        public static RoutedCommand CmdEject = new RoutedCommand();

        public bool CanEject
        {
            get
            {
                // Ejecting is allowed only while no job runs on the drive.
                return (MemoryStickItemOperation == MemoryStickItemOperation.None);
            }
        }

        public void Eject()
        {
            WELTETIX.Misc.IO.DriveEject.Eject(LogicalDisk.Path);
        }

        #endregion /Eject

        #endregion /Methods

        #region Functions

        /// <summary>
        /// Recomputed on each access: for a Path of "E:" the helper receives "E:\" and derives the
        /// sync folder from it.
        /// </summary>
        private string DefaultSyncBasePath
        {
            get
            {
                return MemoryStickHelper.GetDefaultBasePathFromDriveLetter(LogicalDisk.Path + Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// The drive root with a trailing separator, e.g. "E:\" for Path "E:".
        /// </summary>
        private string DefaultInstallBasePath
        {
            get
            {
                return LogicalDisk.Path + Path.DirectorySeparatorChar;
            }
        }

        #endregion /Functions

        #region EventHandlers

        private void AsyncResultDone(IAsyncResult ar)
        {
            // Callbacks may arrive on a worker thread, so the method re-posts itself to the UI
            // thread and returns, because it touches bound properties.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new AsyncCallback(AsyncResultDone), ar);
                return;
            }

            try
            {
                // An exception from the matching End call is shown in a message box, and the
                // cleanup below still runs.
                if (ar == m_AsyncResultRead)
                {
                    MemoryStickHelper.EndReadSyncData(ar);
                }
                else if (ar == m_AsyncResultWrite)
                {
                    MemoryStickHelper.EndWriteSyncData(ar);
                }
                else if (ar == m_AsyncResultRestoreInstall)
                {
                    MemoryStickHelper.EndRestoreInstall(ar);
                }
                else if (ar == m_AsyncResultBackupInstall)
                {
                    MemoryStickHelper.EndBackupInstall(ar);
                }
            }
            catch (Exception e)
            {
                WELTETIX.WPFCore.MessageBox.Show(ControlHelper.GetWindowForFocusedElement(), e.Message, WELTETIX.Translation.Translator.Global.Localize("Error"));
            }

            // Clears the handle so the next command call starts a new job; after a write the date
            // and HasConfigurationOnDevice are refreshed, after a restore the version and
            // HasInstallerOnDevice.
            if (ar == m_AsyncResultRead)
            {
                m_AsyncResultRead = null;
            }
            else if (ar == m_AsyncResultWrite)
            {
                m_AsyncResultWrite = null;
                ConfigurationDate = MemoryStickHelper.GetConfigurationDate(DefaultSyncBasePath);
                OnPropertyChanged("HasConfigurationOnDevice");
            }
            else if (ar == m_AsyncResultRestoreInstall)
            {
                m_AsyncResultRestoreInstall = null;
                InstallVersionOnDevice = MemoryStickHelper.GetInstallVersion(DefaultInstallBasePath);
                OnPropertyChanged("HasInstallerOnDevice");
            }
            else if (ar == m_AsyncResultBackupInstall)
            {
                m_AsyncResultBackupInstall = null;
            }

            // Reset even when ar matches none of the handles, which re-enables all commands
            // through the setter.
            MemoryStickItemOperation = MemoryStickItemOperation.None;
        }

        private void SyncProgress(IProgressiveAsyncResult sender, double progress, object data)
        {
            // Always posted to the dispatcher, even from the UI thread, so Progress updates arrive
            // asynchronously and in order of posting.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new EventHandlerT<double>((aProgress) =>
                {
                    Progress = aProgress;
                }), progress);
        }

        #endregion /EventHandlers
    }
}
