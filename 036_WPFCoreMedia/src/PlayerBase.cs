/*
 * Base class for players that implement IMediaPlayer. It carries dispatcher affinity, the two-way
 * link to an IVideoView, capability and work-state properties that raise PropertyChanged, and mute
 * and volume kept in step with the shared MediaPlayerAudioController. Most media members are
 * virtual placeholders that return defaults, ignore writes or throw NotSupportedException for
 * subclasses to replace. ReallocatePlayer arms a one-shot DispatcherTimer whose tick calls
 * OnReallocatePlayer, which a subclass must override. Run marks this player as the controller's
 * active player and Stop clears it, and only the active player writes its audio state back to the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.ActiveX;
using WELTETIX.Misc.Windows;
using WELTETIX.QUASL;

namespace WELTETIX.WPFCoreMedia
{
    /// <summary>
    /// DispatcherObject ties the instance to the thread that created it; the reallocation methods
    /// use that dispatcher to get back onto this thread.
    /// </summary>
    public class PlayerBase : DispatcherObject, IMediaPlayer, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Created lazily by ReallocatePlayer and reused across calls until
        /// CancelReallocatePlayer(true) drops it.
        /// </summary>
        private DispatcherTimer m_PlayerUpdateTimer;

        private IVideoView m_VideoView = null;
        public IVideoView VideoView 
        {
            get
            {
                return m_VideoView;
            }
            set
            {
                // The old view's back-reference is cleared before the field changes, and the new
                // view is pointed at this player after. A view is therefore linked to at most one
                // player through this setter.
                if (m_VideoView != value)
                {
                    if (m_VideoView != null)
                    {
                        m_VideoView.MediaPlayer = null;
                    }

                    OnPropertyWillChange("VideoView");
                    m_VideoView = value;
                    if (m_VideoView != null)
                    {
                        m_VideoView.MediaPlayer = this;
                    }
                    OnPropertyChanged("VideoView");
                }
            }
        }

        public virtual object Source
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        
        public virtual object CurrentSource
        {
            get
            {
                return null;
            }
        }

        private WorkState m_WorkState;
        public virtual WorkState WorkState
        {
            get
            {
                return m_WorkState;
            }
            // Only subclasses change the state; PropertyChanged fires only on a real change.
            protected set
            {
                if (m_WorkState != value)
                {
                    m_WorkState = value;
                    OnPropertyChanged("WorkState");
                }
            }
        }

        public virtual bool IsTimeshift
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public virtual long CurrentPosition
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        
        public virtual long MinPosition
        {
            get
            {
                return 0;
            }
            protected set
            {
            }
        }

        public virtual long MaxPosition
        {
            get
            {
                return 0;
            }
            protected set
            {
            }
        }

        /// <summary>
        /// Makes this player the controller's active one and adopts the controller's shared mute
        /// and volume. The fields are set directly, so no PropertyChanged is raised and nothing is
        /// written back. UpdateAudioProperties then applies the values to the subclass's playback.
        /// </summary>
        public virtual void OnActivate()
        {
            MediaPlayerAudioController controller = MediaPlayerAudioController.Global;
            controller.OnActivate(this);
            m_IsMuted = controller.IsMuted;
            m_Volume = controller.Volume;
            UpdateAudioProperties();
        }

        private bool m_IsMuted = false;
        public bool IsMuted
        {
            get
            {
                return m_IsMuted;
            }
            set
            {
                if (m_IsMuted != value)
                {
                    m_IsMuted = value;
                    UpdateAudioProperties();

                    OnPropertyChanged("IsMuted");
                }

                // This runs even when the value did not change, so the active player's mute state
                // is always pushed to the shared controller.
                MediaPlayerAudioController controller = MediaPlayerAudioController.Global;
            
                if ( controller.IsActive(this) )
                {
                    controller.IsMuted = m_IsMuted;
                }
            }
        }

        private double m_Volume = 0.5;
        public double Volume
        {
            get
            {
                return m_Volume;
            }
            set
            {
                // Values outside 0 to 1 throw before any state changes.
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException("Volume [0..1]");
                }

                if (m_Volume != value)
                {
                    m_Volume = value;
                    // Changing the volume unmutes through the IsMuted setter. Example: muted at
                    // 0.5, set to 0.7, then IsMuted becomes false, UpdateAudioProperties runs
                    // twice, and an active player sends 0.7 and false to the controller. Setting
                    // the same 0.5 while muted leaves it muted.
                    IsMuted = false;
                    UpdateAudioProperties();

                    OnPropertyChanged("Volume");
                }
                
                MediaPlayerAudioController controller = MediaPlayerAudioController.Global;
                if ( controller.IsActive(this) )
                {
                    controller.Volume = m_Volume;
                    controller.IsMuted = m_IsMuted;
                }
            }
        }
        
        /// <summary>
        /// Hook for subclasses to apply m_Volume and m_IsMuted to the real playback; the base does
        /// nothing.
        /// </summary>
        protected virtual void UpdateAudioProperties()
        {
        }
        
        private PlayerCapabilities m_CurrentCapabilities = 0;
        public virtual PlayerCapabilities CurrentCapabilities
        {
            get
            {
                return m_CurrentCapabilities;
            }
            protected set
            {
                if (m_CurrentCapabilities != value)
                {
                    m_CurrentCapabilities = value;
                    OnPropertyChanged("CurrentCapabilities");
                }
            }
        }
        
        public virtual IList<IVideoInformation> VideoInformations
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public virtual IVideoInformation CurrentVideoInformation
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public virtual IList<IAudioInformation> AudioInformations
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public virtual IAudioInformation CurrentAudioInformation
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public virtual IList<ITextInformation> TextInformations
        {
            get 
            {
                throw new NotSupportedException();
            }
        }

        public virtual ITextInformation CurrentTextInformation
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        private PlayerCapabilities m_GeneralCapabilities = 0;
        public virtual PlayerCapabilities GeneralCapabilities
        {
            get
            {
                return m_GeneralCapabilities;
            }
            protected set
            {
                if (m_GeneralCapabilities != value)
                {
                    m_GeneralCapabilities = value;
                    OnPropertyChanged("GeneralCapabilities");
                }
            }
        }

        /// <summary>
        /// Returns early if already running, so the active audio player is only switched when the
        /// state is not RUNNING.
        /// </summary>
        public virtual void Run()
        {
            if (WorkState == WorkState.RUNNING)
            {
                return;
            }

            OnActivate();
        }

        public virtual void Pause()
        {
        }

        public virtual void Stop()
        {
            if (WorkState == WorkState.STOPPED)
            {
                return;
            }

            // Passing null clears the controller's active player, so this player stops writing to
            // the shared audio state.
            MediaPlayerAudioController controller = MediaPlayerAudioController.Global;
            controller.OnActivate(null);
        }

        public virtual void SetPosition(long offset, SeekType type)
        {
        }

        public void ReallocatePlayer(int secondsInterval)
        {
            // Off the dispatcher thread the call is queued with BeginInvoke and returns at once;
            // the timer is armed later on the owning thread.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new EventHandlerT<int>(ReallocatePlayer), secondsInterval);
                return;
            }

            // Any pending reallocation is stopped first, so only the latest request fires.
            // Example: calling ReallocatePlayer(5) and then ReallocatePlayer(10) two seconds later
            // fires once, 10 seconds after the second call.
            CancelReallocatePlayer(false);

            if (m_PlayerUpdateTimer == null)
            {
                m_PlayerUpdateTimer = new DispatcherTimer();
                m_PlayerUpdateTimer.Tick += OnInternalReallocatePlayer;
            }

            m_PlayerUpdateTimer.Interval = TimeSpan.FromSeconds(secondsInterval);
            m_PlayerUpdateTimer.Start();

            PTrace.D1("ReallocatePlayer triggered in {0} seconds!", secondsInterval);
        }

        public void CancelReallocatePlayer(bool dispose)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new EventHandlerT<bool>(CancelReallocatePlayer), dispose);
                return;
            }

            if (m_PlayerUpdateTimer != null)
            {
                if (m_PlayerUpdateTimer.IsEnabled)
                {
                    m_PlayerUpdateTimer.Stop();

                    PTrace.D1("CancelReallocatePlayer canceled!");
                }

                // Disposing unhooks Tick and drops the timer, so a later ReallocatePlayer builds a
                // fresh one.
                if (dispose)
                {
                    m_PlayerUpdateTimer.Tick -= OnInternalReallocatePlayer;
                    m_PlayerUpdateTimer = null;
                }
            }
        }

        protected void OnInternalReallocatePlayer(object sender, EventArgs e)
        {
            PTrace.D1("OnInternalReallocatePlayer() - start player...");

            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                // DispatcherTimer repeats until stopped; stopping it here makes each
                // ReallocatePlayer fire once.
                timer.Stop();
            }

            OnReallocatePlayer();
        }
        
        /// <summary>
        /// The base throws, so any subclass that uses ReallocatePlayer must override this.
        /// </summary>
        protected virtual void OnReallocatePlayer()
        {
            throw new System.Exception("Need to override this!");
        }
        
        /// <summary>
        /// The settings go to the global controller, so they apply to every player that shares it.
        /// </summary>
        public void Initialize(ISettings settings)
        {
            MediaPlayerAudioController.Global.Initialize(settings);
        }
        
        /// <summary>
        /// The timer is cancelled and released before Dispose(true) detaches the video view.
        /// </summary>
        public virtual void Dispose()
        {
            CancelReallocatePlayer(true);

            Dispose(true);
        }

        ~PlayerBase()
        {
            Dispose(false);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hook called just before a property's value changes; among the members here only
        /// VideoView calls it.
        /// </summary>
        protected virtual void OnPropertyWillChange(string propertyName)
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));                    
            }
        }

        /// <summary>
        /// Assigning null goes through the VideoView setter, which clears the view's back-reference
        /// to this player.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            VideoView = null;
        }
    }
}
