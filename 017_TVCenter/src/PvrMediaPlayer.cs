/*
 * Adds electronic programme guide (EPG) handling to the PVR player and exposes the current and
 * next programme plus progress through the current one. A periodic dispatcher timer and changes to
 * Source or CurrentSource call UpdateNearEpg. That method reads the stored near EPG and, if
 * nothing is found, starts a scan on an EPG decoder acquired from the PvrManager. When the decoder
 * pauses, the stored EPG is read again. PvrMediaPlayer then forwards Run, Pause and Stop to the
 * underlying Player and reports playback capabilities. The decoder is released whenever the
 * source, timeshift mode or player changes, so the next scan acquires one for the new channel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Epg;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Helper;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;

namespace TvApp
{
    /// <summary>
    /// This class creates a higher abstracted PVR capable media player.
    /// It uses the PvrManager to acquire PvrManager media objects.
    /// </summary>
    public class PvrPlayerEpg : PvrPlayerVbi, INearEpgProvider, INotifyPropertyChanged
    {
        #region Constantes

        /// <summary>
        /// Base polling period in seconds. It is also the step of the back-off: the delay on a tick
        /// is this value times the update count.
        /// </summary>
        readonly int c_EpgTimerInterval = 10; // in seconds
        /// <summary>
        /// Cap on UpdateNearEpg calls between resets. After 10 calls, lookups stop until a source
        /// change or the end of the current entry sets the counter back to 0.
        /// </summary>
        readonly int c_EpgEntryUpdateCount = 10; // Number of times we update the next/now

        #endregion
        #region Variables

        string m_DecoderConnectionString = string.Empty;
        /// <summary>
        /// Created on first use by the EpgDecoder property and cleared by DisposeEpgDecoder. Access
        /// to this field is guarded by lock(this).
        /// </summary>
        IEpgDecoder m_EpgDecoder;
        System.Windows.Threading.DispatcherTimer m_EpgTimer;
        IEpgEntry m_EpgEntryCurrent;
        IEpgEntry m_EpgEntryNext;
        /// <summary>
        /// Guard against re-entry into UpdateNearEpg. Setting the entries raises property
        /// notifications that could lead back into it.
        /// </summary>
        bool m_InsideUpdateNearEpg;
        /// <summary>
        /// Number of UpdateNearEpg calls since the last reset. It drives both the timer back-off
        /// and the update cap.
        /// </summary>
        int m_EpgEntryUpdateCount;
        
        #endregion
        #region Constructors
        public PvrPlayerEpg(IConfiguration configuration)
            : base(configuration)
        {
            m_EpgEntryUpdateCount = 0;
            
            m_EpgTimer = new System.Windows.Threading.DispatcherTimer();
            m_EpgTimer.Interval = TimeSpan.FromSeconds(c_EpgTimerInterval);
            m_EpgTimer.Tick += OnEpgTimerTick;
            // The timer starts at construction, but each tick does nothing unless the current
            // source is an EPG channel.
            m_EpgTimer.Start();
        }
    
        public override void Dispose()
        {
            if (m_EpgTimer != null)
            {
                m_EpgTimer.Stop();
                m_EpgTimer = null;
            }

            // The decoder is released before the base class tears down the player it was acquired
            // for.
            DisposeEpgDecoder();

            base.Dispose();
        }

        public override void DisposePvrPlayer()
        {
            DisposeEpgDecoder();

            base.DisposePvrPlayer();
        }

        public void DisposeEpgDecoder()
        {
            IEpgDecoder epgDecoder = null;
            // Under the lock, the decoder is taken out of the field and the field is set to null.
            // A concurrent call, such as the asynchronous one from OnAcquisitionStateChanged, then
            // finds null and does nothing. The blocking stop below runs outside the lock.
            lock (this)
            {
                if (m_EpgDecoder != null)
                {
                    epgDecoder = m_EpgDecoder;

                    epgDecoder.StateChanged -= OnEpgDecoderStateChanged;

                    // Prevent async dispose to be called while disposing
                    m_EpgDecoder = null;
                }
            }
            if (epgDecoder != null)
            {
                try
                {
                    if (epgDecoder.IsAcquired)
                    {
                        IAsyncResult result = epgDecoder.Stop(null);
                        // Blocks until the decoder has finished stopping, so that Release and
                        // Dispose act on a stopped decoder.
                        result.AsyncWaitHandle.WaitOne();

                        // Stopping may already have ended the acquisition, so release only if it
                        // is still held.
                        if (epgDecoder.IsAcquired)
                        {
                            epgDecoder.Release();
                        }
                    }
                }
                catch (Exception exception)
                {
                    PTrace.DERR("NOTE: better find the reason for this failure!");
                    PTrace.DERR(exception);
                }

                // Dispose runs even when stopping or releasing throws, because the exception is
                // caught above.
                epgDecoder.Dispose();
                epgDecoder = null;
            }
        }

        protected override void OnInitialize(IInitializationData config)
        {
            base.OnInitialize(config);
            // Database path that ScanNearEpg passes to the decoder as its connection string.
            m_DecoderConnectionString = System.IO.Path.Combine(config.AppSettingsFolder, "PvrEpg.mdb");
        }

        protected override void OnTerminate(IInitializationData config)
        {
            m_DecoderConnectionString = string.Empty;
            base.OnTerminate(config);
        }
        #endregion
        #region Properties
        public override bool IsTimeshift
        {
            set
            {
                // A decoder acquired for the previous mode is dropped. The next scan acquires a
                // fresh one.
                DisposeEpgDecoder();
                base.IsTimeshift = value;
            }
        }
        #endregion
        #region Handlers

        protected override void OnPropertyWillChange(string propertyName)
        {
            if (propertyName == "Source")
            {
                // Runs before Source actually changes. The decoder was acquired for the old
                // channel and must not keep decoding it.
                DisposeEpgDecoder();
            }
            base.OnPropertyWillChange(propertyName);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Notifications can come from non-UI threads. EPG handling touches the DispatcherTimer
            // and UI-bound properties, so it is moved onto the dispatcher thread.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new EventHandlerT<string>(HandlePropertyChanged), propertyName);
            }
            else
            {
                HandlePropertyChanged(propertyName);
            }
        }

        void HandlePropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "Source":
                    // A new source restarts the back-off and the update cap.
                    m_EpgEntryUpdateCount = 0;
                    if (NeedsEpgHandling)
                    {
                        // Update near EPG info without scanning for it.
                        UpdateNearEpg(false);
                    }
                    else
                    {
                        EpgEntryCurrent = EpgEntryNext = null;
                    }
                    break;
                case "CurrentSource":
                    m_EpgEntryUpdateCount = 0;
                    if (NeedsEpgHandling)
                    {
                        // Update near EPG info and keep searching for epg
                        // if current isn't found.
                        UpdateNearEpg(true);
                    }
                    else
                    {
                        EpgEntryCurrent = EpgEntryNext = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Lazily acquires one decoder compatible with the player's current channel, taking the
        /// first result, and subscribes to its state changes. The result is null when there is no
        /// player or no decoder is available.
        /// </summary>
        IEpgDecoder EpgDecoder
        {
            get
            {
                if (m_EpgDecoder == null && Player != null)
                {
                    IList<IEpgDecoder> decoders = Configuration.PvrManager.GetEpgDecoders(
                        Player.CurrentChannel, 1, GetObjFlags.CompatibleRecording);
                    if (decoders.Count > 0)
                    {
                        lock (this)
                        {
                            m_EpgDecoder = decoders[0];
                            m_EpgDecoder.Acquire();
                            m_EpgDecoder.StateChanged += OnEpgDecoderStateChanged;
                        }
                    }
                }
                return m_EpgDecoder;
            }
        }

        void OnEpgDecoderStateChanged(IPvrMgrObj sender)
        {
            IEpgDecoder epgDecoder = sender as IEpgDecoder;
            // A Paused state is treated as the end of a scan pass. If far EPG is wanted after a
            // near pass, the decoder is switched to far content and run again, and the near
            // entries just stored are read at once.
            if (epgDecoder.State == WorkState.Paused)
            {
                if (epgDecoder.Content == EpgContent.Near && EpgDecodeFar)
                {
                    epgDecoder.Content = EpgContent.Far;
                    epgDecoder.Run(null);
                }
                IEpgEntry epgEntryCurrent;
                IEpgEntry epgEntryNext;
                if (!GetNearEpg(DateTime.UtcNow, out epgEntryCurrent, out epgEntryNext))
                {
                    PTrace.DW("get epg after scan failed!");
                }
                // Assigned even when the lookup failed, so stale entries are replaced with null.
                EpgEntryCurrent = epgEntryCurrent;
                EpgEntryNext = epgEntryNext;
            }
        }

        void OnEpgTimerTick(object sender, EventArgs e)
        {
            if (NeedsEpgHandling)
            {
                // Make sure we don't have another timer running at the same time
                m_EpgTimer.Stop();


                // Refreshes the progress bar on every tick, whether or not entries change.
                OnPropertyChanged("EpgProgress");


                // The new timer interval in seconds. Every branch below assigns a value of 0 or
                // more.
                int newTime = -1;
                IEpgEntry epgEntry = EpgEntryCurrent;
                if (epgEntry != null)
                {
                    DateTime utcNow = DateTime.UtcNow;

                    // Check if the new time indexes in the next epg and there's 
                    // no next epg available. In that case we need to update the 
                    // missing next epg, otherwise epg progress will show wrong values.
                    if (utcNow >= epgEntry.EndTime)
                    {
                        newTime = 1; // repeat in 1 second
                        m_EpgEntryUpdateCount = 0;
                    }
                    else if (m_EpgTimer.Interval > (epgEntry.EndTime - utcNow))
                    {
                        newTime = 1; // repeat in 1 second
                        m_EpgEntryUpdateCount = 0;
                    }
                    else
                    {
                        // Check up to which point we need an update
                        IEpgEntry epgEntryNext = EpgEntryNext;
                        if (epgEntryNext == null)
                        {
                            // If we haven't found the next one, we keep on looking.
                            newTime = c_EpgTimerInterval * m_EpgEntryUpdateCount;
                        }
                        if (epgEntryNext != null || (utcNow + TimeSpan.FromSeconds(newTime)) >= epgEntry.EndTime)
                        {
                            // Current and next epg are set, so we just check when 
                            // next program starts.
                            newTime = (int)(epgEntry.EndTime - utcNow).TotalSeconds;
                        }
                    }
                }
                else
                {
                    // No current entry yet. The delay grows with the update count, and a count of
                    // 0 gives an interval of 0.
                    newTime = c_EpgTimerInterval * m_EpgEntryUpdateCount;
                }
                if (newTime >= 0)
                {
                    // UpdateNearEpg increments the count, so each tick without a reset lengthens
                    // the next delay until the cap of 10 updates.
                    UpdateNearEpg(true);

                    // We create a growing time pattern, trying not to
                    // bother the backend too often. We reset when epg entry
                    // changes.
                    if (newTime > 600)
                    {
                        newTime = 600;
                    }
                    m_EpgTimer.Interval = TimeSpan.FromSeconds(newTime);
                }

                // Restarted after the interval is set. Because the timer was stopped above, ticks
                // do not overlap while an update is running.
                m_EpgTimer.Start();
            }
        }
        protected override void OnAcquisitionStateChanged(IPvrMgrObj obj, AcquisitionReason reason)
        {
            // Only the EPG decoder is handled here. Acquisition changes of any other object go to
            // the base player.
            if (ReferenceEquals(m_EpgDecoder, obj))
            {
                // When we are the last ones having the parental object, release it (dispose)
                if (!obj.IsAcquired)
                {
                    // We need to stop the epg decoder (async, since it's inside a lock
                    // that otherwise leads to deadlock (changed datas))
                    new EventHandlerT(DisposeEpgDecoder).BeginInvoke(null, null);
                }
            }
            else
            {
                base.OnAcquisitionStateChanged(obj, reason);
            }
        }
        #endregion

        #region INearEpgProvider Members

        bool NeedsEpgHandling
        {
            // True only when ChannelHelper treats the current source as a channel that carries
            // EPG.
            get { return ChannelHelper.IsEpgChannel(CurrentSource as IChannelBase); }
        }

        void UpdateNearEpg(bool bAllowScan)
        {
            // No more Updates allowed. We will wait on
            // a external combined trigger.
            if (m_EpgEntryUpdateCount >= c_EpgEntryUpdateCount)
            {
                return;
            }
            // The count is incremented before the re-entry check. A call that returns because of
            // re-entry still uses up one of the allowed updates.
            m_EpgEntryUpdateCount++;

            // Don't reenter
            if (m_InsideUpdateNearEpg)
            {
                return;
            }
            m_InsideUpdateNearEpg = true;

            IEpgEntry epgEntryCurrent = null;
            IEpgEntry epgEntryNext = null;

            // With no Source, the lookup is skipped and both entries are cleared below. A scan
            // starts only when a lookup fails and bAllowScan is set.
            if (Source != null && !GetNearEpg(DateTime.UtcNow, out epgEntryCurrent, out epgEntryNext))
            {
                if (bAllowScan)
                {
                    ScanNearEpg();
                }
            }

            EpgEntryCurrent = epgEntryCurrent;
            EpgEntryNext = epgEntryNext;

            m_InsideUpdateNearEpg = false;
        }

        /// <summary>
        /// Looks up the current and next entries for utcNow, for analog channels only. For a device
        /// channel, its own id is tried first. If that finds nothing, the global Channel mapped
        /// from its VirtualChannelId is tried. Any other channel is looked up directly. The result
        /// is false when no entries are found or there is no usable channel.
        /// </summary>
        bool GetNearEpg(DateTime utcNow, out IEpgEntry current, out IEpgEntry next)
        {
            current = null;
            next = null;

            IChannelBase channelSource = Source as IChannelBase;
            if (channelSource == null || channelSource.ChannelType != ChannelType.Analog)
            {
                return false;
            }

            // Check if source channel is device channel
            IDeviceChannel analogSource = channelSource as IDeviceChannel;
            if (analogSource != null)
            {
                // try it with device channel id
                if (EpgHelper.GetNearEpg(analogSource.Id, utcNow, out current, out next))
                {
                    return true;
                }
                // try it with global channel id
                channelSource = Configuration.ChannelManager.ChannelGet(analogSource.VirtualChannelId, typeof(Channel));
                if (channelSource == null)
                {
                    return false;
                }
            }
            return EpgHelper.GetNearEpg(channelSource, utcNow, out current, out next);
        }

        void ScanNearEpg()
        {
            IChannelBase channelSource = Source as IChannelBase;
            IChannelBase channelCurrent = CurrentSource as IChannelBase;
            // A scan starts only while playing, and only when Source and CurrentSource have the
            // same normalised display name. That means the tuner is really on the requested
            // channel, so the decoded EPG belongs to it.
            if (WorkState != WorkState.Running
                || ChannelHelper.GetNormalizedName(channelSource.DisplayName) != ChannelHelper.GetNormalizedName(channelCurrent.DisplayName))
            {
                return;
            }

            IEpgDecoder epgDecoder = EpgDecoder;
            // A decoder that is already decoding is left alone, so repeated calls do not restart a
            // scan.
            if (epgDecoder != null && !epgDecoder.IsDecoding)
            {
                epgDecoder.Content = EpgContent.Near;
                epgDecoder.ConnectionString = m_DecoderConnectionString;
                epgDecoder.Run(null);
            }
        }

        public IEpgEntry EpgEntryCurrent
        {
            get
            {
                return m_EpgEntryCurrent;
            }
            private set
            {
                // An entry with the same Id counts as unchanged even when it is a different
                // object. This avoids repeated notifications when lookups return fresh instances.
                if (m_EpgEntryCurrent != null && value != null && m_EpgEntryCurrent.Id == value.Id)
                {
                    return;
                }
                if (m_EpgEntryCurrent != value)
                {
                    m_EpgEntryCurrent = value;
                    OnPropertyChanged("EpgEntryCurrent");
                    // Progress depends on the current entry's times, so it is notified along with
                    // it.
                    OnPropertyChanged("EpgProgress");
                }
            }
        }

        public IEpgEntry EpgEntryNext
        {
            get
            {
                return m_EpgEntryNext;
            }
            private set
            {
                if (m_EpgEntryNext != null && value != null && m_EpgEntryNext.Id == value.Id)
                {
                    return;
                }
                if (m_EpgEntryNext != value)
                {
                    m_EpgEntryNext = value;
                    OnPropertyChanged("EpgEntryNext");
                }
            }
        }

        public double EpgProgress
        {
            get
            {
                if (m_EpgEntryCurrent != null)
                {
                    double progress;
                    TimeSpan used = DateTime.UtcNow - m_EpgEntryCurrent.StartTime;
                    // Fraction of the current programme already shown. Example: start 20:00, end
                    // 21:00, now 20:15 gives 900 / 3600 = 0.25. The value is below 0 before the
                    // start and above 1 after the end.
                    progress = used.TotalSeconds / (m_EpgEntryCurrent.EndTime - m_EpgEntryCurrent.StartTime).TotalSeconds;
                    return progress;
                }
                return 0;
            }
        }

        /// <summary>
        /// When set, a completed near scan is followed by a far-content run of the same decoder.
        /// </summary>
        public bool EpgDecodeFar { get; set; }
        
        #endregion
    }

    /// <summary>
    /// This class creates a higher abstracted PVR capable media player.
    /// It uses the PvrManager to acquire PvrManager media objects.
    /// </summary>
    public class PvrMediaPlayer : PvrPlayerEpg
    {
        #region Constructors

        public PvrMediaPlayer(IConfiguration configuration)
            : base(configuration)
        {
        }
    
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
        #region Overwritten methods

        public override void Run()
        {            
            // The base class runs first, then the underlying player is told to run. Completion is
            // reported to OnPlayerRunCompleted.
            base.Run();

            if (Player != null)
            {
                PTrace.D1("Run");
                Player.Run(this.OnPlayerRunCompleted);
            }
        }

        public override void Pause()
        {
            base.Pause();

            if (Player != null)
            {
                PTrace.D1("Pause");
                Player.Pause(null);
            }
        }

        public override void Stop()
        {
            base.Stop();
            if (Player != null)
            {
                PTrace.D1("Stop");
                Player.Stop(null);
            }
        }

        public override WorkState WorkState
        {
            get
            {
                if (Player == null)
                {
                    // Without an underlying player, the state is Stopped, so CurrentCapabilities
                    // then offers Run.
                    return WELTETIX.Misc.Media.WorkState.Stopped;
                }
                return Player.State;
            }
        }

        public Bitmap Snapshot()
        {
            if (Player == null)
            {
                return null;
            }
            return Player.Snapshot();
        }

        #endregion
        #region Delegates

        public override PlayerCapabilities CurrentCapabilities
        {
            get
            {
                // Run or Pause, depending on whether playback is running. Example: running in live
                // mode gives Pause | Duration. Timeshift adds seek and trick-play flags instead of
                // Duration.
                PlayerCapabilities capabilities = (WorkState == WorkState.Running) ?
                    PlayerCapabilities.Pause : PlayerCapabilities.Run;

                if (IsTimeshift)
                {
                    capabilities |=
                        PlayerCapabilities.Seek | PlayerCapabilities.Position |
                        PlayerCapabilities.Start |
                        PlayerCapabilities.Rewind | PlayerCapabilities.Forward;
                }
                else
                {
                    capabilities |= PlayerCapabilities.Duration;
                }

                return capabilities;
            }
        }

        public override PlayerCapabilities GeneralCapabilities
        {

            get
            {
                // The full set the player can offer in any mode. CurrentCapabilities reports the
                // subset available right now.
                return
                    PlayerCapabilities.Run | PlayerCapabilities.Pause |
                    PlayerCapabilities.Seek | PlayerCapabilities.Position | PlayerCapabilities.Duration |
                    PlayerCapabilities.Start |
                    PlayerCapabilities.Rewind | PlayerCapabilities.Forward;
            }
        }
        #endregion
    }
}
