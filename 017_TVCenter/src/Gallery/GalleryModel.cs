/*
 * Keeps an observable list of media items found in the video, audio and photo recording folders,
 * with a type-filtered view, the items' total size and disk usage figures for binding. Init stores
 * each folder path, scans it and attaches a reference-counted file system watcher, and a change to
 * a folder setting drops the old folder's watcher and items before the new folder is scanned and
 * watched. Created and changed files are queued in m_DelayedFiles with a deadline five seconds
 * out, and a two-second timer handles each file only after that deadline passes, while deletes and
 * renames act at once. A 30-second timer refreshes disk space from the video folder's drive, and
 * Terminate saves the selected type and stops the timers and watchers.
 */
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.WPFCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using WELTETIX.TV.Configuration;

namespace TvApp.Gallery
{
    public class GalleryModel : ViewModel
    {
        /// <summary>
        /// Key under which the selected filter type is stored as an int in ISettings, read in Init
        /// and written in Terminate.
        /// </summary>
        private const string c_GalleryItemType = "GalleryItemType";

        private SettingsBag m_SettingsBag;
        /// <summary>
        /// The single source list; every add or remove raises CollectionChanged, which recomputes
        /// TotalFileSize and refreshes the view in m_CollectionViewSource.
        /// </summary>
        private GalleryItemCollection m_GalleryItems = new GalleryItemCollection();
        private CollectionViewSource m_CollectionViewSource;
        private GalleryItemType m_SelectedGalleryItemType;
        private ObservableLocalizedEnumList<GalleryItemType> m_GalleryItemTypes;
        private long m_TotalFileSize;
        private long m_FreeDiskSpace;
        private long m_TotalDiskSpace;
        private double m_FractionDiskSpaceUsed;
        /// <summary>
        /// Disk-space refresh timer; it is created once in Init and set back to null in Terminate
        /// so a later Init can start it again.
        /// </summary>
        private DispatcherTimer m_Timer;
        /// <summary>
        /// Maps a full file path to the time after which it may be read; every new event for the
        /// same path pushes the time later, and the entry is dropped when the file is processed,
        /// deleted or renamed.
        /// </summary>
        private Dictionary<string, DateTime> m_DelayedFiles = new Dictionary<string, DateTime>();
        /// <summary>
        /// One watcher per folder path, shared when two folder settings name the same path; the
        /// RefCount says how many settings use it, and the watcher is disposed when the count
        /// reaches zero.
        /// </summary>
        private Dictionary<string, RefCountedFileSystemWatcher> m_PathToWatcherDict = new Dictionary<string, RefCountedFileSystemWatcher>();
        /// <summary>
        /// Current folder per item type; OnSettingsBagPropertyChanged reads it by indexer to find
        /// the old folder, so Init must have filled it before a folder setting changes.
        /// </summary>
        private Dictionary<GalleryItemType, string> m_TypeToPathDict = new Dictionary<GalleryItemType, string>();
        /// <summary>
        /// Exists only while m_DelayedFiles has entries; it stops itself once the queue is empty.
        /// </summary>
        private DispatcherTimer m_DelayedWatchTimer;

        /// <summary>
        /// Runs with an empty list, so TotalFileSize starts at 0, while disk space is read from the
        /// drive right away; folders are not scanned until Init.
        /// </summary>
        public GalleryModel(SettingsBag settingsBag)
        {
            m_SettingsBag = settingsBag;
            m_SettingsBag.PropertyChanged += OnSettingsBagPropertyChanged;
            m_GalleryItemTypes = new ObservableLocalizedEnumList<GalleryItemType>(new GalleryItemType[] { GalleryItemType.All, GalleryItemType.Video, GalleryItemType.Audio, GalleryItemType.Image });
            m_CollectionViewSource = new CollectionViewSource();
            m_CollectionViewSource.Source = m_GalleryItems;
            UpdateTotalFileSize();
            UpdateDiskSpace();
            m_GalleryItems.CollectionChanged += OnGalleryItemsChanged;
        }

        public GalleryItemCollection GalleryItems
        {
            get { return m_GalleryItems; }
        }

        /// <summary>
        /// View over m_GalleryItems that UI binds to; its Filter is switched by
        /// SelectedGalleryItemType.
        /// </summary>
        public ICollectionView FilteredGalleryItems
        {
            get { return m_CollectionViewSource.View; }
        }

        public ObservableLocalizedEnumList<GalleryItemType> GalleryItemTypes
        {
            get { return m_GalleryItemTypes; }
        }

        public GalleryItemType SelectedGalleryItemType
        {
            get { return m_SelectedGalleryItemType; }
            // All clears the filter so every item shows; any other type installs
            // FilterGalleryItem, which compares each item with the stored type, so the field is
            // set before the filter is assigned.
            set
            {
                if (m_SelectedGalleryItemType != value)
                {
                    m_SelectedGalleryItemType = value;
                    switch (m_SelectedGalleryItemType)
                    {
                        case GalleryItemType.All:
                            m_CollectionViewSource.View.Filter = null;
                            break;

                        default:
                            m_CollectionViewSource.View.Filter = FilterGalleryItem;
                            break;
                    }
                    OnPropertyChanged("SelectedGalleryItemType");
                }
            }
        }

        public long TotalFileSize
        {
            get { return m_TotalFileSize; }
            private set
            {
                if (m_TotalFileSize != value)
                {
                    m_TotalFileSize = value;
                    OnPropertyChanged("TotalFileSize");
                }
            }
        }

        /// <summary>
        /// Each setter recomputes FractionDiskSpaceUsed; UpdateDiskSpace sets free space first, so
        /// the fraction is briefly computed with the old total.
        /// </summary>
        public long FreeDiskSpace
        {
            get { return m_FreeDiskSpace; }
            private set
            {
                if (m_FreeDiskSpace != value)
                {
                    m_FreeDiskSpace = value;
                    UpdateFractionDiskSpaceUsed();
                    OnPropertyChanged("FreeDiskSpace");
                }
            }
        }

        public long TotalDiskSpace
        {
            get { return m_TotalDiskSpace; }
            private set
            {
                if (m_TotalDiskSpace != value)
                {
                    m_TotalDiskSpace = value;
                    UpdateFractionDiskSpaceUsed();
                    OnPropertyChanged("TotalDiskSpace");
                }
            }
        }

        public double FractionDiskSpaceUsed
        {
            get { return m_FractionDiskSpaceUsed; }
            private set
            {
                if (m_FractionDiskSpaceUsed != value)
                {
                    m_FractionDiskSpaceUsed = value;
                    OnPropertyChanged("FractionDiskSpaceUsed");
                }
            }
        }

        /// <summary>
        /// Calling Init again does not add a second timer, but each call raises the watcher counts
        /// again, because InitFolderWatcher increments an existing watcher's RefCount.
        /// </summary>
        public void Init()
        {
            if (m_Timer == null)
            {
                m_Timer = new DispatcherTimer(DispatcherPriority.Background);
                m_Timer.Interval = new TimeSpan(0, 0, 30);
                m_Timer.Tick += OnTimerTick;
                m_Timer.Start();
            }

            // Each folder follows the same order: remember its path for later setting changes,
            // scan it, then watch it; two settings naming one folder scan it twice and share a
            // watcher with RefCount 2.
            string path;
            path = m_SettingsBag.VideoRecordingFolderPath;
            m_TypeToPathDict[GalleryItemType.Video] = path;
            UpdateGalleryItems(path);
            InitFolderWatcher(path);
            path = m_SettingsBag.AudioRecordingFolderPath;
            m_TypeToPathDict[GalleryItemType.Audio] = path;
            UpdateGalleryItems(path);
            InitFolderWatcher(path);
            path = m_SettingsBag.PhotoRecordingFolderPath;
            m_TypeToPathDict[GalleryItemType.Image] = path;
            UpdateGalleryItems(path);
            InitFolderWatcher(path);
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                // The stored int is cast back to the enum, and All is passed as the fallback
                // value; assigning through the property also installs the matching filter.
                SelectedGalleryItemType = (GalleryItemType)settings.Get(c_GalleryItemType, (int)GalleryItemType.All);
            }
            else
            {
                SelectedGalleryItemType = GalleryItemType.All;
            }
        }

        /// <summary>
        /// The delayed timer is stopped before the watchers are disposed, and the parameterless
        /// TerminateFolderWatcher disposes every watcher whatever its RefCount.
        /// </summary>
        public void Terminate()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                settings.Set(c_GalleryItemType, (int)SelectedGalleryItemType, SettingsType.RoamingConfig);
            }
            TerminateDelayedWatchTimer();
            TerminateFolderWatcher();
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
        }

        /// <summary>
        /// For each folder setting: release the old folder's watcher reference, remove items whose
        /// media path lies under the old folder, store the new path, scan it and watch it; any
        /// other property name is ignored.
        /// </summary>
        private void OnSettingsBagPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VideoRecordingFolderPath")
            {
                string oldPath = m_TypeToPathDict[GalleryItemType.Video];
                TerminateFolderWatcher(oldPath);
                DeleteGalleryItemsForDirectory(oldPath);
                string path = m_SettingsBag.VideoRecordingFolderPath;
                m_TypeToPathDict[GalleryItemType.Video] = path;
                UpdateGalleryItems(path);
                InitFolderWatcher(path);
            }
            else if (e.PropertyName == "AudioRecordingFolderPath")
            {
                string oldPath = m_TypeToPathDict[GalleryItemType.Audio];
                TerminateFolderWatcher(oldPath);
                DeleteGalleryItemsForDirectory(oldPath);
                string path = m_SettingsBag.AudioRecordingFolderPath;
                m_TypeToPathDict[GalleryItemType.Audio] = path;
                UpdateGalleryItems(path);
                InitFolderWatcher(path);
            }
            else if (e.PropertyName == "PhotoRecordingFolderPath")
            {
                string oldPath = m_TypeToPathDict[GalleryItemType.Image];
                TerminateFolderWatcher(oldPath);
                DeleteGalleryItemsForDirectory(oldPath);
                string path = m_SettingsBag.PhotoRecordingFolderPath;
                m_TypeToPathDict[GalleryItemType.Image] = path;
                UpdateGalleryItems(path);
                InitFolderWatcher(path);
            }
        }

        /// <summary>
        /// The cast assumes every item in the view is a GalleryItem, which holds because the view's
        /// only source is m_GalleryItems.
        /// </summary>
        public bool FilterGalleryItem(object item)
        {
            GalleryItem galleryItem = (GalleryItem)item;
            return galleryItem.GalleryItemType == m_SelectedGalleryItemType;
        }

        /// <summary>
        /// Any add, remove or reset sums all items again rather than adjusting the total by the
        /// changed items.
        /// </summary>
        private void OnGalleryItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateTotalFileSize();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            UpdateDiskSpace();
        }

        /// <summary>
        /// An empty path does nothing; a path that is set but no longer exists removes the items
        /// under it; otherwise the whole collection is pruned and the folder's top-level files are
        /// merged in.
        /// </summary>
        private void UpdateGalleryItems(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                if (!string.IsNullOrEmpty(path)) DeleteGalleryItemsForDirectory(path);
                return;
            }

            // Remove non-existent/hidden items
            int i = 0;
            // The index only advances when nothing was removed, so the item that slides into the
            // removed slot is checked next; this pass covers items from every folder, not just
            // this one.
            while (i < m_GalleryItems.Count)
            {
                GalleryItem item = m_GalleryItems[i];
                // An item goes if its thumbnail path is set but the file is gone, its media file
                // is gone, or the media file is hidden; short-circuiting means IsFileHidden runs
                // only on a media file that exists.
                if ((!string.IsNullOrEmpty(item.PmfPath) && !File.Exists(item.PmfPath)) || !File.Exists(item.MediaPath) || IsFileHidden(item.MediaPath))
                {
                    m_GalleryItems.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            // Add new items
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            // GetFiles lists only this folder's own files, although the watcher also reports
            // subfolders.
            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                // A valid file is matched first as an item's media file, then as an item's
                // thumbnail, and only if neither matches is a new item created, so a file already
                // known is refreshed rather than added twice.
                if (GalleryItem.IsValidGalleryItem(fileInfo.FullName))
                {
                    // Check for Media path
                    GalleryItem galleryItem = m_GalleryItems.GalleryItemFromMediaPath(fileInfo.FullName);
                    if (galleryItem != null)
                    {
                        if (IsFileHidden(fileInfo.FullName))
                        {
                            m_GalleryItems.Remove(galleryItem);
                        }
                        else
                        {
                            galleryItem.UpdateFromFile();
                        }
                    }
                    else
                    {
                        // Check for Pmf thumbnail path
                        galleryItem = m_GalleryItems.GalleryItemFromPmfPath(fileInfo.FullName);
                        if (galleryItem != null)
                        {
                            // For a thumbnail match, visibility is decided by the item's media
                            // file, not by the thumbnail.
                            if (IsFileHidden(galleryItem.MediaPath))
                            {
                                m_GalleryItems.Remove(galleryItem);
                            }
                            else
                            {
                                galleryItem.UpdateFromFile();
                            }
                        }
                        else if (!IsFileHidden(fileInfo.FullName))
                        {
                            // CreateGalleryItem may return null, in which case the file is
                            // skipped.
                            galleryItem = GalleryItem.CreateGalleryItem(fileInfo.FullName);
                            if (galleryItem != null)
                            {
                                m_GalleryItems.Add(galleryItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// File.GetAttributes throws when the path does not exist, so callers either check
        /// existence first or pass a path just listed from the folder.
        /// </summary>
        private bool IsFileHidden(string path)
        {
            FileAttributes attribs = File.GetAttributes(path);
            return ((attribs & FileAttributes.Hidden) != 0);
        }

        /// <summary>
        /// Example: items of 100, 200 and 300 bytes give 600; the property raises a change only
        /// when the sum differs.
        /// </summary>
        private void UpdateTotalFileSize()
        {
            long totalFileSize = 0;
            foreach (GalleryItem galleryItem in m_GalleryItems)
            {
                totalFileSize += galleryItem.FileSize;
            }
            TotalFileSize = totalFileSize;
        }

        /// <summary>
        /// The first character of the video folder path is taken as the drive name, so
        /// D:\Recordings reads drive D; an empty path or one not starting with a drive letter
        /// throws, and the catch leaves the previous figures in place.
        /// </summary>
        private void UpdateDiskSpace()
        {
            // We can only get drive usage via the drive letter, but video is the only path that
            // is likely to be a drive letter, so we don't need to guard against other types of paths.
            try
            {
                string path = m_SettingsBag.VideoRecordingFolderPath;
                DriveInfo driveInfo = new DriveInfo(path.Substring(0, 1));
                FreeDiskSpace = driveInfo.AvailableFreeSpace;
                TotalDiskSpace = driveInfo.TotalSize;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Example: total 500 and free 125 give (500 - 125) / 500 = 0.75; a zero total yields 0
        /// instead of dividing by zero.
        /// </summary>
        private void UpdateFractionDiskSpaceUsed()
        {
            long totalDiskSpace = TotalDiskSpace;
            long freeDiskSpace = FreeDiskSpace;
            if (totalDiskSpace > 0)
            {
                FractionDiskSpaceUsed = (double)(totalDiskSpace - freeDiskSpace) / (double)totalDiskSpace;
            }
            else
            {
                FractionDiskSpaceUsed = 0;
            }
        }

        /// <summary>
        /// Matches are gathered first and removed afterwards because removing from a collection
        /// while enumerating it with foreach throws; the test is a case-insensitive prefix match on
        /// the media path.
        /// </summary>
        private void DeleteGalleryItemsForDirectory(string dir)
        {
            List<GalleryItem> itemsToRemove = new List<GalleryItem>();
            foreach (GalleryItem item in m_GalleryItems)
            {
                if (item.MediaPath.StartsWith(dir, StringComparison.InvariantCultureIgnoreCase))
                {
                    itemsToRemove.Add(item);
                }
            }
            foreach (GalleryItem item in itemsToRemove)
            {
                m_GalleryItems.Remove(item);
            }
        }

        /// <summary>
        /// A folder that does not exist gets no watcher, so files appearing there are not seen
        /// until the setting changes or Init runs again.
        /// </summary>
        private void InitFolderWatcher(string path)
        {
            RefCountedFileSystemWatcher watcher = null;

            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }

            if (m_PathToWatcherDict.TryGetValue(path, out watcher))
            {
                watcher.RefCount = watcher.RefCount + 1;
            }
            else
            {
                // A new watcher starts with RefCount 1 from its field initializer; Attributes in
                // NotifyFilter makes hiding or unhiding a file raise Changed.
                watcher = new RefCountedFileSystemWatcher(path);
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.LastWrite;
                // An empty Filter watches all files; IsValidGalleryItem narrows the events in the
                // handlers.
                watcher.Filter = "";
                watcher.IncludeSubdirectories = true;
                watcher.Created += new FileSystemEventHandler(OnFsWatcherCreated);
                watcher.Changed += new FileSystemEventHandler(OnFsWatcherChanged);
                watcher.Deleted += new FileSystemEventHandler(OnFsWatcherDeleted);
                watcher.Renamed += new RenamedEventHandler(OnFsWatcherRenamed);
                watcher.Error += new ErrorEventHandler(OnFsWatcherError);
                m_PathToWatcherDict.Add(path, watcher);
                // Events are enabled last, after every handler is attached and the watcher is
                // registered.
                watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// A path with no watcher is ignored; otherwise one reference is released, and only the
        /// last release stops, disposes and unregisters the watcher.
        /// </summary>
        private void TerminateFolderWatcher(string path)
        {
            RefCountedFileSystemWatcher watcher = null;

            if (m_PathToWatcherDict.TryGetValue(path, out watcher))
            {
                watcher.RefCount = watcher.RefCount - 1;
                if (watcher.RefCount == 0)
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                    m_PathToWatcherDict.Remove(path);
                }
            }
        }

        /// <summary>
        /// Disposes all watchers at once regardless of RefCount, and clears the map so a later Init
        /// starts from empty.
        /// </summary>
        private void TerminateFolderWatcher()
        {
            foreach (RefCountedFileSystemWatcher watcher in m_PathToWatcherDict.Values)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            m_PathToWatcherDict.Clear();
        }

        /// <summary>
        /// FileSystemWatcher raises events on worker threads, so the handler re-posts itself to the
        /// dispatcher and returns; the posted call passes CheckAccess and touches the collections
        /// on the UI thread.
        /// </summary>
        private void OnFsWatcherCreated(object sender, FileSystemEventArgs e)
        {
            if (GalleryItem.IsValidGalleryItem(e.FullPath))
            {
                if (!CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new FileSystemEventHandler(OnFsWatcherCreated), sender, e);
                    return;
                }

                // Example: Created at 10:00:00 and Changed at 10:00:03 leave a deadline of
                // 10:00:08, so the file is read on the first timer tick after that, once writes
                // have stopped.
                DateTime checkDate = DateTime.Now.AddSeconds(5.0);
                if (m_DelayedFiles.ContainsKey(e.FullPath))
                {
                    m_DelayedFiles[e.FullPath] = checkDate;
                }
                else
                {
                    m_DelayedFiles.Add(e.FullPath, checkDate);
                }
                InitDelayedWatchTimer();

            }
        }

        /// <summary>
        /// Same queuing as OnFsWatcherCreated; attribute changes arrive here too, which lets the
        /// delayed tick remove a file that became hidden.
        /// </summary>
        private void OnFsWatcherChanged(object sender, FileSystemEventArgs e)
        {
            if (GalleryItem.IsValidGalleryItem(e.FullPath))
            {
                if (!CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new FileSystemEventHandler(OnFsWatcherChanged), sender, e);
                    return;
                }

                DateTime checkDate = DateTime.Now.AddSeconds(5.0);
                if (m_DelayedFiles.ContainsKey(e.FullPath))
                {
                    m_DelayedFiles[e.FullPath] = checkDate;
                }
                else
                {
                    m_DelayedFiles.Add(e.FullPath, checkDate);
                }
                InitDelayedWatchTimer();
            }
        }

        /// <summary>
        /// Deletes are not filtered by IsValidGalleryItem and act at once; the pending entry is
        /// dropped so the timer does not try to read a file that is gone.
        /// </summary>
        private void OnFsWatcherDeleted(object sender, FileSystemEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new FileSystemEventHandler(OnFsWatcherDeleted), sender, e);
                return;
            }

            m_DelayedFiles.Remove(e.FullPath);

            // The thumbnail lookup runs first, and deleting a thumbnail removes its whole item,
            // not just the thumbnail.
            int index = m_GalleryItems.IndexOfForPmfPath(e.FullPath);
            if (index >= 0)
            {
                // Item is a thumbnail
                m_GalleryItems.RemoveAt(index);
            }
            else
            {
                index = m_GalleryItems.IndexOf(e.FullPath);
                if (index >= 0)
                {
                    // Item is a media file
                    m_GalleryItems.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// The old name's pending entry and item are removed, and unlike Created the new name
        /// becomes an item at once, with no delay and no hidden check.
        /// </summary>
        private void OnFsWatcherRenamed(object sender, RenamedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new RenamedEventHandler(OnFsWatcherRenamed), sender, e);
                return;
            }

            m_DelayedFiles.Remove(e.OldFullPath);

            GalleryItem item = m_GalleryItems.GalleryItemFromPmfPath(e.OldFullPath);
            if (item != null)
            {
                // Item is a thumbnail
                m_GalleryItems.Remove(item);
            }
            else
            {
                item = m_GalleryItems.GalleryItemFromMediaPath(e.OldFullPath);
                if (item != null)
                {
                    // Item is a media file
                    m_GalleryItems.Remove(item);
                }
            }
            item = GalleryItem.CreateGalleryItem(e.FullPath);
            if (item != null)
            {
                m_GalleryItems.Add(item);
            }
        }

        /// <summary>
        /// Watcher errors are only logged; the watcher is not recreated.
        /// </summary>
        private void OnFsWatcherError(object sender, ErrorEventArgs e)
        {
            PTrace.DERR(e.ToString());
        }

        /// <summary>
        /// Only one timer runs, shared by all queued files; with its two-second period a file is
        /// handled about five to seven seconds after its last event.
        /// </summary>
        private void InitDelayedWatchTimer()
        {
            if (m_DelayedWatchTimer == null)
            {
                m_DelayedWatchTimer = new DispatcherTimer(DispatcherPriority.Background);
                m_DelayedWatchTimer.Interval = new TimeSpan(0, 0, 2);
                m_DelayedWatchTimer.Tick += OnDelayedWatchTimerTick;
                m_DelayedWatchTimer.Start();
            }
        }

        private void TerminateDelayedWatchTimer()
        {
            if (m_DelayedWatchTimer != null)
            {
                m_DelayedWatchTimer.Stop();
                m_DelayedWatchTimer = null;
            }
        }

        /// <summary>
        /// Expired paths are collected first and removed afterwards because a Dictionary cannot
        /// change while it is enumerated.
        /// </summary>
        private void OnDelayedWatchTimerTick(object sender, EventArgs e)
        {
            DateTime nowDate = DateTime.Now;
            List<string> filesToRemove = new List<string>();
            foreach (KeyValuePair<string, DateTime>kv in m_DelayedFiles)
            {
                if (kv.Value < nowDate)
                {
                    filesToRemove.Add(kv.Key);
                }
            }
            if (filesToRemove.Count > 0)
            {
                foreach (string path in filesToRemove)
                {
                    m_DelayedFiles.Remove(path);
                    // A media match is removed if now hidden and refreshed otherwise; a thumbnail
                    // match is refreshed; an unknown path becomes a new item unless hidden.
                    GalleryItem item = m_GalleryItems.GalleryItemFromMediaPath(path);
                    if (item != null)
                    {
                        if (IsFileHidden(path))
                        {
                            m_GalleryItems.Remove(item);
                        }
                        else
                        {
                            item.UpdateFromFile();
                        }
                    }
                    else
                    {
                        item = m_GalleryItems.GalleryItemFromPmfPath(path);
                        if (item != null)
                        {
                            item.UpdateFromFile();
                        }
                        else
                        {
                            if (!IsFileHidden(path))
                            {
                                item = GalleryItem.CreateGalleryItem(path);
                                if (item != null)
                                {
                                    m_GalleryItems.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            // Stopping here leaves m_DelayedWatchTimer null, so the next watcher event starts a
            // fresh timer through InitDelayedWatchTimer.
            if (m_DelayedFiles.Count == 0)
            {
                TerminateDelayedWatchTimer();
            }
        }
    }

    /// <summary>
    /// A FileSystemWatcher with a plain use counter that starts at 1 for its creator; GalleryModel
    /// raises and lowers it and disposes the watcher at zero.
    /// </summary>
    class RefCountedFileSystemWatcher : FileSystemWatcher
    {
        private int m_RefCount = 1;

        public RefCountedFileSystemWatcher(string path) : base(path)
        {
        }

        public int RefCount
        {
            get { return m_RefCount; }
            set { m_RefCount = value; }
        }
    }
}
