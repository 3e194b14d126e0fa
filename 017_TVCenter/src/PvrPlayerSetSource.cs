/*
 * Plays a channel through a player obtained from the PVR manager and keeps that player in step
 * with the channel the user asked for. Setting Source records the request, maps it to device
 * channels, and then either retunes the current player or disposes it and allocates a new one. The
 * request is marked as pending until the player reports its channel change. Player events and
 * configuration, settings and power events arrive on other threads; they marshal work to the WPF
 * dispatcher, or dispose the player asynchronously and ask the base class to reallocate it.
 * m_Player, m_Channel and m_ChannelPending are shared between these paths and guarded by
 * lock(this), while m_IsBusy keeps reallocation out of a switch or teardown in progress.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using WELTETIX.QUASL;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Assistant;
using WELTETIX.TV;
using WELTETIX.TV.Helper;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.ActiveX;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using WELTETIX.TV.Events;
using WELTETIX.Misc;

namespace TvApp
{
    #region internal internal class PvrPlayerSetSource

    public partial class PvrPlayerSetSource : PvrPlayerBase
    {
        public PvrPlayerSetSource(WELTETIX.TV.Configuration.IConfiguration configuration)
            : base(configuration) 
        { 
        }

        #region IDisposable

        /// <summary>
        /// m_IsBusy is set before the player is torn down so that the acquisition and configuration
        /// handlers that test it do not start a reallocation while the object is being disposed.
        /// </summary>
        public override void Dispose()
        {
            m_IsBusy = true;
            this.DisposePvrPlayer();
            base.Dispose();
        }
        #endregion

        #region - public

        /// <summary>
        /// Null until a player has been allocated, and null again after DisposePvrPlayer.
        /// </summary>
        public WELTETIX.TV.PvrManager.IPlayer Player
        {
            get { return m_Player; }
        }

        /// <summary>
        /// When null, IsChannelTypeAllowed accepts every channel type and
        /// SetSourceFromExternDispatched keeps the channel instance returned by the channel
        /// manager.
        /// </summary>
        public ChannelMediaPlayerContext ChannelMediaPlayerContext { get; set; } 

        public bool HasAssociatedPlayer
        {
            get { return (m_Player != null); }
        }

        /// <summary>
        /// Set only through UpdateAssociatedRecorder and raises the notification only on a real
        /// change; while it is true, the Source setter ignores every new value.
        /// </summary>
        public bool HasAssociatedRecorder
        {
            get { return m_HasAssociatedRecorder; }
            private set
            {
                if (m_HasAssociatedRecorder != value)
                {
                    m_HasAssociatedRecorder = value;
                    OnPropertyChanged("HasAssociatedRecorder");
                }
            }
        }        

        /// <summary>
        /// The getter returns the channel that was last requested, which can differ from the
        /// channel the player is actually tuned to (see CurrentSource).
        /// </summary>
        public override object Source
        {
            get
            {
                return m_Channel;
            }
            set
            {
                // A value that is not an IChannelBase becomes null, which is handled as a request
                // to show no source.
                var channel = value as IChannelBase;

                if (this.HasAssociatedRecorder)
                {
                    PTrace.DW("set Source {0} ignored. Player has associated recorder.", (null != channel) ? channel.DisplayName : "none");
                    return;
                }

                // The will-change notification is raised even when the request turns out to be a
                // duplicate below and is ignored.
                OnPropertyWillChange("Source");

                lock (this)
                {
                    // The same channel is only ignored while the player reports a current channel;
                    // with no player, or an untuned one, re-setting the same channel retunes it.
                    if ((m_Channel == channel) && (CurrentSource != null))
                    {
                        PTrace.DW("set Source ignored. {0} already set!", (null != channel) ? channel.DisplayName : "none");
                        return;
                    }

                    // Tuning starts under the lock, but m_Channel is stored and the change
                    // notifications are raised afterwards by InternalSetSource.
                    InternalSetSourcePending(channel);
                }

                // m_Channel is updated even if InternalSetSourcePending returned early, for
                // example inside the 10-second window. OnPlayerChannelChanged later sees that
                // m_ChannelPending differs from m_Channel and re-dispatches the pending step to
                // catch up.
                InternalSetSource(channel);
            }
        }

        /// <summary>
        /// Starts tuning newChannel unless one of these holds: a pending switch is younger than 10
        /// seconds, the player already shows the same device channel id, the player shows the same
        /// virtual channel by name, or newChannel is null. Example: a switch at t=0 makes a request
        /// at t=4 return immediately, while a request at t=12 clears the stale pending channel and
        /// proceeds.
        /// </summary>
        private void InternalSetSourcePending(IChannelBase newChannel)
        {
            if (m_ChannelPending != null)
            {
                TimeSpan span = DateTime.Now - m_ChannelPendingSet;
                if (span.TotalSeconds < 10)
                    // Return if we started an operation within the last 10 seconds.
                    return;

                m_ChannelPending = null;
            }

            // The timestamp is only read while m_ChannelPending is non-null, and that field is
            // only assigned further down after this point, so the skip returns below do not shift
            // an active window.
            m_ChannelPendingSet = DateTime.Now;

            var currentDeviceChannel = CurrentSource as IDeviceChannel;
            if (currentDeviceChannel != null)
            {
                // Matched by device channel Id rather than by reference, so a different instance
                // of the same device channel is also skipped.
                if ((newChannel as IDeviceChannel) != null && ((IDeviceChannel)newChannel).Id == currentDeviceChannel.Id)
                {
                    PTrace.DW("skip set source {0} : already set", newChannel.DisplayName);
                    return;
                }

                // For a virtual Channel, the normalized name of the tuned device channel is
                // compared with the channel's Name to detect the same station on the same
                // hardware.
                if ((newChannel as Channel) != null)
                {
                    string currentChannelName = ChannelHelper.GetNormalizedName(currentDeviceChannel);
                    if (currentChannelName == ((Channel)newChannel).Name)
                    {
                        PTrace.DW("skip set source {0} : is same virtual channel", newChannel.DisplayName);
                        return;
                    }
                }
            }

            // A null request only logs; the player keeps running, and InternalSetSource afterwards
            // sets m_Channel to null.
            if (newChannel == null)
            {
                PTrace.DW("set Source to NONE - current={0}", (null != (CurrentSource as IChannelBase)) ? (CurrentSource as IChannelBase).DisplayName : "none");
                return;
            }
            else
            {
                PTrace.D1("set Source to {0} - current={1}", newChannel.DisplayName, (null != (CurrentSource as IChannelBase)) ? (CurrentSource as IChannelBase).DisplayName : "none");
            }

            // Marks a player switch in progress for the handlers that check m_IsBusy; the early
            // returns above leave the flag as it was.
            m_IsBusy = true;

            // Cleared before the switch; the setter is only called when a value is present.
            if (CurrentTextInformation != null)
                CurrentTextInformation = null;

            // The channel is marked pending only when a player exists after the switch. It is
            // cleared again by OnPlayerChannelChanged, SetSourceFromExternDispatched or
            // DisposePvrPlayer.
            if (InternalSetPvrSource(newChannel))
            {
                m_ChannelPending = newChannel;
            }

            m_IsBusy = false;
        }

        /// <summary>
        /// Stores the requested channel under the lock and raises the three notifications outside
        /// it, so handlers do not run while the lock is held.
        /// </summary>
        private void InternalSetSource(IChannelBase newChannel)
        {
            lock (this)
            {
                m_Channel = newChannel;
            }
           
            OnPropertyChanged("Source");
            OnPropertyChanged("SourceDisplayName");
            OnPropertyChanged("DeviceChannelInfo");
        }

        /// <returns>true on success</returns>
        private bool InternalSetPvrSource(IChannelBase newChannel)
        {
            // When the request maps to no device channels, false is returned and the existing
            // player is left untouched.
            IList<IChannelBase> newChannels = InternalFindChannels(newChannel);
            if (newChannels.Count == 0)
            {
                return false;
            }

            // Captured before the old player can be disposed, so a new player is started only if
            // the previous one was running.
            bool playerRunning = (this.WorkState == WorkState.Run);

            if (m_Player != null)
            {            
                // Run setSource on current Player
                if (SetOnCurrentPlayer(newChannels) == false)
                {
                    // The current player can tune none of the candidates, so it is replaced rather
                    // than kept on the old channel.
                    DisposePvrPlayer();                    
                }
            }

            if (m_Player == null)
            {
                // Not set, so we have to create a new Player and start (Onair) 
                AllocPvrPlayer(newChannels);

                if (m_Player != null)
                {
                    if (playerRunning)
                    {
                        // The ShareMode of the old player is no longer ExclusiveDevice if link to a recorder.
                        // In this case we need to re-run the player because the player need to share the device.
                        // Without restart "m_Player.Run" will hang in the worker method until the associated
                        // recorder is stopped.
                        
                        PTrace.D1("Player.ReRun ({0:x})", AxHost.Handle);
                        // OnPlayerRunCompleted receives the completion of this asynchronous run.
                        m_Player.Run(OnPlayerRunCompleted);
                    }
                }
            }            

            // True whenever a player exists, whether it was retuned or newly allocated.
            return (m_Player != null);
        }

        /// <summary>
        /// Maps a virtual IChannel to its device channels through the channel mapper and wraps any
        /// other channel in a one-item list. Only an IChannel with no mapped device channels
        /// reaches the fallback, because the other branch always adds one item.
        /// </summary>
        private IList<IChannelBase> InternalFindChannels(IChannelBase newChannel)
        {            
            IList<IChannelBase> newChannels;
            var channel = newChannel as IChannel;

            if (channel != null)
                newChannels = Configuration.ChannelMapper.Channel2DeviceChannels(channel);
            else // assume a IDeviceChannel
            {
                newChannels = new List<IChannelBase>(); // result
                newChannels.Add(newChannel);
            }

            // Use an available device channel for the current channel
            if (newChannels.Count == 0)
            {
                // check current list for same TV3 channel with available hard ware
                var currenChannelList = this.ChannelMediaPlayerContext.CurrentChannelList;
                if (currenChannelList != null)
                {
                    // The search starts at index 0, so the first channel in the current list that
                    // has available hardware is used instead of the requested one.
                    int nextIndex = ChannelHelper.FindNextAvailableChannelIndex(currenChannelList, 0);
                    if (nextIndex >= 0)
                    {
                        newChannels = Configuration.ChannelMapper.Channel2DeviceChannels(currenChannelList[nextIndex] as IChannel);
                        if (newChannels.Count != 0)
                            return newChannels;
                    }
                }

                // The error dialog is raised through Dispatch so that it is shown on the UI thread
                // even when the request came from a worker thread.
                Dispatch(new EventHandlerT<string>(ShowErrorMessage), "Error.Channels.NoHardware");

                // Maps the requested channel again and returns that result, which can still be
                // empty; InternalSetPvrSource then returns false.
                newChannels = Configuration.ChannelMapper.Channel2DeviceChannels(newChannel as IChannel);
            }

            return newChannels;
        }

        /// Returns true if at least one channel can be tuned on the current player
        /// Returns false if no compatible channel can be tuned on the player / no player exist
        private bool SetOnCurrentPlayer(IList<IChannelBase> channels)
        {
            foreach (IChannelBase c in channels)
            {
                IDeviceChannel d = c as IDeviceChannel;

                if (d != null)
                {
                    if (((m_Player.Capabilities & WELTETIX.TV.PvrManager.PvrManagerCapabilities.CanSetChannel) != 0) &&
                        m_Player.CanSetChannel(d))
                    {
                        IDeviceChannel currentChannel = m_Player.CurrentChannel as IDeviceChannel;

                        // Reference comparison: when the player already holds this very instance,
                        // no SetChannel call is made, but the method still reports success.
                        if (d != currentChannel)
                        {
                            m_Player.SetChannel(d, null);
                        }

                        return true;
                    }
                    else 
                    {
                        PTrace.DW("SetChannel: {0} skipped - not allowed.", d.DisplayName);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The channel the player itself reports, as opposed to the requested Source; null without
        /// a player.
        /// </summary>
        public override object CurrentSource
        {
            get 
            {
                if (m_Player == null)
                    return null;

                return m_Player.CurrentChannel;
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                // A newly assigned video view is bound to this player window, gets its update
                // timer enabled and takes the renderer mode from the application settings.
                case "VideoView":
                    if (this.VideoView != null)
                    {
                        this.VideoView.PlayerVideoWindow = this as IPvrVideoWindow;
                        this.VideoView.EnableUpdateTimer = true;
                        this.VideoView.VideoRendererMode = TvApp.App.Current.SettingsBag.VideoRendererMode;
                    }
                    break;
            }
        }    

        public void OnPlayerRunCompleted(object sender, object result)
        {
            WELTETIX.TV.PvrManager.Result PvrResult = (WELTETIX.TV.PvrManager.Result)result;
        }
        /// <summary>
        /// A channel type that does not fit the context (for example a radio channel in a TV
        /// context) disposes the player on a thread-pool thread through BeginInvoke, not inside the
        /// player's own event.
        /// </summary>
        private void OnPlayerChannelChangeBegin(WELTETIX.TV.PvrManager.IPvrChannelObj t1, IChannelBase channelBase)
        {
            if ((channelBase != null) && !IsChannelTypeAllowed(channelBase.ChannelType))
            {
                PTrace.D1("OnPlayerChannelChangeBegin got wrong ChannelType -> DisposePvrPlayer !");
                new WELTETIX.Misc.Util.EventHandlerT(DisposePvrPlayer).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Reconciles the channel the player reports with the pending and the requested channel.
        /// Only a confirmed match of both leads to a property sync; every case raises the four
        /// current-information notifications.
        /// </summary>
        private void OnPlayerChannelChanged(WELTETIX.TV.PvrManager.IPvrChannelObj sender, IChannelBase channelBase)
        {
            if ((channelBase != null) && !IsChannelTypeAllowed(channelBase.ChannelType))
            {
                PTrace.DERR("OnPlayerChannelChanged got wrong ChannelType -> ignored !");
                return;
            }

            bool syncProperties = true;

            lock (this)
            {
                // With nothing pending, the change was not started here, so the reported channel
                // is adopted as the new Source on the UI thread.
                if (m_ChannelPending == null)
                {
                    // Poll on Player happend -> use from device           
                    if (channelBase != null)
                    {
                        Dispatch(new EventHandlerT<IChannelBase>(SetSourceFromExternDispatched), channelBase);
                    }

                    syncProperties = false;
                }
                else if ((channelBase != null) && String.Compare(ChannelHelper.GetNormalizedName(channelBase.DisplayName),
                                                                 ChannelHelper.GetNormalizedName(m_ChannelPending.DisplayName),
                                                                 true) != 0)
                {
                    // A pending switch was outrun by a different channel (normalized names
                    // compared case-insensitively), so the reported channel is adopted instead.
                    Dispatch(new EventHandlerT<IChannelBase>(SetSourceFromExternDispatched), channelBase);

                    syncProperties = false;
                }
                else if (m_ChannelPending != m_Channel)
                {
                    m_ChannelPending = null;

                    Dispatch(new EventHandlerT<IChannelBase>(InternalSetSourcePending), m_Channel);

                    syncProperties = false;
                }
                else
                {
                    // The pending channel arrived and is still the requested one, so the switch is
                    // complete.
                    m_ChannelPending = null;
                }
            }

            if (syncProperties)
            {
                // Dispatched with reason "SetChannel", which the base SyncPlayerProperties here
                // does not act on.
                Dispatch(new EventHandlerT<WELTETIX.TV.PvrManager.IPlayer, string>(SyncPlayerProperties), m_Player, "SetChannel");
            }

            OnPropertyChanged("CurrentSource");
            OnPropertyChanged("CurrentVideoInformation");
            OnPropertyChanged("CurrentAudioInformation");
            OnPropertyChanged("CurrentTextInformation");
        }

        /// <summary>
        /// If this player loses acquisition, it is disposed asynchronously and the base call is
        /// skipped. If there is no player but a channel is wanted, a device that is now unacquired
        /// and shared triggers ReallocatePlayer(3), and any other change cancels a pending
        /// reallocation. Changes on recorders refresh HasAssociatedRecorder.
        /// </summary>
        protected override void OnAcquisitionStateChanged(WELTETIX.TV.PvrManager.IPvrMgrObj obj, WELTETIX.TV.PvrManager.AcquisitionReason reason)
        {
            if (Object.ReferenceEquals(m_Player, obj))
            {
                if ((obj.Capabilities & WELTETIX.TV.PvrManager.PvrManagerCapabilities.IsAcquired) == 0)
                {
                    // Player is no longer acquired, usually an external device uses or aquired this device.
                    // Dispose the player.
                    new EventHandlerT(DisposePvrPlayer).BeginInvoke(null, null);
                }
                return;
            }
            else if (!m_IsBusy && (m_Player == null) && (m_Channel != null))
            {
                // Not current player
                if (!obj.IsAcquired && (obj.Capabilities & WELTETIX.TV.PvrManager.PvrManagerCapabilities.IsShared) != 0)
                {
                    ReallocatePlayer(3);
                }
                else
                {
                    CancelReallocatePlayer(false);
                }
            }
            else if (obj is WELTETIX.TV.PvrManager.IRecorder)
            {
                this.UpdateAssociatedRecorder();
            }

            base.OnAcquisitionStateChanged(obj, reason);
        }

        /// <summary>
        /// Only Set actions are handled: when a saved input config matches the player's device and
        /// input names, the picture and audio settings are re-applied once.
        /// </summary>
        protected override void OnInputConfigChanged(object sender, DataChangedEventArgs e)
        {
            base.OnInputConfigChanged(sender, e);

            if (m_Player != null && m_Player.AnalogInput != null)
            {
                switch (e.Action)
                {
                    case DataChangedAction.Set:
                        foreach (IInputConfig item in e.NewItems)
                        {
                            if (    item.PvrSourceName == m_Player.DeviceName
                                 && item.PvrInputName == m_Player.InputName )
                            {
                                SyncPlayerProperties(m_Player, "SetInputConfig");
                                break;
                            }
                        }                        
                        break;
                }
            }
        }        

        /// <summary>
        /// On resume from standby the player is rebuilt off the event thread.
        /// </summary>
        protected override void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume: // restart
                    new EventHandlerT(RestartAssociatedPlayer).BeginInvoke(null, null);
                    break;
            }

            base.OnPowerModeChanged(sender, e);
        }

        /// <summary>
        /// Disposes the player and reallocates it only if no switch is in progress and a channel
        /// was requested; a null m_Channel leaves the view without a player.
        /// </summary>
        private void RestartAssociatedPlayer()
        {
            DisposePvrPlayer();

            if (!m_IsBusy && (m_Player == null) && (m_Channel != null))
            {
                ReallocatePlayer(3);
            }
        }

        private void UpdateAssociatedRecorder()
        {
            var manager = this.Configuration.PvrManager;
            this.HasAssociatedRecorder = (PlayerHelper.GetAssociatedRecorder(manager, m_Player) != null);
        }

        /// <summary>
        /// The tuner is released when there is no player, or when the antenna of the tuned device
        /// channel is removed or changed. A player whose channel is not a device channel, or has no
        /// antenna config, is left alone. Example: player on antenna Id 5 and a Set event with Ids
        /// 3 and 5 leads to release.
        /// </summary>
        protected override void OnAntennaConfigChanged(object sender, DataChangedEventArgs e)
        {
            base.OnAntennaConfigChanged(sender, e);

            if (m_IsBusy)
                return;

            bool releaseTuner = (m_Player == null);

            if (!releaseTuner)
            {
                IDeviceChannel currentChannel = m_Player.CurrentChannel as IDeviceChannel;

                if (currentChannel == null)
                    return;

                IAntennaConfig antenna = currentChannel.AntennaConfig;

                if (antenna == null)
                    return;

                if (e.Action == DataChangedAction.Remove)
                {
                    // For Remove the old items are tested against the antenna Id directly, while
                    // Set compares each new item's Id.
                    releaseTuner = e.OldItems.Contains(antenna.Id);
                }
                else if (e.Action == DataChangedAction.Set)
                {
                    int antennaId = antenna.Id;

                    foreach (IAntennaConfig item in e.NewItems)
                    {
                        if (item.Id == antennaId)
                        {
                            releaseTuner = true;
                            break;
                        }
                    }
                }
            }

            // Disposal runs on another thread while the reallocation request is issued right away.
            if (releaseTuner)
            {
                // This must be done asynchronously - the AxHost may be destroied before
                // all code is performed (means: after enter destroy code)
                new EventHandlerT(DisposePvrPlayer).BeginInvoke(null, null);

                // replace the player
                this.ReallocatePlayer(0);
            }
        }

        /// <summary>
        /// Only Set events are compared, matching each changed device config Id against the
        /// DeviceConfigId of the tuned channel's antenna; with an existing player, a Remove event
        /// does not release the tuner.
        /// </summary>
        protected override void OnDevicesChanged(object sender, DataChangedEventArgs e)
        {
            base.OnDevicesChanged(sender, e);

            if (m_IsBusy)
                return;

            bool releaseTuner = (m_Player == null);

            if (!releaseTuner)
            {
                if (e.Action == DataChangedAction.Set)
                {
                    IDeviceChannel currentChannel = m_Player.CurrentChannel as IDeviceChannel;

                    if (currentChannel != null)
                    {
                        IAntennaConfig antenna = currentChannel.AntennaConfig;

                        if (antenna != null)
                        {
                            int deviceId = antenna.DeviceConfigId;

                            foreach (IDeviceConfig item in e.NewItems)
                            {
                                if (item.Id == deviceId)
                                {
                                    releaseTuner = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (releaseTuner)
            {
                // This must be done asynchronously - the AxHost may be destroied before
                // all code is performed (means: after enter destroy code)
                new EventHandlerT(DisposePvrPlayer).BeginInvoke(null, null);

                // replace the player
                this.ReallocatePlayer(0);
            }
        }

        /// <summary>
        /// The renderer mode is applied to a player only at allocation (SyncPlayerProperties with
        /// "SetSource"), so a change rebuilds the player unless a switch is in progress.
        /// </summary>
        protected override void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnSettingsPropertyChanged(sender, e);

            if (m_IsBusy)
                return;

            if (e.PropertyName == "VideoRendererMode")
            {
                // This must be done asynchronously - the AxHost may be destroied before
                // all code is performed (means: after enter destroy code)
                new EventHandlerT(DisposePvrPlayer).BeginInvoke(null, null);

                // replace the player
                this.ReallocatePlayer(0);
            }
        }

        /// <summary>
        /// Any feature change replaces the player unless a switch or teardown is in progress.
        /// </summary>
        protected override void OnFeaturesChanged(object sender, EventArgs e)
        {
            base.OnFeaturesChanged(sender, e);

            if (m_IsBusy)
                return;

            bool releaseTuner = (m_Player == null);
            releaseTuner = true;

            if (releaseTuner)
            {
                // This must be done asynchronously - the AxHost may be destroied before
                // all code is performed (means: after enter destroy code)
                new EventHandlerT(DisposePvrPlayer).BeginInvoke(null, null);

                // replace the player
                this.ReallocatePlayer(0);
            }
        }

        /// <summary>
        /// Queues the message; only the caller that finds the queue empty drains it, showing one
        /// modal box at a time. Example: while A is shown, B arrives, the count becomes 2 and that
        /// caller returns; after A is closed, the loop shows B. The lock is not held while a box is
        /// open.
        /// </summary>
        protected virtual void ShowErrorMessage(string errorMessage)
        {
            string e;
            lock (m_ErrorMessageList)
            {
                m_ErrorMessageList.Add(errorMessage);
                if (m_ErrorMessageList.Count > 1)
                    return;
            }

            while (true)
            {
                lock (m_ErrorMessageList)
                {
                    if (m_ErrorMessageList.Count == 0)
                        break;

                    e = m_ErrorMessageList[0];
                    m_ErrorMessageList.RemoveAt(0);
                }

                WELTETIX.WPFCore.MessageBox.Show(WELTETIX.WPFCore.ControlHelper.GetWindowForFocusedElement(), WELTETIX.Translation.Translator.Global.Localize(e), WELTETIX.Translation.Translator.Global.Localize("Error.Channels.Caption"));
            }
        }

        /// <summary>
        /// TV and TVTuner types require a TV context and Radio requires a radio context; any other
        /// type is rejected once a context is set.
        /// </summary>
        private bool IsChannelTypeAllowed(WELTETIX.TV.Channels.ChannelType channelType)
        {
            if(this.ChannelMediaPlayerContext != null)
            {
                switch (channelType)
                {
                    case WELTETIX.TV.Channels.ChannelType.TV:
                    case WELTETIX.TV.Channels.ChannelType.TVTuner:
                        return (this.ChannelMediaPlayerContext.MediaPlayerContextType == MediaPlayerContextType.Tv);
                    case WELTETIX.TV.Channels.ChannelType.Radio:
                        return (this.ChannelMediaPlayerContext.MediaPlayerContextType == MediaPlayerContextType.Radio);
                    default:
                        return false;
                }
            }

            // TvContextType not set or undefined, can not check - returning allowed
            return true;
        }

        #endregion

        #region - protected
        /// <summary>
        /// Its Control is handed to each newly allocated player as its PvrControl.
        /// </summary>
        public virtual NativeAxHost AxHost { get; set; }        

        #region - Player -

        /// <summary>
        /// Takes the player out of m_Player under the lock, so when several asynchronous calls
        /// race, only one of them stops and disposes it. The pending channel is cleared and the
        /// player and recorder flags are refreshed even when there was no player.
        /// </summary>
        public virtual void DisposePvrPlayer()
        {
            WELTETIX.TV.PvrManager.IPlayer localPlayer = null;

            lock (this)
            {
                localPlayer = m_Player;
                m_Player = null;
            }

            if (localPlayer != null)
            {
                if (base.VideoView != null)
                {
                    base.VideoView.EnableUpdateTimer = false;
                }

                if (localPlayer.IsAcquired)
                {
                    // Blocks until the stop has completed before the control reference is dropped
                    // and the device released.
                    localPlayer.Stop(null).AsyncWaitHandle.WaitOne();

                    // Release ref to m_PvrControl
                    localPlayer.PvrControl = null;
                }
                
                // Handlers are detached before Release and Dispose so that later events from this
                // player do not reach this object.
                localPlayer.ChannelChangeBegin -= OnPlayerChannelChangeBegin;
                localPlayer.ChannelChangeEnd -= OnPlayerChannelChanged;
                localPlayer.StateChanged -= OnPlayerStateChanged;

                if (localPlayer.IsAcquired)
                {
                    localPlayer.Release();
                }
                    
                localPlayer.Dispose();
                localPlayer = null;
            }

            m_ChannelPending = null;

            this.OnPropertyChanged("HasAssociatedPlayer");
            this.UpdateAssociatedRecorder();
        }

        // A player for one of the channels (PlayerHelper of WELTETIX.TV.Assistant), tuned and joined to this view's events and control
        private void AllocPvrPlayer(IList<IChannelBase> channels)
        {
            // When no player can be allocated for any candidate, m_Player stays as it was, which
            // is null in both callers.
            var player = PlayerHelper.AllocPvrPlayer(Configuration.PvrManager, channels, PlayerAllocFlags.DefaultApp);
            if (player == null)
                return;
            player.ChannelChangeBegin += OnPlayerChannelChangeBegin;
            player.ChannelChangeEnd += OnPlayerChannelChanged;
            player.StateChanged += OnPlayerStateChanged;
            // The control is attached before the player is published in m_Player.
            if (AxHost != null)
                player.PvrControl = AxHost.Control as Interop.TaldeVel.IPvrControl3;
            lock (this)
            {
                m_Player = player;
            }
            // Renderer and input settings are synced first, then the player is tuned to the first
            // channel it accepts.
            SyncPlayerProperties(player, "SetSource");
            SetOnCurrentPlayer(channels);
            OnPropertyChanged("HasAssociatedPlayer");
            UpdateAssociatedRecorder();
        }

        private void OnPlayerStateChanged(WELTETIX.TV.PvrManager.IPvrMgrObj player)
        {
            OnPropertyChanged("WorkState");
        }

        /// <summary>
        /// Acts only for the reasons "SetSource" and "SetInputConfig"; any other reason, such as
        /// "SetChannel", makes no change here.
        /// </summary>
        protected virtual void SyncPlayerProperties(WELTETIX.TV.PvrManager.IPlayer player, string reason)
        {
            if ((reason == "SetSource") || (reason == "SetInputConfig"))
            {
                // sync mixer/video renderer
                player.VideoRendererMode = TvApp.App.Current.SettingsBag.VideoRendererMode;

                // sync AnalogInput (reason: picture color setting)
                WELTETIX.TV.PvrManager.IAnalogInput analogInput = player.AnalogInput;

                if (analogInput == null)
                {
                    // do nothing if we have no analog input
                    return;
                }

                InputConfigFilter filter = new InputConfigFilter();
                filter.Operand = FilterOperand.AND;
                filter.PvrSourceName = player.DeviceName;
                filter.PvrInputName = player.InputName;
                List<IInputConfig> inputConfigs = new List<IInputConfig>();
                // The filter requires both device and input names to match; if several configs
                // match, the first one is used.
                Configuration.InputConfigManager.Get(inputConfigs, typeof(InputConfig), filter);

                if (inputConfigs.Count == 0)
                {
                    // no config for this input - done!
                    return;
                }

                IInputConfig inputConfig = inputConfigs[0];

                // An exception from any setter ends the update without propagating, so the
                // settings after the failing one are not applied.
                try
                {
                    player.AnalogInput.Brightness = inputConfig.Brightness;
                    player.AnalogInput.Contrast = inputConfig.Contrast;
                    player.AnalogInput.Hue = inputConfig.Hue;
                    player.AnalogInput.Saturation = inputConfig.Saturation;
                    // AudioInput will call the OnPropertyChanged, so we have to set the AudioLevel later!
                    player.AnalogInput.AudioInput = inputConfig.AudioInput;
                    player.AnalogInput.AudioLevel = inputConfig.AudioLevel;
                }
                catch (Exception)
                {
                }                
            }
        }

        /// <summary>
        /// Turns a device or input channel reported by the player into the matching virtual
        /// channel, preferring the instance from the current channel list by Id. It stores that
        /// channel as Source and clears the pending channel when both name the same virtual
        /// channel.
        /// </summary>
        protected virtual void SetSourceFromExternDispatched(IChannelBase channel)
        {
            // replace IDeviceChannel->IChannel!
            IChannelBase result;
            if (channel is IInputChannel)
            {
                result = InputHelper.InputChannel2Channel(App.Current.TvContext.Configuration.InputConfigManager, channel);
            }
            else
            {
                result = ChannelHelper.DeviceChannel2Channel(TvApp.App.Current.TvContext.ChannelManager, channel, typeof(Channel));
                // A device channel with no virtual counterpart is ignored and Source stays
                // unchanged.
                if (result == null)
                    return;

                // replace virtual channel instance if add and optain fails
                if (this.ChannelMediaPlayerContext != null)
                {
                    var currenChannelList = this.ChannelMediaPlayerContext.CurrentChannelList;
                    if (currenChannelList != null)
                    {
                        int index = currenChannelList.IndexOf(result.Id);
                        if (index >= 0)
                            result = currenChannelList[index];
                    }
                }
            }

            InternalSetSource(result);

            if (m_ChannelPending != null)
            {
                if (ChannelHelper.IsSameVirtualChannel(m_Channel, m_ChannelPending))
                    m_ChannelPending = null;
            }
        }

        /// <summary>
        /// Marshals the call to the application dispatcher when on another thread; on the UI thread
        /// the delegate runs synchronously and immediately.
        /// </summary>
        protected void Dispatch(System.Delegate method, params object[] args)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;

            if (!dispatcher.CheckAccess())
            {
                ControlHelper.DispatchForV30(dispatcher, System.Windows.Threading.DispatcherPriority.Normal, method, args);
            }
            else
            {
                method.DynamicInvoke(args);
            }
        }

        /// <summary>
        /// Re-tunes to the last requested channel before starting, so the new player comes up on
        /// m_Channel.
        /// </summary>
        protected override void OnReallocatePlayer()
        {
            PTrace.D1("OnReallocatePlayer() - start player with channel={0}", m_Channel);

            InternalSetSourcePending(m_Channel);

            // Start
            this.Run();
        }

        #endregion

        #endregion

        #region - members

        // PvrManager
        private WELTETIX.TV.PvrManager.IPlayer m_Player = null;
        /// <summary>
        /// Also used as the lock object for the queue in ShowErrorMessage.
        /// </summary>
        private List<string> m_ErrorMessageList = new List<string>();

        private IChannelBase m_Channel = null;

        /// <summary>
        /// Channel handed to the player and not yet confirmed by ChannelChangeEnd; while set, a new
        /// switch is held off for 10 seconds.
        /// </summary>
        private IChannelBase m_ChannelPending = null;
        /// <summary>
        /// When the current pending switch started, in local time.
        /// </summary>
        private DateTime m_ChannelPendingSet;

        /// <summary>
        /// True during a switch or teardown; configuration, settings and acquisition handlers
        /// return or skip reallocation while it is set.
        /// </summary>
        private bool m_IsBusy = false;
        private bool m_HasAssociatedRecorder = false;
        #endregion


    }


    #endregion
}
