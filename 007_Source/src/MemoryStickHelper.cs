/*
 * Moves two kinds of data between this machine and a memory stick or recovery folder. The first is
 * synchronisation data: a channel file plus a zip of selected licensing files. The second is an
 * installation backup, whose files and directories are listed in a deployment manifest. Each
 * public Begin method fills an async result object, queues a private worker on the thread pool and
 * returns at once; the worker finishes with SetAsCompleted, passing either a bool or the caught
 * exception, and the matching End method casts the result back and calls EndInvoke. Writing sync
 * data keeps a hidden guard file in the target folder until it succeeds, and CanReadSync refuses a
 * folder while that file exists. Backup and restore copy through the native CopyFileEx, whose
 * progress callback reads the stop flag and the running byte counts kept on the shared
 * CopyAysncResult.
 */
using System;
using System.Collections.Generic;
using WELTETIX.TV.Licensing;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.MemoryStick;
using WELTETIX.Misc.Util;
using System.Threading;
using WELTETIX.QUASL;
using System.IO;
using static WELTETIX.Pixie;
using System.Xml;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;
using WELTETIX.Misc.IO;

namespace WELTETIX.TV.Assistant
{
    public class MemoryStickHelper
    {
        #region Types

        /// <summary>
        /// Mirrors the native copy progress callback signature; CopyFileProgressCallback returns 0
        /// to let the copy continue and 1 to cancel it.
        /// </summary>
        public delegate uint CopyProgressRoutine(
            long TotalFileSize,
            long TotalBytesTransferred,
            long StreamSize,
            long StreamBytesTransferred,
            uint dwStreamNumber,
            uint dwCallbackReason,
            IntPtr hSourceFile,
            IntPtr hDestinationFile,
            IntPtr userData
            );


        /// <summary>
        /// Shared by every file copy of one backup or restore: BytesToCopy is set once before
        /// copying starts, and BytesCopied grows only after each whole file is done. Progress is
        /// therefore (BytesCopied + bytes of the current file) / BytesToCopy. The installation base
        /// path travels in AsyncState rather than in a property.
        /// </summary>
        private class CopyAysncResult<T> : ProgressiveAsyncResult<T>
        {
            public CopyAysncResult(AsyncCallback asyncCallback, object state, ASyncResultProgressCallback progressCallback)
                : base(asyncCallback, state, progressCallback)
            {
            }

            public long BytesToCopy { get; set; }
            public long BytesCopied { get; set; }
        }

        /// <summary>
        /// Links a licensing feature to the numeric id that names its .pf2 file; WritePixie formats
        /// the id as a decimal number, so an id of 100109 matches a file named 100109.pf2.
        /// </summary>
        private class FeatureMap
        {
            public FeatureMap(Features feature, FeatureIDs featureId) { Feature = feature; FeatureId = featureId; }
            public Features Feature { get; set; }
            public FeatureIDs FeatureId { get; set; }
        }

        /// <summary>
        /// helper class to handle installation data on Flash
        /// </summary>
        private class InstallationInformation
        {
            /// <summary>
            /// Root folder for the manifest; every File and Directory entry it lists is combined
            /// with this path, so entries must be relative to it.
            /// </summary>
            private string m_BasePath;
            private List<string> m_Files = new List<string>();
            private List<string> m_Directories = new List<string>();
            /// <summary>
            /// Makes the manifest load happen at most once per instance; callers create a new
            /// instance each time, so every check reads the disk again.
            /// </summary>
            private bool m_IsInitialized;
            /// <summary>
            /// Stays false unless the manifest parsed without error and every listed entry exists.
            /// </summary>
            private bool m_IsInstallValid;

            /// <summary>
            /// Performs no disk access; the first property read triggers CheckInit.
            /// </summary>
            public InstallationInformation(string basePath)
            {
                m_BasePath = basePath;
            }

            public bool IsInstallValid
            {
                get 
                {
                    CheckInit();
                    return m_IsInstallValid;
                }
            }

            /// <summary>
            /// Returns a new array on each call, holding full paths; it is empty whenever the
            /// install is not valid.
            /// </summary>
            public string[] Files
            {
                get
                {
                    CheckInit();
                    return m_Files.ToArray();
                }
            }

            public string[] Directories
            {
                get
                {
                    CheckInit();
                    return m_Directories.ToArray();
                }
            }

            /// <summary>
            /// Loads the manifest lazily. The expected shape is a Deployment root holding a Content
            /// element whose File and Directory children contain relative paths, and other elements
            /// are skipped. A missing manifest, or any exception while reading or checking it,
            /// leaves the install invalid. A manifest that lists nothing still counts as valid.
            /// </summary>
            private void CheckInit()
            {
                if (m_IsInitialized)
                    return;
                string deploymentContentFile = Path.Combine(m_BasePath, s_DeploymentContentFile);
                if (File.Exists(deploymentContentFile))
                {
                    try
                    {
                        using (XmlReader reader = XmlReader.Create(deploymentContentFile))
                        {
                            reader.MoveToContent();
                            // ReadStartElement throws when the element name differs, which lands
                            // in the catch below and leaves the install invalid.
                            reader.ReadStartElement("Deployment");
                            reader.ReadStartElement("Content");
                            while (reader.Read())
                            {
                                if (reader.IsStartElement("File"))
                                    m_Files.Add(Path.Combine(m_BasePath, reader.ReadString()));
                                else if (reader.IsStartElement("Directory"))
                                    m_Directories.Add(Path.Combine(m_BasePath, reader.ReadString()));
                            }
                        }

                        // now check whether everything listed exists
                        {
                            // Stops at the first missing file; directories are only checked once
                            // all files exist.
                            bool valid = true;                        
                            foreach (string file in m_Files)
                            {
                                if (!File.Exists(file))
                                {
                                    valid = false;
                                    break;
                                }
                            }
                            if (valid)
                            {
                                foreach (string dir in m_Directories)
                                {
                                    if (!Directory.Exists(dir))
                                    {
                                        valid = false;
                                        break;
                                    }
                                }
                            }
                            m_IsInstallValid = valid;
                        }

                    }
                    catch (Exception)
                    { 
                        // ignore
                    }
                }
                // Also discards entries collected before an exception, so callers of Files and
                // Directories never see a partial list.
                if (!m_IsInstallValid)
                {
                    m_Files.Clear();
                    m_Directories.Clear();
                }
                // Set even after a failure, so the same instance never retries the check.
                m_IsInitialized = true;
            }
        }

        #endregion

        #region Members

        // member variables
        private static string s_FolderNameBasePath = "TVCenter Sync";
        /// <summary>
        /// Name of the zip archive written into the sync folder; it has no extension.
        /// </summary>
        private static string s_FileNameSyncData = "Config";
        /// <summary>
        /// Marker file that exists in the sync folder while a write is in progress or after a write
        /// failed.
        /// </summary>
        private static string s_FileNameWriteSyncGuard = "WriteSyncInProgress";
        /// <summary>
        /// Manifest name, read both from an installation base path and from the recovery folder.
        /// </summary>
        private static string s_DeploymentContentFile = "Deployment.xml";
        /// <summary>
        /// The last-write time of this file is reported as the configuration date.
        /// </summary>
        private static string s_FileNameChannels = "Channels.xml";
        /// <summary>
        /// Only product files with these names are copied to the stick, matched case-insensitively
        /// against the file names found.
        /// </summary>
        private static string[] s_PixieProducts = new string[] { "40040.pp2", "40050.pp2" };
        // the settings really don't seem to fit into the FeatureId enum, but for the sake of differentiation, I used really big numbers
        private static FeatureMap[] s_FeatureMaps = new FeatureMap[]
        {
            new FeatureMap(Features.Program_Guide, (FeatureIDs) 999999),
            new FeatureMap(Features.Add_Search_Wizard, (FeatureIDs) 100109),
            new FeatureMap(Features.MediaCenter, (FeatureIDs) 100203),
            new FeatureMap(Features.Teletext_Display, (FeatureIDs) 100276),
            new FeatureMap(Features.Teletext_Decode, (FeatureIDs) 100275),
            new FeatureMap(Features.Teletext_Recording, (FeatureIDs) 100154),
            new FeatureMap(Features.Teletext_Edit, (FeatureIDs) 100274),
            new FeatureMap(Features.Teletext_Record_Licence, (FeatureIDs) 100430),
        };

        #endregion

        #region Interops

        // this is sort of hack, but it doesn't make any sense to define the whole DLL interface just to call one method
        [DllImport("KERNEL32.DLL", SetLastError = true)]
        public static extern int CopyFileEx( 
            string lpExistingFileName,
            string lpNewFileName,
            [MarshalAs(UnmanagedType.FunctionPtr)] CopyProgressRoutine lpProgressRoutine,
            IntPtr lpData,
            ref int pbCancel,
            uint dwCopyFlags
            );

        #endregion
        #region Properties

        /// <summary>
        /// Gets the folder where to find the pixie products to read / write (depends on platform)
        /// </summary>
        private static string PixieDataPath
        {
            get
            {
                // Under the common application data folder; WritePixie reads its files from here
                // and ReadPixie extracts into it.
                string profileBasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                profileBasePath = Path.Combine(profileBasePath, "WELTETIX Systems");
                profileBasePath = Path.Combine(profileBasePath, "Pixie");
                return profileBasePath;
            }
        }

        private static string InstallRecoveryDataPath
        {
            get
            {
                // Backup target and restore source; each backup deletes and recreates this folder.
                string profileBasePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                profileBasePath = Path.Combine(profileBasePath, "WELTETIX Systems");
                profileBasePath = Path.Combine(profileBasePath, "TVCenter Flash Recovery");
                return profileBasePath;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// calculates the default synchronisation base path out of the drive letter
        /// </summary>
        /// <param name="driveLetter">drive letter of the memory stick</param>
        /// <returns></returns>
        public static string GetDefaultBasePathFromDriveLetter(string driveLetter)
        {
            // Pass the drive letter with a trailing separator: Path.Combine adds no separator
            // after a bare "E:", which would give a drive-relative path such as "E:folder".
            string result = Path.Combine(driveLetter, s_FolderNameBasePath);
            return result;
        }

        #region Sync data

        /// <summary>
        /// Begins to write out synchronisation data to a memory stick
        /// </summary>
        /// <param name="deviceManager">device manager</param>
        /// <param name="configurationManager">configuration manager</param>
        /// <param name="configuration">configuration to write</param>
        /// <param name="basePath">base directory to write the synchronisation data into</param>
        /// <param name="logicalDisk">logical disk of the memory stick</param>
        /// <param name="completionCallback">completion callback or <c>null</c></param>
        /// <param name="progressCallback">progress callback or <c>null</c></param>
        /// <returns>An IAsyncResult that represents the asynchronous call</returns>
        public static IProgressiveAsyncResult BeginWriteSyncData(
            IDeviceManager deviceManager, 
            IConfigurationManager configurationManager, 
            IConfiguration configuration, 
            string basePath,
            LogicalDisk logicalDisk,
            AsyncCallback completionCallback,
            ASyncResultProgressCallback progressCallback
            )
        {
            // The worker reads all of its inputs from this object. Only the write path sets the
            // device manager.
            ReadWriteSyncAysncResult<bool> asyncResult = new ReadWriteSyncAysncResult<bool>(completionCallback, progressCallback);
            asyncResult.DeviceManager = deviceManager;
            asyncResult.ConfigurationManager = configurationManager;
            asyncResult.Configuration = configuration;
            asyncResult.BasePath = basePath;
            asyncResult.LogicalDisk = logicalDisk;

            // The write runs on a thread pool thread; its outcome, success flag or exception, is
            // collected through EndWriteSyncData.
            ThreadPool.QueueUserWorkItem(new WaitCallback(WriteSyncDataWorker), asyncResult);

            return asyncResult;
        }

        /// <summary>
        /// Ends the the asynchronous call to write the synchronisation data
        /// </summary>
        /// <param name="asyncResult">asyncResult that represents the asynchronous call</param>
        /// <returns><c>true</c> if action completed successfully, otherwise <c>false</c></returns>
        public static bool EndWriteSyncData(IAsyncResult asyncResult)
        {
            // The cast only succeeds for results created by BeginWriteSyncData or
            // BeginReadSyncData.
            ProgressiveAsyncResult<bool> ar = (ProgressiveAsyncResult<bool>)asyncResult;
            return ar.EndInvoke();
        }

        /// <summary>
        /// Gets the last configuration date from a synchronized memory stick
        /// </summary>
        /// <param name="basePath">memory stick synchronisation base path</param>
        /// <returns>DateTime of last configuration or DateTime.MinValue if no configuration present</returns>
        public static DateTime GetConfigurationDate(string basePath)
        {
            string channelsFilePath = Path.Combine(basePath, s_FileNameChannels);
            // Gives MinValue when the folder is missing, when the guard file shows an interrupted
            // or failed write, or when there is no channel file.
            if (CanReadSync(basePath) && File.Exists(channelsFilePath))
            {
                return File.GetLastWriteTime(channelsFilePath);
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// checks, whether the memory stick contains a synchronized configuration
        /// </summary>
        /// <param name="basePath">base path of synchronized data</param>
        /// <returns><c>true</c> if synchronized, otherwise <c>false</c></returns>
        public static bool CanReadSync(string basePath)
        {
            // The guard file is created before writing and deleted only after a fully successful
            // write, so a stick whose last write failed or was cut off reads as not synchronized.
            bool result = Directory.Exists(basePath) && !File.Exists(GetGuardFileNameWriteSync(basePath));
            return result;
        }

        /// <summary>
        /// Begins to read a synchronisation configuration from a flash pen drive
        /// </summary>
        /// <param name="configurationManager">configuration manager</param>
        /// <param name="configuration">configuration to write</param>
        /// <param name="basePath">base directory to write the synchronisation data into</param>
        /// <param name="logicalDisk">logical disk of the memory stick</param>
        /// <param name="completionCallback">completion callback or <c>null</c></param>
        /// <param name="progressCallback">progress callback or <c>null</c></param>
        /// <returns>An IAsyncResult that represents the asynchronous call</returns>
        public static IProgressiveAsyncResult BeginReadSyncData(
            IConfigurationManager configurationManager,
            IConfiguration configuration,
            string basePath,
            LogicalDisk logicalDisk,
            AsyncCallback completionCallback,
            ASyncResultProgressCallback progressCallback
            )
        {
            // Unlike the write path, no device manager is set here.
            ReadWriteSyncAysncResult<bool> asyncResult = new ReadWriteSyncAysncResult<bool>(completionCallback, progressCallback);
            asyncResult.ConfigurationManager = configurationManager;
            asyncResult.Configuration = configuration;
            asyncResult.BasePath = basePath;
            asyncResult.LogicalDisk = logicalDisk;

            // ReadSyncDataWorker does not check the guard file itself, so callers use CanReadSync
            // first.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReadSyncDataWorker), asyncResult);

            return asyncResult;
        }

        /// <summary>
        /// Ends the the asynchronous call to read the synchronisation data
        /// </summary>
        /// <param name="asyncResult">asyncResult that represents the asynchronous call</param>
        /// <returns><c>true</c> if action completed successfully, otherwise <c>false</c></returns>
        public static bool EndReadSyncData(IAsyncResult asyncResult)
        {
            // The cast only succeeds for results from the sync Begin methods.
            ProgressiveAsyncResult<bool> ar = (ProgressiveAsyncResult<bool>)asyncResult;
            return ar.EndInvoke();
        }

        #endregion

        #region Install data

        /// <summary>
        /// checks whether to an install is available that can be restored
        /// </summary>
        /// <returns></returns>
        public static bool CanRestoreInstall()
        {
            // Validates the manifest inside the recovery folder, so a backup is restorable only if
            // the manifest was copied there with it.
            InstallationInformation ii = new InstallationInformation(InstallRecoveryDataPath);
            return ii.IsInstallValid;
        }

        /// <summary>
        /// begins to restore an installation
        /// </summary>
        /// <param name="basePath">target directory containing the TVCenter installation files</param>
        /// <param name="completionCallback">completion callback or <c>null</c></param>
        /// <param name="progressCallback">progress callback or <c>null</c></param>
        /// <returns>An IAsyncResult that represents the asynchronous call</returns>
        public static IProgressiveAsyncResult BeginRestoreInstall(
            string basePath,
            AsyncCallback completionCallback,
            ASyncResultProgressCallback progressCallback
            )
        {
            // The target path is passed as AsyncState; RestoreInstallWorker casts it back to a
            // string.
            CopyAysncResult<bool> asyncResult = new CopyAysncResult<bool>(completionCallback, basePath, progressCallback);

            ThreadPool.QueueUserWorkItem(new WaitCallback(RestoreInstallWorker), asyncResult);

            return asyncResult;
        }

        /// <summary>
        /// Ends the the asynchronous call to restore an installation
        /// </summary>
        /// <param name="asyncResult">asyncResult that represents the asynchronous call</param>
        /// <returns><c>true</c> if action completed successfully, otherwise <c>false</c></returns>
        public static bool EndRestoreInstall(IAsyncResult asyncResult)
        {
            // The cast requires a result from BeginRestoreInstall or BeginBackupInstall.
            CopyAysncResult<bool> ar = (CopyAysncResult<bool>)asyncResult;
            return ar.EndInvoke();
        }

        /// <summary>
        /// retrieves the install version string from and installtaion at the given path
        /// </summary>
        /// <param name="basePath">install base path</param>
        /// <returns>version string, <c>null</c> if not applicable</returns>
        public static string GetInstallVersion(string basePath)
        {
            // The version is read only when the installation passes the manifest check, and comes
            // from the file version resource of the setup executable at a fixed subpath.
            if (CanBackupInstall(basePath))
            {
                string setupExe = Path.Combine(basePath, "TVCenter", "32 bit", "Setup.exe");
                if (File.Exists(setupExe))
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(setupExe);
                    return info.FileVersion.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// checks whether we can backup an installation
        /// </summary>
        /// <param name="basePath">base path of the intallation to backup</param>
        /// <returns><c>true</c> if valid and can be backuped</returns>
        public static bool CanBackupInstall(string basePath)
        {
            // A new InstallationInformation is created, so the manifest and every listed entry are
            // checked again on each call.
            InstallationInformation ii = new InstallationInformation(basePath);
            return ii.IsInstallValid;
        }

        /// <summary>
        /// begins to backup an installation
        /// </summary>
        /// <param name="basePath">base path of the intallation to backup</param>
        /// <param name="completionCallback">completion callback or <c>null</c></param>
        /// <param name="progressCallback">progress callback or <c>null</c></param>
        /// <returns>An IAsyncResult that represents the asynchronous call</returns>
        public static IProgressiveAsyncResult BeginBackupInstall(
            string basePath,
            AsyncCallback completionCallback,
            ASyncResultProgressCallback progressCallback
            )
        {
            // The installation path is passed as AsyncState for BackupInstallWorker.
            CopyAysncResult<bool> asyncResult = new CopyAysncResult<bool>(completionCallback, basePath, progressCallback);

            ThreadPool.QueueUserWorkItem(new WaitCallback(BackupInstallWorker), asyncResult);

            return asyncResult;
        }

        /// <summary>
        /// Ends the the asynchronous call to backup an installation
        /// </summary>
        /// <param name="asyncResult">asyncResult that represents the asynchronous call</param>
        /// <returns><c>true</c> if action completed successfully, otherwise <c>false</c></returns>
        public static bool EndBackupInstall(IAsyncResult asyncResult)
        {
            CopyAysncResult<bool> ar = (CopyAysncResult<bool>)asyncResult;
            return ar.EndInvoke();
        }

        #endregion

        #region Internal
          
        /// <summary>
        /// Collects every .pu2 file, the listed .pp2 product files and the .pf2 files of features
        /// running as time trials. It then zips them flat into the sync folder. Progress runs from
        /// minProgress to maxProgress; with 0.2 and 1 and four files, the reports are 0.2, 0.4, 0.6
        /// and 0.8, each after a file is added. On a stop request it returns false, but the archive
        /// is still committed with the files added so far.
        /// </summary>
        private static bool WritePixie(ReadWriteSyncAysncResult<bool> ar, double minProgress, double maxProgress)
        {
            string source = PixieDataPath;
            string destn = ar.BasePath;
            List<string> files = new List<string>();
            // A missing source folder yields empty arrays rather than an exception, so the archive
            // is still created, possibly empty.
            string[] pxrFiles = Directory.Exists(source) ? Directory.GetFiles(source, "*.pu2") : new string[0];
            string[] productFiles = Directory.Exists(source) ? Directory.GetFiles(source, "*.pp2") : new string[0];
            string[] featureFiles = Directory.Exists(source) ? Directory.GetFiles(source, "*.pf2") : new string[0];
            foreach (string pxrFile in pxrFiles)
            {
                files.Add(pxrFile);
            }
            // Loops over the wanted product names; for each one only the first matching file is
            // taken, and a name with no file is skipped.
            foreach (string productFile in s_PixieProducts)
            {
                foreach (string fullpath in productFiles)
                {
                    if (Path.GetFileName(fullpath).Equals(productFile, StringComparison.InvariantCultureIgnoreCase))
                    {
                        files.Add(fullpath);
                        break;
                    }
                }
            }
            ILicensing licening = LicensingManager.Global;
            foreach (FeatureMap fm in s_FeatureMaps)
            {
                // Features with any other expiration type get no feature file in the archive.
                if (licening.GetExpirationType(fm.Feature) == ExpirationType.TimeTrial)
                {
                    // The "d" format writes the enum value as a decimal integer, which is compared
                    // with the file name minus its extension.
                    string featureFileName = Enum.Format(typeof(FeatureIDs), fm.FeatureId, "d");
                    foreach (string fullPath in featureFiles)
                    {
                        if (Path.GetFileNameWithoutExtension(fullPath).Equals(featureFileName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            files.Add(fullPath);
                            break;
                        }
                    }
                }
            }

            {
                bool ok = true;
                int i = 0;
                {
                    // Entries are only staged by Add; CommitUpdate writes them into the archive.
                    ZipFile zip = ZipFile.Create(Path.Combine(destn, s_FileNameSyncData));
                    zip.BeginUpdate();
                    foreach (string file in files)
                    {
                        if (ar.IsStopRequired)
                        {
                            ok = false;
                            break;
                        }
                        // Entries are stored under their bare file name, so ReadPixie extracts
                        // them all into one folder.
                        zip.Add(file, Path.GetFileName(file));
                        if (ar.ProgressCallback != null)
                        {
                            double progress = minProgress + (maxProgress - minProgress) * (i++) / files.Count;
                            ar.ProgressCallback(ar, progress, null);
                        }
                    }
                    zip.CommitUpdate();
                    zip.Close();
                    return ok;
                }
            }
        }

        /// <summary>
        /// Extracts each file entry of the sync archive into the local data folder, reporting
        /// progress from minProgress to maxProgress per entry. It returns false on a stop request,
        /// leaving entries already written in place.
        /// </summary>
        private static bool ReadPixie(ReadWriteSyncAysncResult<bool> ar, double minProgress, double maxProgress)
        {
            ZipFile zip = new ZipFile(Path.Combine(ar.BasePath, s_FileNameSyncData));
            string destn = PixieDataPath;
            string destnRoot = Path.GetFullPath(destn);
            // The trailing separator keeps a sibling folder whose name merely starts with the same
            // text from passing the prefix test below.
            if (!destnRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                destnRoot += Path.DirectorySeparatorChar;
            int count = (int)zip.Count;
            bool ok = true;
            int i = 0;
            // Copy buffer of 65536 bytes.
            int bufferSize = 0x00010000;
            byte[] buffer = new byte[bufferSize];
            int read;
            foreach (ZipEntry entry in zip)
            {
                if (ar.IsStopRequired)
                {
                    ok = false;
                    break;
                }
                string targetFile = Path.GetFullPath(Path.Combine(destnRoot, entry.Name));
                // Skips directory entries and any entry whose resolved path leaves the target
                // root. With a root of C:\Data\Pixie\, an entry named ..\x resolves to C:\Data\x
                // and is not extracted.
                if (entry.IsFile && targetFile.StartsWith(destnRoot, StringComparison.OrdinalIgnoreCase))
                using (Stream zipStream = zip.GetInputStream(entry))
                {
                    // Reading once before opening the target means an empty entry creates no file,
                    // and an existing file of that name stays untouched.
                    read = zipStream.Read(buffer, 0, bufferSize);
                    if (read > 0)
                    {
                        using (FileStream fileStream = new FileStream(targetFile, FileMode.Create))
                        {
                            while (read > 0)
                            {
                                fileStream.Write(buffer, 0, read);
                                read = zipStream.Read(buffer, 0, bufferSize);
                            }
                        }
                    }
                }
                if (ar.ProgressCallback != null)
                {
                    // Counts every entry, skipped ones included, so the last report is just below
                    // maxProgress.
                    double progress = minProgress + (maxProgress - minProgress) * (i++) / count;
                    ar.ProgressCallback(ar, progress, null);
                }
            }
            zip.Close();
            return ok;
        }

        private static string GetGuardFileNameWriteSync(string basePath)
        {
            return Path.Combine(basePath, s_FileNameWriteSyncGuard);
        }

        /// <summary>
        /// restores an installation from flash 
        /// </summary>
        /// <param name="basePath">target directory containing the TVCenter installation files</param>
        /// <param name="ar">asynchronous IO result</param>
        private static bool RestoreInstall(string basePath, CopyAysncResult<bool> ar)
        {
            // Copies the whole recovery folder tree, manifest included, into basePath. If the copy
            // is cancelled or throws, DeleteInstall removes the entries named in the recovery
            // manifest from basePath. An exception is rethrown after that cleanup, and
            // RestoreInstallWorker turns it into an exceptional completion.
            string sourceCtlDir = InstallRecoveryDataPath;
            string destnDir = basePath;
            bool done = true;
            bool exceptionOccurred = false;
            try
            {
                // The total must be known before copying because CopyFileProgressCallback divides
                // by it.
                ar.BytesToCopy = CalcBytesToCopy(sourceCtlDir);
                done = CopyDirectory(sourceCtlDir, destnDir, ar);
            }
            catch (Exception e)
            {
                exceptionOccurred = true;
                throw e;
            }
            finally
            {
                if (exceptionOccurred || !done)
                {
                    // cleanup
                    DeleteInstall(sourceCtlDir, destnDir);
                }
            }
            return done;
        }

        /// <summary>
        /// deletes an install (remove all specified installation elements)
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destDir"></param>
        private static void DeleteInstall(string sourceDir, string destDir)
        {
            // Reads the manifest from sourceDir and maps each entry onto destDir by its last path
            // part only. A recovery file C:\Rec\Setup.exe becomes destDir\Setup.exe. If that
            // manifest is invalid, its lists are empty and nothing is deleted. Errors are only
            // logged, so the cleanup cannot replace the exception that triggered it.
            try
            {
                InstallationInformation ii = new InstallationInformation(sourceDir);
                foreach (string file in ii.Files)
                {
                    string destFile = RebuildPath(destDir, file);
                    if (File.Exists(destFile))
                        File.Delete(destFile);
                }
                foreach (string directory in ii.Directories)
                {
                    string destFolder = RebuildPath(destDir, directory);
                    if (Directory.Exists(destFolder))
                        FileHelper.DeleteDirectoryDeep(destFolder);
                }
            }
            catch (Exception e)
            {
                PTrace.DERR(e.ToString());
            }
        }

        /// <summary>
        /// Checks the installation against its manifest, empties the recovery folder and totals the
        /// bytes. It then copies each listed file by bare name and each listed directory tree by
        /// its last path part. Because of this flattening, the copy matches its manifest only when
        /// the listed entries sit directly under basePath. On failure or cancellation the whole
        /// recovery folder is removed, ignoring errors.
        /// </summary>
        private static bool BackupInstall(string basePath, CopyAysncResult<bool> ar)
        {
            string destDir = InstallRecoveryDataPath;
            InstallationInformation ii = new InstallationInformation(basePath);
            if (!ii.IsInstallValid)
                throw new InvalidOperationException("Installation invalid");
            // Clears old recovery data first so leftovers from an earlier backup cannot mix with
            // the new one.
            FileHelper.DeleteDirectoryDeep(destDir);
            Directory.CreateDirectory(destDir);

            // Listed files count by their own length and listed directories by their full
            // recursive size, matching what the copy loops below transfer.
            ar.BytesToCopy = 0;
            foreach(string file in ii.Files)
            {
                ar.BytesToCopy += new FileInfo(file).Length;
            }
            foreach (string directory in ii.Directories)
            {
                ar.BytesToCopy += CalcBytesToCopy(directory);
            }

            bool exceptionOccurred = false;
            bool done = true;
            try
            {
                foreach (string file in ii.Files)
                {
                    done = CopyFile(file, Path.Combine(destDir, Path.GetFileName(file)), ar);
                    if (!done)
                        break;
                }
                if (done)
                {
                    foreach (string directory in ii.Directories)
                    {
                        // Takes the last path part: C:\Inst\Data gives Data. A path ending in a
                        // separator gives an empty name, so its contents land directly in destDir.
                        int pos = directory.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                        string folder = directory.Substring(pos, directory.Length - pos);
                        done = CopyDirectory(directory, Path.Combine(destDir, folder), ar);
                        if (!done)
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                exceptionOccurred = true;
                throw e;
            }
            finally
            {
                if (exceptionOccurred || !done)
                {
                    // cleanup
                    try
                    {
                        FileHelper.DeleteDirectoryDeep(destDir);
                    }
                    catch
                    {
                    }
                }
            }
            return done;
        }

        // handles the copy action of a directory recursively and informs about progress
        private static bool CopyDirectory(string srcDir, string destDir, CopyAysncResult<bool> ar)
        {
            // Copies depth-first, subdirectories before the files of each level. The stop flag is
            // checked before every item, and a false return travels up through every recursion
            // level; exceptions are not caught here.
            if (!Directory.Exists(destDir))
                Directory.CreateDirectory(destDir);
            string[] dirs = Directory.GetDirectories(srcDir);
            foreach (string dir in dirs)
            {
                if (ar.IsStopRequired)
                    return false;
                int pos = dir.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                string folder = dir.Substring(pos, dir.Length - pos);
                if (!CopyDirectory(dir, Path.Combine(destDir, folder), ar))
                    return false;
            }
            string[] names = Directory.GetFiles(srcDir);
            foreach(string name in names)
            {
                if (ar.IsStopRequired)
                    return false;

                if (!CopyFile(name, Path.Combine(destDir, Path.GetFileName(name)), ar))
                    return false;
            }
            return true;
        }

        private static bool CopyFile(string srcFile, string destFile, CopyAysncResult<bool> ar)
        {
            int pbCancel = 0;
            // The lambda captures ar, so the native userData pointer is ignored and IntPtr.Zero is
            // passed for it.
            CopyProgressRoutine progress = (a, b, c, d, e, f, g, h, u) => CopyFileProgressCallback(a, b, c, d, e, f, g, h, ar);

            // CopyFileEx returns 0 on failure, including when the progress callback cancels the
            // copy.
            if (CopyFileEx(srcFile, destFile, progress, IntPtr.Zero, ref pbCancel, FileSystemHelper.COPY_FILE_ALLOW_DECRYPTED_DESTINATION) == 0)
            {
                int lastError = (int)Kernel32.GetLastError();
                if (lastError == 1235) // error message indication that operation was canceled
                    return false;
                else
                    throw new IOException("A File IO exception occured", lastError);
            }
            // Added only after the whole file is copied, so the callback can add the current
            // file's transferred bytes without counting them twice.
            ar.BytesCopied += new FileInfo(srcFile).Length;
            return true;
        }

        /// <summary>
        /// Returning 1 makes CopyFileEx cancel and fail, which CopyFile reports as false. Progress
        /// here runs from 0 to 1 over the whole operation. With BytesToCopy 1000, BytesCopied 400
        /// and 250 bytes of the current file moved, it reports 0.65. Calls with nothing transferred
        /// yet send no report.
        /// </summary>
        private static uint CopyFileProgressCallback(
            long totalFileSize,
            long totalBytesTransferred,
            long streamSize,
            long streamBytesTransferred,
            uint streamNumber,
            uint callbackReason,
            IntPtr hSourceFile,
            IntPtr hDestinationFile,
            CopyAysncResult<bool> ar
            )
        {
            if (ar.IsStopRequired)
            {
                Console.WriteLine("CALLBACK STOP !!!");
                return 1; // stop copy operation
            }
            else
            {
                if (totalBytesTransferred > 0)
                {
                    // report progress
                    if (ar.ProgressCallback != null)
                        ar.ProgressCallback(ar, (double)(ar.BytesCopied + totalBytesTransferred) / ar.BytesToCopy, null);
                }
            }
            return 0; // continue copy
        }

        /// <summary>
        /// Sums the file lengths of the whole tree recursively, as they stand at the time of the
        /// call.
        /// </summary>
        private static long CalcBytesToCopy(string directory)
        {
            long result = 0;
            string[] subdirs = Directory.GetDirectories(directory);
            foreach(string dir in subdirs)
                result += CalcBytesToCopy(dir);
            {
                string[] files = Directory.GetFiles(directory);
                foreach(string file in files)
                    result += new FileInfo(file).Length;
                return result;
            }
        }

        /// <summary>
        /// Keeps only the last part of path: RebuildPath("D:\T", "C:\Rec\a\b.dll") gives
        /// D:\T\b.dll.
        /// </summary>
        private static string RebuildPath(string newFolder, string path)
        {
            return Path.Combine(newFolder, Path.GetFileName(path));
        }

        /// <summary>
        /// Creates the sync folder if needed and then the hidden guard file. It writes the channels
        /// for progress 0 to 0.2, then the archive for 0.2 to 1. The guard file is removed only if
        /// both steps succeed, so any failure leaves the stick unreadable to CanReadSync. An
        /// existing guard file is reused.
        /// </summary>
        private static void WriteSyncDataWorker(object asyncResult)
        {
            ReadWriteSyncAysncResult<bool> ar = (ReadWriteSyncAysncResult<bool>)asyncResult;
            try
            {
                if (!Directory.Exists(ar.BasePath))
                    Directory.CreateDirectory(ar.BasePath);
                string guardFile = GetGuardFileNameWriteSync(ar.BasePath);
                if (!File.Exists(guardFile))
                {
                    FileStream guard = File.Create(guardFile);
                    guard.Dispose();
                    File.SetAttributes(guardFile, FileAttributes.Hidden);
                }
                string channelsFilePath = Path.Combine(ar.BasePath, s_FileNameChannels);
                // When the channel write fails, the archive step is skipped and the result is
                // false.
                bool ok = SaveRestoreChannel.WriteDeviceChannelsAndLists(ar, channelsFilePath, 0, 0.2);
                if (ok)
                    ok = WritePixie(ar, 0.2, 1);
                if (File.Exists(guardFile))
                {
                    if (ok)
                        File.Delete(guardFile);
                }
                ar.SetAsCompleted(ok, false);
            }
            catch (Exception e)
            {
                // Any exception, including one thrown after the guard file was created, becomes
                // the result, and the guard file stays in place.
                ar.SetAsCompleted(e, false);
            }
        }

        /// <summary>
        /// Reads the channels for progress 0 to 0.2, then extracts the archive for 0.2 to 1; the
        /// archive step runs only if the channels were read successfully.
        /// </summary>
        private static void ReadSyncDataWorker(object asyncResult)
        {
            ReadWriteSyncAysncResult<bool> ar = (ReadWriteSyncAysncResult<bool>)asyncResult;

            try
            {
                string channelsFilePath = Path.Combine(ar.BasePath, s_FileNameChannels);
                bool ok = RestoreChannelXml.ReadDeviceChannelsAndLists(ar, channelsFilePath, 0, 0.2);
                if (ok)
                    ok = ReadPixie(ar, 0.2, 1);
                ar.SetAsCompleted(ok, false);
            }
            catch (Exception e)
            {
                ar.SetAsCompleted(e, false);
            }
        }

        private static void RestoreInstallWorker(object asyncResult)
        {
            CopyAysncResult<bool> ar = (CopyAysncResult<bool>)asyncResult;
            // The base path was stored as AsyncState by BeginRestoreInstall.
            string basePath = (string)ar.AsyncState;

            try
            {
                bool restored = RestoreInstall(basePath, ar);
                ar.SetAsCompleted(restored, false);
            }
            catch (Exception e)
            {
                // The exception from RestoreInstall arrives here after its cleanup has already
                // run.
                ar.SetAsCompleted(e, false);
            }
        }

        private static void BackupInstallWorker(object asyncResult)
        {
            CopyAysncResult<bool> ar = (CopyAysncResult<bool>)asyncResult;
            // The installation path was stored as AsyncState by BeginBackupInstall.
            string basePath = (string)ar.AsyncState;

            try
            {
                bool restored = BackupInstall(basePath, ar);
                ar.SetAsCompleted(restored, false);
            }
            catch (Exception e)
            {
                // The exception from BackupInstall arrives here after the recovery folder cleanup
                // has been attempted.
                ar.SetAsCompleted(e, false);
            }
        }

#endregion

        #endregion
    }
}
