/*
 * Gallery entry for a video file that can be converted to other formats through one transcode
 * server proxy shared by all video items. A job is adopted either by Transcode, which builds and
 * queues it, or by the constructor, which looks for an active or waiting job whose source path
 * equals this item's media path. While a job ID is held, the item listens to the proxy's
 * active-job and waiting-job events. It moves from Waiting to InProgress when its job becomes
 * active, and back to Idle when the job leaves the active slot or is deleted from the queue, then
 * detaches. Progress is polled on a timer only while InProgress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELTETIX.BaseMedia;
using WELTETIX.Misc;
using WELTETIX.Misc.DirectShow;
using WELTETIX.Misc.IO;
using WELTETIX.Mobile;
using WELTETIX.QUASL;
using WELTETIX.Transcode;
using WELTETIX.Translation;
using WELTETIX.TV.Licensing;
using WELTETIX.Misc.Util;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;

namespace TvApp.Gallery
{
    public class GalleryItemVideo : GalleryItem
    {
        /// <summary>
        /// Pairs of menu caption and compression profile group ID; the array order is the order of
        /// entries in the conversion context menu, and groups the profile manager cannot resolve
        /// are left out of it.
        /// </summary>
        private static GalleryProfile[] s_Profiles =
        {
            new GalleryProfile("DVD", "CD_DVD.VIDEO.DVD"),
            new GalleryProfile("DVD Long Play", "CD_DVD.VIDEO.DVDLP"),
            new GalleryProfile("SVCD", "CD_DVD.VIDEO.SVCD"),
            new GalleryProfile("VCD", "CD_DVD.VIDEO.VCD"),
            new GalleryProfile("DivX® Home Theater", "CD_DVD.VIDEO.DIVXAVI_HOME_THEATER"),
            new GalleryProfile("DivX® Portable", "CD_DVD.VIDEO.DIVXAVI_PORTABLE"),
            new GalleryProfile("DivX® Handheld", "CD_DVD.VIDEO.DIVXAVI_HANDHELD"),
            new GalleryProfile("Sony® PSP™ MPEG4", DeviceGroupIDs.SonyPSP + ".Video.MPEG4"),
            new GalleryProfile("Apple® iPod® MPEG4 Low", DeviceGroupIDs.AppleIPod + ".Video.MPEG4"),
            new GalleryProfile("Apple® iPod® MPEG4 High", DeviceGroupIDs.AppleIPod + ".Video.MPEG4_HIGH"), 
        };

        private ContextMenu m_TranscodingContextMenu;

        private TranscodingState m_TranscodingState;
        private double m_TranscodingProgress;
        /// <summary>
        /// Guid.Empty means no job is tracked; any other value is the ID of the queued or running
        /// job this item owns, and the event handlers match notifications against it.
        /// </summary>
        private Guid m_JobId = Guid.Empty;
        /// <summary>
        /// Non-null only between StartTranscodeProgressTimer and StopTranscodeProgressTimer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_TranscodeProgressTimer;

        /// <summary>
        /// Static commands shared by all video items; each instance registers its own handlers for
        /// them.
        /// </summary>
        public static RoutedCommand CmdTranscode = new RoutedCommand();
        public static RoutedCommand CmdCancelTranscode = new RoutedCommand();

        public GalleryItemVideo(string pmfPath, string mediaPath)
            : base(pmfPath, mediaPath)
        {
            // The delegates cast the command parameter, so anything bound to CmdTranscode has to
            // pass a CompressionProfileGroup, as BuildTranscodingMenuItem does.
            RegisterCommand(CmdTranscode, 
                            delegate(object param) { return CanTranscode((CompressionProfileGroup) param); },
                            delegate(object param) { Transcode((CompressionProfileGroup) param); });
            RegisterCommand(CmdCancelTranscode,
                            delegate(object param) { return CanCancelTranscode; },
                            delegate(object param) { CancelTranscode(); });

            // Reattaches to a job the server already knows, such as when the item is created while
            // its file is being converted. A match on the active job first sets Waiting, then the
            // synthetic change event below, with that job as the new job, promotes it to
            // InProgress and starts the progress timer.
            if (UpdateFromTranscodeJob(TsProxy.ActiveJob))
            {
                OnActiveJobChanged(null, null, TsProxy.ActiveJob, null);
            }
            else
            {
                // Otherwise the first waiting job with this source path is adopted in Waiting
                // state; the loop stops there, so later matches are ignored.
                ITranscodeJob[] WaitingJobs = TsProxy.GetWaitingJobs(Guid.Empty, true);

                foreach (ITranscodeJob WaitingJob in WaitingJobs)
                {
                    if (UpdateFromTranscodeJob(WaitingJob))
                        break;
                }
            }
        }

        #region Public properties

        public override GalleryItemType GalleryItemType
        {
            get { return GalleryItemType.Video; }
        }
        public TranscodingState TranscodingState
        {
            get { return m_TranscodingState; }
            protected set
            {
                if (m_TranscodingState != value)
                {
                    m_TranscodingState = value;
                    OnPropertyChanged("TranscodingState");
                    // IsTranscodeInProgress is derived from the state, so bindings to it are
                    // notified here too.
                    OnPropertyChanged("IsTranscodeInProgress");
                }
            }
        }
        public bool IsTranscodeInProgress
        {
            get
            {
                // True for both Waiting and InProgress, not only while the server is actually
                // converting.
                return m_TranscodingState != TranscodingState.Idle;
            }
        }
        public double TranscodingProgress
        {
            get { return m_TranscodingProgress; }
            protected set
            {
                // Notifies only on a real change, so a timer tick that reads the same percentage
                // raises no event.
                if (m_TranscodingProgress != value)
                {
                    m_TranscodingProgress = value;
                    OnPropertyChanged("TranscodingProgress");
                }
            }
        }
        public ContextMenu TranscodingContextMenu
        {
            get
            {
                // Built on first access and cached for the item's lifetime, so profile groups are
                // looked up once per item.
                if (m_TranscodingContextMenu == null)
                {
                    m_TranscodingContextMenu = CreateTranscodingContextMenu();
                }

                return m_TranscodingContextMenu;
            }
        }

        public override bool CanPlay
        {
            get
            {
                GalleryPlayerWindow window = MasterControl.Global.GalleryPlayerWindow;
                // Play is allowed unless the gallery player window already shows this same media
                // path; unlike the collection lookups, this comparison is case-sensitive.
                return window == null || window.GalleryItem.MediaPath != MediaPath;
            }
        }

        public override void Play()
        {
            MasterControl.CmdShowGalleryPlayer.Execute(this);
        }

        public override bool CanDelete
        {
            get
            {
                // Deleting is blocked while a job is queued or running and while the player shows
                // this file.
                return !IsTranscodeInProgress && CanPlay;
            }
        }

        public bool CanTranscode(CompressionProfileGroup profile)
        {
            // The chosen profile does not affect the answer; any group may start a conversion when
            // no job is tracked.
            return TranscodingState == TranscodingState.Idle;
        }

        public void Transcode(CompressionProfileGroup profile)
        {
            // One job per item: a stored ID means an earlier conversion has not ended yet.
            if (m_JobId != Guid.Empty)
            {
                PTrace.DERR("Internal error: Transcode job running");
                return;
            }

            try
            {
                IPMediaItem mediaSource = MediaDetect.CreateMediaItemFromFile(MediaPath);

                // Files whose media type cannot be detected are skipped without a log entry.
                if (MediaTypes.None == mediaSource.MediaType)
                {
                    return;
                }

                CompressionProfileManager manager = CompressionProfileManager.GlobalInstance;

                Rectangle srcFitRect;
                Rectangle dstFitRect;
                CompressionProfile bestFitProfile;

                // The manager picks the concrete profile inside the group for this source and
                // returns source and target rectangles to fit; only non-empty rectangles are
                // passed on to the job.
                manager.GetBestFitProfile(mediaSource, profile.ID,
                                          out bestFitProfile, out srcFitRect, out dstFitRect);

                if (bestFitProfile == null)
                {
                    PTrace.DERR("Profile {0} not found", profile.ID);
                    return;
                }

                PTrace.D1("Use transcoding profile {0}", bestFitProfile);

                // Licensing runs before any folder is created or job queued and may show a dialog;
                // a false result means a required feature has expired.
                if (!HandleLicensing(bestFitProfile))
                {
                    PTrace.DW("Aborted due to expired license!");
                    return;
                }

                string exportBasePath = App.Current.SettingsBag.VideoTranscodingFolderPath;
                if (!Directory.Exists(exportBasePath))
                {
                    Directory.CreateDirectory(exportBasePath);
                }

                // Builds "<name>[<profile>].<ext>": for MediaPath "clip.mpg", display name "DVD"
                // and extension ".mpg", the steps give "clip", then "clip[DVD]." and finally
                // "clip[DVD].mpg". The appended trailing dot is the last dot, so ChangeExtension
                // replaces only it and keeps any dot inside the profile name.
                string exportFileName = Path.ChangeExtension(Path.GetFileName(MediaPath), null);
                // Characters not allowed in file names are replaced with an underscore.
                string dispName = FileHelper.ValidateFilename(bestFitProfile.DisplayName, "_");
                exportFileName = Path.ChangeExtension(exportFileName + "[" + dispName + "].", bestFitProfile.DefaultExtension);

                string destPath = Path.Combine(exportBasePath, exportFileName);

                ITranscodeJob job = TranscodeJobFactory.CreateJob();
                job.DisplayText = "Convert " + MediaPath;
                job.Type = TranscodeJobType.Transcode;
                job.RememberJob = true;
                job.Parameters.Add(TranscodeJobParams.SourcePath, MediaPath);
                job.Parameters.Add(TranscodeJobParams.DestinationPath, destPath);
                job.Parameters.Add(TranscodeJobParams.MediaType, mediaSource.MediaType);
                job.Parameters.Add(TranscodeJobParams.CompressionProfile, bestFitProfile);
                if (!srcFitRect.IsEmpty) job.Parameters.Add(TranscodeJobParams.SourceRectangle, srcFitRect);
                if (!dstFitRect.IsEmpty) job.Parameters.Add(TranscodeJobParams.DestinationRectangle, dstFitRect);

                // From here on, the event handlers filter the proxy's notifications by m_JobId.
                // Waiting lasts until OnActiveJobChanged reports this job as the new active job.
                AttachEventHandlers();
                TsProxy.AddJob(job);
                m_JobId = job.ID;
                TranscodingState = TranscodingState.Waiting;
            }
            catch (Exception ex)
            {
                // Any exception raised in these steps is logged with the media path instead of
                // reaching the command caller.
                PTrace.DERR("Could not start transcoding of {0}, {1}", MediaPath, ex.Message);
            }
        }

        public bool CanCancelTranscode
        {
            get { return TranscodingState != TranscodingState.Idle; }
        }

        /// <summary>
        /// Only asks the server to stop. The state returns to Idle later, when OnActiveJobChanged
        /// or OnWaitingJobsChanged reports the job gone. In Idle the call does nothing.
        /// </summary>
        public void CancelTranscode()
        {
            if (m_TranscodingState == TranscodingState.InProgress)
            {
                // Cancels only if the server's active job is still this item's job, so a
                // conversion belonging to another item is not stopped.
                if (TsProxy.ActiveJob.ID == m_JobId)
                {
                    TsProxy.CancelActiveJob();
                }
                else
                {
                    PTrace.DERR("Internal state error while canceling current transcoding");
                }
            }
            else if (m_TranscodingState == TranscodingState.Waiting)
            {
                // A job that is still queued is removed from the queue by its ID.
                TsProxy.RemoveWaitingJobs(new[] { m_JobId });
            }
        }
        #endregion

        #region GalleryItem overrides

        protected override void DeleteInternal()
        {
            // After the base removal, the cached video thumbnail is deleted as well; any failure
            // there is swallowed and does not surface from the delete.
            base.DeleteInternal();

            try
            {
                string thumbFilePath = VideoImageSourceProvider.GetThumbFilePath(MediaPath);
                if (!String.IsNullOrEmpty(thumbFilePath) && File.Exists(thumbFilePath))
                {
                    File.Delete(thumbFilePath);
                }
            }
            catch {}
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Adopts tj when its SourcePath parameter equals this item's media path exactly, with case
        /// significant. It attaches the event handlers and enters Waiting. It returns false for a
        /// null job, a job without a source path, or a job for another file.
        /// </summary>
        private bool UpdateFromTranscodeJob(ITranscodeJob tj)
        {
            if (tj != null && tj.Parameters.IsParameterDefined(TranscodeJobParams.SourcePath))
            {
                String sourcePath = tj.Parameters[TranscodeJobParams.SourcePath] as String;

                if (sourcePath == MediaPath)
                {
                    AttachEventHandlers();
                    m_JobId = tj.ID;
                    TranscodingState = TranscodingState.Waiting;
                    return true;
                }
            }

            return false;
        }

        private ContextMenu CreateTranscodingContextMenu()
        {
            // The first entry is a disabled caption. Each following entry is one s_Profiles pair
            // whose group the profile manager resolves to something other than
            // CompressionProfileGroup.Empty.
            ContextMenu menu = new ContextMenu();
            ItemCollection items = menu.Items;

            MenuItem header = new MenuItem();
            header.Header = Translator.Global.Localize("Gallery.ConvertTo");
            header.IsEnabled = false;
            items.Add(header);

            CompressionProfileManager manager = CompressionProfileManager.GlobalInstance;
            manager.GetCompressionProfiles("*.Video");

            foreach (GalleryProfile pi in s_Profiles)
            {
                CompressionProfileGroup group = manager.GetGroup(pi.Id);
                if (group == CompressionProfileGroup.Empty)
                {
                    continue;
                }
                items.Add(BuildTranscodingMenuItem(pi.DisplayName, group));
            }

            return menu;
        }

        private MenuItem BuildTranscodingMenuItem(string displayName, CompressionProfileGroup group)
        {
            return new MenuItem
            {
                Header = displayName,
                Command = CmdTranscode,
                CommandParameter = group
            };
        }

        /// <summary>
        /// Collects the license features the profile's codecs need and checks them with UI. DVD and
        /// SVCD MPEG-2 codecs need VideoMpg1Mpg2Mpeg4Avi, the listed MPEG-4 codecs Mpeg4WbrAndHt,
        /// the iPod H.264 codec IPod and the DivX AVI codec Divx. Other video codecs add nothing.
        /// With an empty list the check passes.
        /// </summary>
        private bool HandleLicensing(CompressionProfile profile)
        {
            List<Features> features = new List<Features>();

            Guid vCodec = (Guid) profile[CompressionProfile.Param_VCodec];

            if( vCodec == MediaSubType.MPEG2_SVCD ||
                vCodec == MediaSubType.MPEG2_SVCD_NTSC ||
                vCodec == MediaSubType.MPEG2_DVD ||
                vCodec == MediaSubType.MPEG2_DVD_NTSC ||
                vCodec == MediaSubType.MPEG2_DVDLP ||
                vCodec == MediaSubType.MPEG2_DVDLP_NTSC )
            {
                features.Add(Features.VideoMpg1Mpg2Mpeg4Avi);
            }
            else if(vCodec == MediaSubType.TBONE_MPEG4_PSP_HW ||
                vCodec == MediaSubType.TBONE_MPEG4_PSP_SP ||
                vCodec == MediaSubType.TBONE_MPEG4_SP ||
                vCodec == MediaSubType.TBONE_MPEG4_SP_DICAS ||
                vCodec == MediaSubType.TBONE_MPEG4_SP_HW )
            {
                // MPEG4
                features.Add(Features.Mpeg4WbrAndHt);
            }
            else if( vCodec == MediaSubType.TBONE_H264_IPOD )
            {
                features.Add(Features.IPod);
            }
            else if ( vCodec == MediaSubType.TBONE_MPEG4_DIVX_AVI )
            {
                features.Add(Features.Divx);
            }

            Guid aCodec = (Guid) profile[CompressionProfile.Param_ACodec];

            // MPEG-4 audio needs the AAC feature plus Mpeg4WbrAndHt; the latter is added only if
            // the video codec did not add it already, so each feature appears once.
            if ( aCodec == MediaSubType.MPEG4_Audio )
            {
                features.Add( Features.Mpeg4AacLtHe);

                if (!features.Contains(Features.Mpeg4WbrAndHt))
                {
                    features.Add(Features.Mpeg4WbrAndHt);
                }
            }

            // Returns false only when a feature has expired. Features close to expiry still pass
            // but may bring up a reminder dialog owned by the window that holds focus.
            return LicenseHandler.Global.CheckForAllFeaturesActivatedWithUI(
                features, ControlHelper.GetWindowForFocusedElement());
        }

        private void StartTranscodeProgressTimer()
        {
            // A running timer is kept, so repeated active-job notifications do not stack timers;
            // DispatcherTimer ticks on the UI thread, here every 400 ms.
            if (m_TranscodeProgressTimer != null)
            {
                return;
            }

            m_TranscodeProgressTimer = new System.Windows.Threading.DispatcherTimer();
            m_TranscodeProgressTimer.Interval = TimeSpan.FromMilliseconds(400);
            m_TranscodeProgressTimer.Tick += OnTranscodeProgressTimerTick;
            m_TranscodeProgressTimer.Start();
        }

        private void StopTranscodeProgressTimer()
        {
            if (m_TranscodeProgressTimer == null)
            {
                return;
            }

            m_TranscodeProgressTimer.Stop();
            // Dropping the reference lets StartTranscodeProgressTimer create a fresh timer for the
            // next job.
            m_TranscodeProgressTimer = null;
        }
        
        private void OnTranscodeProgressTimerTick(object sender, EventArgs e)
        {
            double percentComplete;
            TimeSpan estimatedRemaining;
            TimeSpan elapsed;
            // Statistics are read for the server's active job rather than by ID; the timer only
            // runs while this item's job is the active one. Only the percentage is used.
            TsProxy.GetActiveJobStatistics(out percentComplete, out estimatedRemaining, out elapsed);

            TranscodingProgress = percentComplete;
        }

        private void OnActiveJobChanged(object Sender, ITranscodeJob OldJob, ITranscodeJob NewJob, ITranscodeJob FinishedJob)
        {
            // Proxy events may arrive on another thread. The handler re-posts itself with the same
            // arguments onto the item's dispatcher and returns, so state and bound properties
            // change only on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                       new ActiveJobChangedEventHandler(OnActiveJobChanged),
                                       Sender, OldJob, NewJob, FinishedJob);
                return;
            }

            // A notification that arrives while no job is tracked is logged and ignored.
            if (m_JobId == Guid.Empty)
            {
                PTrace.DERR("Internal error: No JobId stored");
                return;
            }

            // Every video item with a job hears every change, so both branches compare job IDs.
            // When the job becomes active, the state moves from Waiting to InProgress and polling
            // starts. When it leaves the active slot, progress resets, the handlers detach, the ID
            // clears and the state returns to Idle.
            if (NewJob != null && NewJob.ID == m_JobId)
            {
                StartTranscodeProgressTimer();
                TranscodingState = TranscodingState.InProgress;
            }
            else if (OldJob != null && OldJob.ID == m_JobId)
            {
                StopTranscodeProgressTimer();
                TranscodingProgress = 0;
                DetachEventHandlers();

                m_JobId = Guid.Empty;
                TranscodingState = TranscodingState.Idle;
            }
        }

        private void OnWaitingJobsChanged(object Sender, JobsChangedType Type, ITranscodeJob[] Jobs)
        {
            // Only deletions matter; the filter runs before marshalling, so other change types are
            // never posted to the UI thread.
            if (Type != JobsChangedType.Deleted)
            {
                return;
            }

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                       new TranscodeJobsChangedEventHandler(OnWaitingJobsChanged),
                                       Sender, Type, Jobs);
                return;
            }

            if (m_JobId == Guid.Empty)
            {
                PTrace.DERR("Internal state error");
                return;
            }

            // If this item's queued job is among the deleted ones, as after CancelTranscode in
            // Waiting state, tracking ends and the state returns to Idle.
            foreach (ITranscodeJob job in Jobs)
            {
                if (job.ID == m_JobId)
                {
                    DetachEventHandlers();

                    m_JobId = Guid.Empty;
                    TranscodingState = TranscodingState.Idle;
                    break;
                }
            }
        }

        /// <summary>
        /// Pairs with DetachEventHandlers. Both paths that store a job ID attach, and both paths
        /// that clear it detach.
        /// </summary>
        private void AttachEventHandlers()
        {
            TranscodeServerProxy tsp = TsProxy;
            tsp.ActiveJobChanged += OnActiveJobChanged;
            tsp.WaitingJobsChanged += OnWaitingJobsChanged;
        }

        private void DetachEventHandlers()
        {
            TranscodeServerProxy tsp = TsProxy;
            tsp.ActiveJobChanged -= OnActiveJobChanged;
            tsp.WaitingJobsChanged -= OnWaitingJobsChanged;
        }

        /// <summary>
        /// Created on first use and kept in a static field, so every video item talks to the same
        /// proxy and subscribes to the same events.
        /// </summary>
        protected TranscodeServerProxy TsProxy
        {
            get
            {
                if (s_TsProxy == null)
                {
                    s_TsProxy = new TranscodeServerProxy();
                }

                return s_TsProxy;
            }
        }

        private static TranscodeServerProxy s_TsProxy;
        #endregion
    }
}
