/*
 * View model for one gallery entry on disk. Recordings are a .pmf file paired with a .ts, .mpg or
 * .mpa file of the same base name, and images are lone .jpg files. IsValidGalleryItem filters
 * candidate paths, and CreateGalleryItem picks the subclass and resolves the companion path. The
 * constructor binds the shared routed commands and reads size and creation time at once. Duration
 * is loaded lazily on a background thread and then set back on the dispatcher. Deletion asks one
 * confirmation for a whole collection and then removes each item's .pmf and media file.
 */
using System;
using System.ComponentModel;
using System.IO;
using WELTETIX.QUASL;
using WELTETIX.WPFCore;
using WELTETIX.BaseMedia;
using WELTETIX.Translation;
using WELTETIX.Misc.Util;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows;
using WELTETIX.Transcode;
using System.Windows.Threading;

namespace TvApp.Gallery
{
    public class GalleryItem : ViewModel
    {
        /// <summary>
        /// These static commands are shared by every item, and each instance binds its own handlers
        /// to them in the constructor.
        /// </summary>
        public static RoutedCommand CmdPlay = new RoutedCommand();
        public static RoutedCommand CmdShowInExplorer = new RoutedCommand();
        public static RoutedCommand CmdDelete = new RoutedCommand();

        private string m_PmfPath;
        private string m_MediaPath;
        private string m_DisplayName;
        private long m_FileSize;
        private DateTime m_LastModifiedDate;
        private DateTime m_RecordingDate;
        private TimeSpan m_Duration;
        /// <summary>
        /// Set as soon as a metadata load has been started, not when it finishes, so each item
        /// starts at most one load.
        /// </summary>
        private bool m_MetaDataValid;

        static GalleryItem()
        {
            try
            {
                // Runs once before the first GalleryItem is used. Any exception is swallowed so
                // that creating items is never blocked by it.
                CompressionProfileManager.CreateGlobalInstance(WELTETIX.WPFCore.Application.AppDataPath);
            }
            catch
            {
            }
        }

        public GalleryItem(string pmfPath, string mediaPath)
        {
            RegisterCommand(CmdPlay, param => CanPlay, param => Play());
            RegisterCommand(CmdShowInExplorer, param => ShowInExplorer());
            RegisterCommand(CmdDelete, param => CanDelete, param => Delete());
            PmfPath = pmfPath;
            MediaPath = mediaPath;
            // UpdateFromFile reads FileInfo.Length, which throws for a missing media file, so the
            // constructor fails unless MediaPath exists.
            UpdateFromFile();
        }

        /// <summary>
        /// Example: "Show.pmf" is valid when a non-empty "Show.ts" exists, "ts_123.ts" is always
        /// rejected, and "Logo[2].jpg" is rejected. The .pmf and its media file both pass, so both
        /// paths of one recording are accepted.
        /// </summary>
        public static bool IsValidGalleryItem(string path)
        {
            // Ignore temporary recordings 
            if (Path.GetFileName(path).StartsWith("ts_", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            var extension = Path.GetExtension(path);
            // With no extension, extension is empty and the whole path is kept.
            var pathWithoutExtension = path.Substring(0, path.Length - extension.Length);

            // Remove "factory" pictures
            if (pathWithoutExtension.EndsWith("]"))
            {
                return false;
            }

            // The .ts, .mpg and .mpa companions are tried in that order, and the first one that
            // exists decides. An empty .ts therefore returns false even if a non-empty .mpg sits
            // beside it. The size of the .pmf itself is never checked.
            if (string.Compare(extension, ".pmf", true) == 0)
            {
                // ts
                var mediaPath = pathWithoutExtension + ".ts";
                if (File.Exists(mediaPath))
                {
                    return HasValidFileSize(mediaPath);
                }

                // mpeg2
                mediaPath = pathWithoutExtension + ".mpg";
                if (File.Exists(mediaPath))
                {
                    return HasValidFileSize(mediaPath);
                }

                // audio
                mediaPath = pathWithoutExtension + ".mpa";
                if (File.Exists(mediaPath))
                {
                    return HasValidFileSize(mediaPath);
                }
            }
            else
            {
                // A media file or image must be non-empty before its companion is even looked for.
                if (!HasValidFileSize(path))
                {
                    return false;
                }

                if (string.Compare(extension, ".ts", true) == 0)
                {
                    var pmfPath = GetPmfPathFromMediaPath(path);
                    if (pmfPath != null && File.Exists(pmfPath))
                    {
                        return true;
                    }
                }
                else if (string.Compare(extension, ".mpg", true) == 0)
                {
                    var pmfPath = GetPmfPathFromMediaPath(path);
                    if (pmfPath != null && File.Exists(pmfPath))
                    {
                        return true;
                    }
                }
                else if (string.Compare(extension, ".mpa", true) == 0)
                {
                    var pmfPath = GetPmfPathFromMediaPath(path);
                    if (pmfPath != null && File.Exists(pmfPath))
                    {
                        return true;
                    }
                }
                else if (string.Compare(extension, ".jpg", true) == 0)
                {
                    // Images need no .pmf; any other extension ends in false below.
                    return true;
                }
            }

            return false;
        }

        private static bool HasValidFileSize(string path)
        {
            try
            {
                var fileInfo = new System.IO.FileInfo(path);
                // False for zero-length files, and through the catch also for missing or
                // unreadable ones.
                return fileInfo.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Follows the same companion rules as IsValidGalleryItem but skips the name filters and
        /// size checks. It returns null for an unknown extension or a missing .pmf. .ts and .mpg
        /// become video items, and .mpa becomes audio.
        /// </summary>
        public static GalleryItem CreateGalleryItem(string path)
        {
            GalleryItem result = null;

            var extension = Path.GetExtension(path);

            if (string.Compare(extension, ".pmf", true) == 0)
            {
                var pathWithoutExtension = path.Substring(0, path.Length - extension.Length);

                // ts
                var mediaPath = pathWithoutExtension + ".ts";
                if (File.Exists(mediaPath))
                {
                    result = new GalleryItemVideo(path, mediaPath);
                }

                // mpeg2
                if (result == null)
                {
                    mediaPath = pathWithoutExtension + ".mpg";
                    if (File.Exists(mediaPath))
                    {
                        result = new GalleryItemVideo(path, mediaPath);
                    }
                }
                
                // audio
                if (result == null)
                {
                    mediaPath = pathWithoutExtension + ".mpa";
                    if (File.Exists(mediaPath))
                    {
                        result = new GalleryItemAudio(path, mediaPath);
                    }
                }
            }
            else if (string.Compare(extension, ".ts", true) == 0)
            {
                var pmfPath = GetPmfPathFromMediaPath(path);
                if (pmfPath != null && File.Exists(pmfPath))
                {
                    result = new GalleryItemVideo(pmfPath, path);
                }
            }
            else if (string.Compare(extension, ".mpg", true) == 0)
            {
                var pmfPath = GetPmfPathFromMediaPath(path);
                if (pmfPath != null && File.Exists(pmfPath))
                {
                    result = new GalleryItemVideo(pmfPath, path);
                }
            }
            else if (string.Compare(extension, ".mpa", true) == 0)
            {
                var pmfPath = GetPmfPathFromMediaPath(path);
                if (pmfPath != null && File.Exists(pmfPath))
                {
                    result = new GalleryItemAudio(pmfPath, path);
                }
            }
            else if (string.Compare(extension, ".jpg", true) == 0)
            {
                result = new GalleryItemImage(path);
            }

            return result;
        }

        public static bool IsPmfPath(string path)
        {
            var extension = Path.GetExtension(path);
            var result = string.Compare(extension, ".pmf", true) == 0;
            return result;
        }

        public static string GetPmfPathFromMediaPath(string path)
        {
            var extension = Path.GetExtension(path);
            // Swaps only the last extension, so "C:\Rec\Show.ts" gives "C:\Rec\Show.pmf".
            var result = path.Substring(0, path.Length - extension.Length) + ".pmf";
            return result;
        }


        public static void Delete(GalleryItemCollection items)
        {
            var message = Translator.Global.Localize("Gallery.AskDelete");
            // One Yes/No prompt covers the whole collection, with Yes as the default button. Items
            // are deleted only if the user confirms.
            var result = WELTETIX.WPFCore.MessageBox.Show(ControlHelper.GetWindowForFocusedElement(), message, "", MessageBoxButton.YesNo, MessageBoxResult.Yes);
            if (result == MessageBoxResult.Yes)
            {
                foreach (var item in items)
                {
                    item.DeleteInternal();
                }
            }
        }


        public virtual GalleryItemType GalleryItemType 
        {
            get { return GalleryItemType.Unknown; }
        }

        public string MediaPath
        {
            get { return m_MediaPath; }
            set
            {
                if (m_MediaPath != value)
                {
                    m_MediaPath = value;
                    // Changing the media file also resets DisplayName to its base name, so
                    // "Show.ts" shows as "Show".
                    DisplayName = Path.GetFileNameWithoutExtension(m_MediaPath);
                    OnPropertyChanged("MediaPath");
                }
            }
        }

        public string PmfPath
        {
            get { return m_PmfPath; }
            set
            {
                if (m_PmfPath != value)
                {
                    m_PmfPath = value;
                    OnPropertyChanged("PmfPath");
                }
            }
        }

        public string DisplayName
        {
            get { return m_DisplayName; }
            protected set
            {
                if (m_DisplayName != value)
                {
                    m_DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public long FileSize
        {
            get { return m_FileSize; }
            protected set
            {
                if (m_FileSize != value)
                {
                    m_FileSize = value;
                    OnPropertyChanged("FileSize");
                }
            }
        }

        public DateTime RecordingDate
        {
            get { return m_RecordingDate; }
            protected set
            {
                if (m_RecordingDate != value)
                {
                    m_RecordingDate = value;
                    OnPropertyChanged("RecordingDate");
                }
            }
        }

        public TimeSpan Duration
        {
            get 
            {
                // The first read starts the background load and returns zero. The real value
                // arrives later through the "Duration" change notification.
                CheckForMetaDataValid();
                return m_Duration; 
            }

            protected set
            {
                if (m_Duration != value)
                {
                    m_Duration = value;
                    OnPropertyChanged("Duration");
                }
            }
        }

        public virtual bool CanPlay 
        {
            get { return true; }
        }

        public virtual void Play()
        {
            try
            {
                // Opens the file with the shell's associated application. Failures, such as no
                // association, are ignored.
                Process.Start(MediaPath);
            }
            catch
            {
            }
        }

        public void ShowInExplorer()
        {
            try
            {
                // "/select," opens the containing folder with the file highlighted. The quotes
                // keep paths with spaces intact.
                Process.Start("Explorer", string.Format("/select,\"{0}\"", MediaPath));
            }
            catch
            {
            }
        }


        public virtual bool CanDelete
        {
            get { return true; }
        }

        public void Delete()
        {
            // Wrapping this item in a one-element collection gives single deletes the same
            // confirmation prompt.
            Delete(new GalleryItemCollection() { this });
        }

        public void UpdateFromFile()
        {
            var fileInfo = new FileInfo(MediaPath);

            DisplayName = Path.GetFileNameWithoutExtension(MediaPath);
            FileSize = fileInfo.Length;
            // The creation time is in local time, while the last-modified time below is stored in
            // UTC.
            RecordingDate = fileInfo.CreationTime;
            m_LastModifiedDate = fileInfo.LastWriteTimeUtc;
        }

        /// <summary>
        /// Check for having Duration etc. properly filled with valid data.
        /// Lazy evaluation.
        /// </summary>
        private void CheckForMetaDataValid()
        {
            if (m_MetaDataValid)
            {
                return;
            }
            m_MetaDataValid = true;
            var trigger = new EventHandlerT(UpdateMetaData);
            // The delegate's BeginInvoke runs UpdateMetaData asynchronously, off the caller's
            // thread. A failed load is not retried, because the flag is already set.
            trigger.BeginInvoke(null, null);
        }

        private void UpdateMetaData()
        {
            try
            {
                var item = MediaDetect.CreateMediaItemFromFile(MediaPath, null);
                // Posting to the Dispatcher at Background priority makes SetMetaData, and the
                // Duration change it raises, run on the UI thread.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new EventHandlerT<IPMediaItem>(SetMetaData), item);
            }
            catch (Exception ex)
            {
                // Only logged, so Duration stays zero for this item.
                PTrace.DERR("UpdateMetaData for {0} failed : {1}", MediaPath, ex.ToString());
            }
        }

        private void SetMetaData(IPMediaItem item)
        {
            var video = item as IPPropertiesVideo;
            if (video != null)
            {
                // The value is treated as TimeSpan ticks of 100 ns, so 600,000,000 gives one
                // minute. Video is checked first, so an item that has both interfaces takes the
                // video duration.
                Duration = new TimeSpan(video.vDuration);
                return;
            }

            var audio = item as IPPropertiesAudio;
            if (audio != null)
            {
                // If the item is neither video nor audio, or is null, Duration is left unchanged.
                Duration = new TimeSpan(audio.aDuration);
            }
        }

        protected virtual void DeleteInternal()
        {
            try
            {
                // The .pmf is deleted before the media file. An exception on it, such as a locked
                // file, skips the media deletion without any message.
                string pmfPath = PmfPath;
                if (!string.IsNullOrEmpty(pmfPath) && File.Exists(pmfPath))
                {
                    File.Delete(pmfPath);
                }

                if (!string.IsNullOrEmpty(MediaPath) && File.Exists(MediaPath))
                {
                    File.Delete(MediaPath);
                }
            }
            catch 
            {
            }
        }
    
    }
}
