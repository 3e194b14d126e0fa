using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WELTETIX.Misc.Media;
using WELTETIX.WPFCore;

namespace WELTETIX.WPFCoreMedia
{
    /// <summary>
    /// A TransportControl can manipulate playing media, eg. start, stop, pause and jump positions.
    /// </summary>
    public class TransportControlModel : ViewModel
    {
        /// <summary>
        /// The command to toggle between pause and play.
        /// </summary>
        public static RoutedCommand CmdTogglePlayPause = new RoutedCommand();

        /// <summary>
        /// The command to stop the current activity.
        /// </summary>
        public static RoutedCommand CmdStop = new RoutedCommand();

        /// <summary>
        /// The command to begin a seeking action (e.g. user started to move the slider).
        /// </summary>
        public static RoutedCommand CmdBeginSeek = new RoutedCommand();

        /// <summary>
        /// The command to end a seeking action (e.g. user stopped to move the slider).
        /// </summary>
        public static RoutedCommand CmdEndSeek = new RoutedCommand();

        /// <summary>
        /// Jump to the start position (eg. start of timeshift buffer).
        /// </summary>
        public static RoutedCommand CmdJumpToStart = new RoutedCommand();

        /// <summary>
        /// Jump to the end position (eg. live).
        /// </summary>
        public static RoutedCommand CmdJumpToEnd = new RoutedCommand();

        /// <summary>
        /// Step backward.
        /// </summary>
        public static RoutedCommand CmdStepBackward = new RoutedCommand();

        /// <summary>
        /// Step forward.
        /// </summary>
        public static RoutedCommand CmdStepForward = new RoutedCommand();

        /// <summary>
        /// Command for lowering the volume.
        /// </summary>
        public static RoutedCommand CmdVolumeDown = new RoutedCommand();

        /// <summary>
        /// Command for rising the volume.
        /// </summary>
        public static RoutedCommand CmdVolumeUp = new RoutedCommand();

        /// <summary>
        /// Command for muteing the volume.
        /// </summary>
        public static RoutedCommand CmdToggleMute = new RoutedCommand();

        /// <summary>
        /// Command for selecting an audio stream (parameter is of type IAudioInformation).
        /// </summary>
        public static RoutedCommand CmdSetAudio = new RoutedCommand();

        /// <summary>
        /// Command for iterating audio streams.
        /// </summary>
        public static RoutedCommand CmdIterateAudio = new RoutedCommand();

        /// <summary>
        /// Command for selecting an text stream (parameter is of type ITextInformation).
        /// </summary>
        public static RoutedCommand CmdSetSubtitle = new RoutedCommand();

        /// <summary>
        /// Command for iterating text streams.
        /// </summary>
        public static RoutedCommand CmdIterateSubtitle = new RoutedCommand();

        /// <summary>
        /// Constructor.
        /// </summary>
        public TransportControlModel()
        {
            // The timer belongs to the dispatcher of the constructing thread, so ticks and their
            // notifications run on that thread. Field initializers have already set the one-second
            // default interval.
            m_PositionUpdateTimer = new DispatcherTimer();
            m_PositionUpdateTimer.Interval = m_PositionUpdateTimerInterval;
            m_PositionUpdateTimer.Tick += OnPositionTimerTick;

            RegisterCommand(CmdTogglePlayPause, (param) => CanTogglePlayPause, (param) => TogglePlayPause());
            RegisterCommand(CmdStop, (param) => CanStop, (param) => Stop());
            // Seek begin and end have no enable check; both also work without a player.
            RegisterCommand(CmdBeginSeek, (param) => BeginSeek());
            RegisterCommand(CmdEndSeek, (param) => EndSeek());
            RegisterCommand(CmdJumpToStart, (param) => CanJump, (param) => JumpToStart());
            RegisterCommand(CmdJumpToEnd, (param) => CanJump, (param) => JumpToEnd());
            RegisterCommand(CmdStepBackward, (param) => CanJump, (param) => JumpStepBackward());
            RegisterCommand(CmdStepForward, (param) => CanJump, (param) => JumpStepForward());
            RegisterCommand(CmdVolumeDown, (param) => CanChangeVolume, (param) => VolumeDown());
            RegisterCommand(CmdVolumeUp, (param) => CanChangeVolume, (param) => VolumeUp());
            RegisterCommand(CmdToggleMute, (param) => CanChangeVolume, (param) => ToggleMute());
            // A null parameter passes the cast; a parameter of another type throws
            // InvalidCastException.
            RegisterCommand(CmdSetAudio, (param) => CanSetAudio, (param) => SetAudio((IAudioInformation) param));
            RegisterCommand(CmdIterateAudio, (param) => CanIterateAudio, (param) => IterateAudio());
            RegisterCommand(CmdSetSubtitle, (param) => CanSetSubtitle, (param) => SetSubtitle((ITextInformation) param));
            RegisterCommand(CmdIterateSubtitle, (param) => CanIterateSubtitle, (param) => IterateSubtitle());
        }

        /// <summary>
        /// Gets or sets the player.
        /// </summary>
        public IMediaPlayer MediaPlayer
        {
            get { return m_MediaPlayer; }
            set
            {
                // The timer is stopped on every assignment, including the same player. It restarts
                // only when a different non-null player is set, or later through a state or
                // capability notification.
                m_PositionUpdateTimer.Stop();
                if (m_MediaPlayer != value)
                {
                    if (m_MediaPlayer != null)
                    {
                        // Detaching keeps the old player from calling into this model after it is
                        // replaced.
                        m_MediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
                    }
                    m_MediaPlayer = value;
                    if (m_MediaPlayer != null)
                    {
                        m_MediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
                        CheckPositionUpdateTimerStart();
                    }
                    OnPropertyChanged("MediaPlayer");
                }
            }
        }

        /// <summary>
        /// Gets whether a user action is in progress.
        /// </summary>
        /// <remarks>
        /// Deprecated. Instead use CmdBeginSeek and CmdEndSeek.
        /// </remarks>
        public bool IsSeeking
        {
            get { return m_IsSeeking; }
            set
            {
                if (m_IsSeeking != value)
                {
                    m_IsSeeking = value;
                    OnPropertyChanged("IsSeeking");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the current activity should be paused while seeking.
        /// </summary>
        public bool IsAutoPauseOnSeekingEnabled
        {
            get { return m_IsAutoPauseOnSeekingEnabled; }
            set { m_IsAutoPauseOnSeekingEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the position update interval for a running media player. The default is one second.
        /// </summary>
        /// <remarks>
        /// Setting is to Timespan.Zero, turns position updates off.
        /// </remarks>
        public TimeSpan PositionUpdateTimerInterval
        {
            get { return m_PositionUpdateTimerInterval; }
            set
            {
                m_PositionUpdateTimerInterval = value;
                // Zero stops the timer at once; CheckPositionUpdateTimerStart also keeps it off
                // while the interval is zero.
                if (m_PositionUpdateTimerInterval == TimeSpan.Zero)
                    m_PositionUpdateTimer.Stop();
                else
                {
                    m_PositionUpdateTimer.Interval = m_PositionUpdateTimerInterval;
                    CheckPositionUpdateTimerStart();
                }
            }
        }

        /// <summary>
        /// Gets the minimum position in milliseconds.
        /// </summary>
        public double MinPosition
        {
            get
            {
                double position = 0;
                if (MediaPlayer != null)
                    position = MediaPlayer.MinPosition/TimeSpan.TicksPerMillisecond;
                return position;
            }
        }

        /// <summary>
        /// Gets the maximum position in milliseconds.
        /// </summary>
        public double MaxPosition
        {
            get
            {
                double position = 0;
                if (MediaPlayer != null)
                    position = MediaPlayer.MaxPosition/TimeSpan.TicksPerMillisecond;
                return position;
            }
        }

        /// <summary>
        /// Gets or sets the position in milliseconds.
        /// </summary>
        public double Position
        {
            get 
            {
                double position = 0;
                if (MediaPlayer != null)
                    position = MediaPlayer.CurrentPosition/TimeSpan.TicksPerMillisecond;
                return position;
            }
            set
            {
                if (MediaPlayer != null)
                    MediaPlayer.CurrentPosition = (long) (value*TimeSpan.TicksPerMillisecond);
                // While seeking, auto-pause may have stopped the position timer, so this
                // notification keeps Position and PositionText in step with the drag. Otherwise
                // the timer and the jump commands raise it.
                if (IsSeeking)
                    OnPropertyChanged("Position");
            }
        }

        /// <summary>
        /// Gets the current position as string.
        /// </summary>
        public string PositionText
        {
            get
            {
                string text = null;
                if (MediaPlayer != null)
                {
                    // Shows the wall-clock time that matches the playback position, taken as how
                    // far playback lags behind MaxPosition. If playback is 90 seconds behind, the
                    // text is the current time minus 90 seconds, in the culture's long time
                    // pattern.
                    TimeSpan position = TimeSpan.FromTicks(MediaPlayer.MaxPosition - MediaPlayer.CurrentPosition);
                    DateTime converted = DateTime.Now.Subtract(position);
                    text = converted.ToString("T");
                }
                return text;
            }
        }

        /// <summary>
        /// Gets all subtitle informations.
        /// </summary>
        public IList<ITextInformation> TextInformations
        {
            get
            {
                List<ITextInformation> textInformations = new List<ITextInformation>();
                // The leading null stands for subtitles off, which SetSubtitle accepts. A new list
                // is built on every read.
                textInformations.Add(null);
                if (MediaPlayer != null)
                {
                    foreach (ITextInformation textInformation in MediaPlayer.TextInformations)
                        textInformations.Add(textInformation);
                }
                return textInformations;
            }
        }

        /// <summary>
        /// Gets whether pause/play can be toggled.
        /// </summary>
        public virtual bool CanTogglePlayPause
        {
            get
            {
                IMediaPlayer mediaPlayer = MediaPlayer;
                return mediaPlayer != null &&
                       (mediaPlayer.CurrentCapabilities & (PlayerCapabilities.CanRun | PlayerCapabilities.CanPause)) != PlayerCapabilities.None;
            }
        }
        /// <summary>
        /// Toggles pause/play.
        /// </summary>
        public virtual void TogglePlayPause()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null)
            {
                // Any state other than Running, including Stopped and Paused, leads to Run.
                if (mediaPlayer.WorkState == WorkState.Running)
                    mediaPlayer.Pause();
                else 
                    mediaPlayer.Run();
            }
        }

        /// <summary>
        /// Gets whether the media player can be stopped.
        /// </summary>
        public virtual bool CanStop
        {
            get
            {
                IMediaPlayer mediaPlayer = MediaPlayer;
                return mediaPlayer != null && mediaPlayer.WorkState != WorkState.Stopped;
            }
        }
        /// <summary>
        /// Stops the media player.
        /// </summary>
        public virtual void Stop()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null && mediaPlayer.WorkState != WorkState.Stopped)
                mediaPlayer.Stop();
        }

        /// <summary>
        /// Gets whether jumps are enabled.
        /// </summary>
        public bool CanJump
        {
            get
            {
                IMediaPlayer mediaPlayer = MediaPlayer;
                // Either limited or full seeking enables all four jump commands.
                return mediaPlayer != null && (mediaPlayer.CurrentCapabilities & (PlayerCapabilities.LimitedSeek | PlayerCapabilities.CanSeek)) != PlayerCapabilities.None;
            }
        }
        /// <summary>
        /// Command: Begin of a seeking action.
        /// </summary>
        public void BeginSeek()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null && IsAutoPauseOnSeekingEnabled)
            {
                // m_WasPlaying is updated only when auto-pause is on and a player is set. Pausing
                // changes WorkState, which stops the position timer, so timer updates do not move
                // the slider while it is dragged.
                m_WasPlaying = (mediaPlayer.WorkState == WorkState.Running);
                if (m_WasPlaying)
                    mediaPlayer.Pause();
            }
            IsSeeking = true;
        }
        /// <summary>
        /// Command: End of a seeking action.
        /// </summary>
        public void EndSeek()
        {
            // Playback resumes only if it was running when the seek began.
            IsSeeking = false;
            if (IsAutoPauseOnSeekingEnabled)
            {
                IMediaPlayer mediaPlayer = MediaPlayer;
                if (mediaPlayer != null && m_WasPlaying)
                    mediaPlayer.Run();
            }
        }
        /// <summary>
        /// Command: Skip to start.
        /// </summary>
        public void JumpToStart()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null)
            {
                mediaPlayer.SetPosition(0, SeekType.Absolute);
                // Raised here because a paused player has stopped the timer, which would otherwise
                // leave Position stale after the jump.
                OnPropertyChanged("Position");
            }
        }
        /// <summary>
        /// Command: Skip to end.
        /// </summary>
        public void JumpToEnd()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null)
            {
                // A zero offset from EndOfStream seeks to the end, e.g. the live edge.
                mediaPlayer.SetPosition(0, SeekType.EndOfStream);
                OnPropertyChanged("Position");
            }
        }

        /// <summary>
        /// Gets or sets the backwards step value (in milliseconds).
        /// </summary>
        public double StepBackwardTime
        {
            get { return m_StepBackwardTime; }
            set
            {
                if (m_StepBackwardTime != value)
                {
                    m_StepBackwardTime = value;
                    OnPropertyChanged("StepBackwardTime");
                }
            }
        }
        /// <summary>
        /// Command: Skip backwards.
        /// </summary>
        public void JumpStepBackward()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null)
            {
                // Negative relative offset in ticks: the default 10,000 ms gives -100,000,000
                // ticks.
                mediaPlayer.SetPosition((long)(-TimeSpan.TicksPerMillisecond*m_StepBackwardTime), SeekType.RelativeTo);
                OnPropertyChanged("Position");
            }
        }

        /// <summary>
        /// Gets or sets the forward step value (in milliseconds).
        /// </summary>
        public double StepForwardTime
        {
            get { return m_StepForwardTime; }
            set
            {
                if (m_StepForwardTime != value)
                {
                    m_StepForwardTime = value;
                    OnPropertyChanged("StepForwardTime");
                }
            }
        }
        /// <summary>
        /// Command: Skip forwards.
        /// </summary>
        public void JumpStepForward()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null)
            {
                // The default 60,000 ms gives a relative offset of 600,000,000 ticks.
                mediaPlayer.SetPosition((long)(TimeSpan.TicksPerMillisecond * m_StepForwardTime), SeekType.RelativeTo);
                OnPropertyChanged("Position");
            }
        }

        /// <summary>
        /// Gets whether volume can be changed.
        /// </summary>
        public bool CanChangeVolume
        {
            get
            {
                IMediaPlayer currentPlayer = MediaPlayer;
                return currentPlayer != null;
            }
        }
        /// <summary>
        /// Command: Lowers the volume.
        /// </summary>
        public void VolumeDown()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            // Clamped at 0: with a step of 0.1, a volume of 0.05 goes to 0, not -0.05.
            if (mediaPlayer != null)
                mediaPlayer.Volume = Math.Max(0, mediaPlayer.Volume - m_VolumeStep);
        }
        /// <summary>
        /// Command: Raises the volume.
        /// </summary>
        public void VolumeUp()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            // Clamped at 1: a volume of 0.95 plus a step of 0.1 gives 1.
            if (mediaPlayer != null)
                mediaPlayer.Volume = Math.Min(1, mediaPlayer.Volume + m_VolumeStep);
        }
        /// <summary>
        /// Gets or sets the volume increase/decrease step.
        /// </summary>
        public double VolumeStep
        {
            get { return m_VolumeStep; }
            set
            {
                if (m_VolumeStep != value)
                {
                    m_VolumeStep = value;
                    OnPropertyChanged("VolumeStep");
                }
            }
        }

        /// <summary>
        /// Command: Toggle mute state.
        /// </summary>
        public void ToggleMute()
        {
            // Requires a player; the command is enabled only when CanChangeVolume reports one.
            MediaPlayer.IsMuted = !MediaPlayer.IsMuted;
        }

        /// <summary>
        /// Gets whether an audio stream can be selected.
        /// </summary>
        public bool CanSetAudio
        {
            get { return MediaPlayer != null && MediaPlayer.AudioInformations.Count >= 1; }
        }

        /// <summary>
        /// Command: Selects an audio stream.
        /// </summary>
        /// <param name="audioInformation">The audio information to select.</param>
        public void SetAudio(IAudioInformation audioInformation)
        {
            if (MediaPlayer != null)
                MediaPlayer.CurrentAudioInformation = audioInformation;
        }

        /// <summary>
        /// Gets whether the audio stream can be iterated to select an alternative.
        /// </summary>
        public bool CanIterateAudio
        {
            // Iterating needs a second stream to switch to, while selecting needs only one.
            get { return MediaPlayer != null && MediaPlayer.AudioInformations.Count > 1; }
        }

        /// <summary>
        /// Command: Iterates through the current audio streams.
        /// </summary>
        public void IterateAudio()
        {
            // Requires a player with audio streams; the command is enabled only when there is more
            // than one. The successor of the current stream is chosen. The first stream is chosen
            // when the current one is last, null or not in the list, so the selection wraps
            // around.
            IList<IAudioInformation> audioInformations = MediaPlayer.AudioInformations;
            IAudioInformation currentAudioInformation = MediaPlayer.CurrentAudioInformation;
            IAudioInformation nextAudioInformation = null;
            for (int i = 0; i < audioInformations.Count; i++)
            {
                if (audioInformations[i].Equals(currentAudioInformation))
                {
                    i++;
                    if (i >= audioInformations.Count)
                        break;
                    nextAudioInformation = audioInformations[i];
                    break;
                }
            }
            if (nextAudioInformation == null)
                nextAudioInformation = audioInformations[0];
            MediaPlayer.CurrentAudioInformation = nextAudioInformation;
        }

        /// <summary>
        /// Gets whether a subtitle stream can be selected.
        /// </summary>
        public bool CanSetSubtitle
        {
            // Counts the player's own streams; the null entry of this model's TextInformations is
            // not included.
            get { return MediaPlayer != null && MediaPlayer.TextInformations.Count >= 1; }
        }

        /// <summary>
        /// Command: Selects an subtitle stream.
        /// </summary>
        /// <param name="textInformation">The subtitle stream to select.</param>
        /// <remarks>
        /// If null is transfered, the subtitles are turned off.
        /// </remarks>
        public void SetSubtitle(ITextInformation textInformation)
        {
            if (MediaPlayer != null)
                MediaPlayer.CurrentTextInformation = textInformation;
        }

        /// <summary>
        /// Gets whether the subtitle stream can be iterated to select an alternative.
        /// </summary>
        public bool CanIterateSubtitle
        {
            get { return MediaPlayer != null && MediaPlayer.TextInformations.Count > 0; }
        }

        /// <summary>
        /// Command: Iterates through the current subtitles streams. If none is selected, the first one is chosen.
        /// </summary>
        public void IterateSubtitle()
        {
            // Requires a player with at least one text stream, as CanIterateSubtitle checks;
            // textInformations[0] is read without a bounds check.
            IList<ITextInformation> textInformations = MediaPlayer.TextInformations;
            ITextInformation currentTextInformation = MediaPlayer.CurrentTextInformation;
            ITextInformation nextTextInformation = null;
            // A current stream that is null or has no language counts as subtitles off, so the
            // cycle starts at the first stream. The player's list holds no null entry, so after
            // the last stream nextTextInformation stays null and subtitles turn off: off, first,
            // ..., last, off. A current stream that is not found in the list also turns subtitles
            // off.
            if (currentTextInformation == null || string.IsNullOrEmpty(currentTextInformation.Language))
                nextTextInformation = textInformations[0];
            else
            {
                for (int i = 0; i < textInformations.Count; i++)
                {
                    if (currentTextInformation.Equals(textInformations[i]))
                    {
                        i++;
                        if (i >= textInformations.Count)
                            break;
                        nextTextInformation = textInformations[i];
                        break;
                    }
                }
            }
            MediaPlayer.CurrentTextInformation = nextTextInformation;
        }

        /// <summary>
        /// Callback for property changes of the player.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (! CheckAccess())
            {
                // Player notifications may arrive on another thread. The handler re-queues itself
                // on this object's dispatcher at background priority and returns, so the switch
                // below always runs on the UI thread, though later than the player raised the
                // event.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new PropertyChangedEventHandler(OnMediaPlayerPropertyChanged), sender, new object[] { e });
                return;
            }

            // State and capability changes only re-evaluate the timer. An empty name means all
            // properties changed and is passed on, so bindings re-read everything. Other player
            // property names are not forwarded.
            switch (e.PropertyName)
            {
                case "WorkState":
                    CheckPositionUpdateTimerStart();
                    break;
                case "IsTimeshift":
                case "CurrentCapabilities":
                    CheckPositionUpdateTimerStart();
                    break;
                case "":
                    OnPropertyChanged("");
                    break;
            }
        }

        /// <summary>
        /// Checks the position update timer and starts it if necessary.
        /// </summary>
        private void CheckPositionUpdateTimerStart()
        {
            IMediaPlayer mediaPlayer = MediaPlayer;
            if (mediaPlayer != null)
            {
                PlayerCapabilities caps = mediaPlayer.CurrentCapabilities;
                // The timer runs only while all of these hold: a non-zero interval, a player
                // reporting CanGetPosition, and WorkState Running. With no player, the timer keeps
                // its current state.
                m_PositionUpdateTimer.IsEnabled = m_PositionUpdateTimerInterval != TimeSpan.Zero && (caps & PlayerCapabilities.CanGetPosition) != PlayerCapabilities.None && mediaPlayer.WorkState == WorkState.Running;
            }
        }

        /// <summary>
        /// Callback to notify for position updates within the player view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPositionTimerTick(object sender, EventArgs e)
        {
            // Restarting after the notifications makes the next tick come one full interval after
            // they finish.
            m_PositionUpdateTimer.Stop();
            OnPropertyChanged("Position");
            OnPropertyChanged("MinPosition");
            OnPropertyChanged("MaxPosition");
            m_PositionUpdateTimer.Start();
        }
        
        /// <summary>
        /// Calls event PropertyChanged.
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // PositionText is derived from Position, so every Position notification also refreshes
            // it.
            if (propertyName == "Position")
                base.OnPropertyChanged("PositionText");
        }

        private bool m_IsSeeking;
        private bool m_IsAutoPauseOnSeekingEnabled = true;
        private bool m_WasPlaying;
        /// <summary>
        /// Defaults: volume step 0.1 of the 0 to 1 range, step back 10 seconds, step forward 1
        /// minute.
        /// </summary>
        private double m_VolumeStep = 0.1;
        private double m_StepBackwardTime = 10 * 1000;
        private double m_StepForwardTime = 1 * 60 * 1000;
        private IMediaPlayer m_MediaPlayer;
        private DispatcherTimer m_PositionUpdateTimer;
        private TimeSpan m_PositionUpdateTimerInterval = new TimeSpan(0, 0, 0, 1);
    }
}
