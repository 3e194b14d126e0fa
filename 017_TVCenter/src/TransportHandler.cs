/*
 * Connects a TV window's transport, volume, audio/subtitle, channel, snapshot and recording
 * commands to the current media player. The constructor adds a command binding for each command it
 * handles, and key and flick gestures on the window raise them. The MediaPlayer property must be
 * set before most commands are enabled, because their CanExecute checks test it for null. The
 * channel commands look up the player's source in the window's current channel list and switch
 * through ExecuteChannelSwitch, which also remembers the previous channel. A recording task id is
 * kept in step with the player's source and the global task manager; it drives IsRecording, which
 * disables previous, next, last and numbered channel switching and turns the record command into
 * opening the running task's dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using WELTETIX.Misc.Media;
using WELTETIX.QUASL;
using WELTETIX.Translation;
using WELTETIX.TV;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Record;
using WELTETIX.TV.Tasks;
using WELTETIX.WPFCore;
using WELTETIX.WPFCore.Properties;
using WELTETIX.WPFCoreMedia;
using KeyGesture = WELTETIX.WPFCore.KeyGesture;
using MultiTouch = WELTETIX.WPFCore.MultiTouch;
using Window = System.Windows.Window;

namespace TvApp
{
    /// <summary>
    /// Holds the window and the player that every command acts on, and raises PropertyChanged for
    /// MediaPlayer, VolumeStep and IsRecording.
    /// </summary>
    public class TransportHandler : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Variables

        /// <summary>
        /// Null until the MediaPlayer setter assigns it. Most Execute handlers dereference it
        /// without a check and rely on the matching CanExecute handler having tested for null
        /// first.
        /// </summary>
        private IMediaPlayer m_MediaPlayer;
        /// <summary>
        /// Owner of the bindings added in the constructor; it also supplies the channel media
        /// player context and the channel list.
        /// </summary>
        private TvWindow m_Control;

        /// <summary>
        /// Non-null only while a selector window is open. ExecuteSelectChannel uses it to decide
        /// between opening and closing, and OnChannelSelectorWindowClosed clears it.
        /// </summary>
        private ChannelSelectorWindow m_ChannelSelectorWindow;

        /// <summary>
        /// Enables auto-hide on the window, listens for task state changes, and registers the
        /// commands and gestures. Commands only work on this window's element tree because the
        /// bindings are added to m_Control.
        /// </summary>
        public TransportHandler(TvWindow window)
        {
            m_Control = window;
            m_Control.IsAutoHideEnabled = true;
            // This event is not handled directly; OnTaskStateChanged posts the recording-state
            // recompute to the application dispatcher.
            TaskManager.Global.TaskStateChanged += OnTaskStateChanged;

            // Each binding pairs a command with its Execute and CanExecute handlers. WPF asks
            // CanExecute before running Execute, which is why the Execute handlers skip most of
            // the null and capability checks.
            CommandBindingCollection commandBindings = m_Control.CommandBindings;
            commandBindings.Add(new CommandBinding(TransportControl.CmdPlayPause, ExecutePlayPause, CanExecutePlayPause));
            commandBindings.Add(new CommandBinding(TransportControl.CmdStop, ExecuteStop, CanExecuteStop));
            commandBindings.Add(new CommandBinding(TransportControl.CmdStepBackward, ExecuteStepBackward, CanExecuteStepBackward));
            commandBindings.Add(new CommandBinding(TransportControl.CmdStepForward, ExecuteStepForward, CanExecuteStepForward));
            commandBindings.Add(new CommandBinding(TransportControl.CmdJumpStart, ExecuteJumpStart, CanExecuteJumpStart));
            commandBindings.Add(new CommandBinding(TransportControl.CmdJumpEnd, ExecuteJumpEnd, CanExecuteJumpEnd));
            commandBindings.Add(new CommandBinding(TransportControl.CmdVolume, ExecuteVolume, CanExecuteVolume));
            commandBindings.Add(new CommandBinding(TransportControl.CmdVolumeDown, ExecuteVolumeDown, CanExecuteVolumeDown));
            commandBindings.Add(new CommandBinding(TransportControl.CmdVolumeUp, ExecuteVolumeUp, CanExecuteVolumeUp));
            commandBindings.Add(new CommandBinding(TransportControl.CmdMute, ExecuteMute, CanExecuteMute));
            commandBindings.Add(new CommandBinding(TransportControl.CmdAudioSelect, ExecuteAudioSelect, CanExecuteAudioSelect));
            commandBindings.Add(new CommandBinding(TransportControl.CmdSubtitleSelect, ExecuteSubtitleSelect, CanExecuteSubtitleSelect));
            commandBindings.Add(new CommandBinding(TransportControl.CmdPreviousChannel, ExecutePreviousChannel, CanExecutePreviousChannel));
            commandBindings.Add(new CommandBinding(TransportControl.CmdNextChannel, ExecuteNextChannel, CanExecuteNextChannel));
            commandBindings.Add(new CommandBinding(TransportControl.CmdLastChannel, ExecuteLastChannel, CanExecuteLastChannel));
            commandBindings.Add(new CommandBinding(TransportControl.CmdChannelSelect, ExecuteChannelSelect, CanExecuteChannelSelect));
            commandBindings.Add(new CommandBinding(TransportControl.CmdSelectChannel, ExecuteSelectChannel, CanExecuteSelectChannel));
            commandBindings.Add(new CommandBinding(TransportControl.CmdSnapshot, ExecuteSnapshot, CanExecuteSnapshot));
            commandBindings.Add(new CommandBinding(TransportControl.CmdRecord, ExecuteRecord, CanExecuteRecord));
            commandBindings.Add(new CommandBinding(TransportControl.CmdStopRecord, ExecuteStopRecord, CanExecuteStopRecord));

            // Several gestures can raise the same command, for example Space and the media
            // play/pause key.
            InputBindingCollection inputBindings = m_Control.InputBindings;
            inputBindings.Add(new InputBinding(TransportControl.CmdPlayPause, new KeyGesture(Key.Space)));
            inputBindings.Add(new InputBinding(TransportControl.CmdPlayPause, new KeyGesture(Key.MediaPlayPause)));
            // Alt+Space raises Stop, while Space alone raises PlayPause.
            inputBindings.Add(new InputBinding(TransportControl.CmdStop, new KeyGesture(Key.Space, ModifierKeys.Alt)));
            inputBindings.Add(new InputBinding(TransportControl.CmdStop, new KeyGesture(Key.MediaStop)));
            // Key.Next (Page Down) raises StepBackward and Key.Prior (Page Up) raises StepForward.
            inputBindings.Add(new InputBinding(TransportControl.CmdStepBackward, new KeyGesture(Key.Next)));
            inputBindings.Add(new InputBinding(TransportControl.CmdStepForward, new KeyGesture(Key.Prior)));
            inputBindings.Add(new InputBinding(TransportControl.CmdJumpStart, new KeyGesture(Key.Home)));
            inputBindings.Add(new InputBinding(TransportControl.CmdJumpEnd, new KeyGesture(Key.End)));
            // Up, Left, a westward flick and the previous-track key all raise PreviousChannel;
            // Right, Down, an eastward flick and the next-track key raise NextChannel below.
            inputBindings.Add(new InputBinding(TransportControl.CmdPreviousChannel, new KeyGesture(Key.Up)));
            inputBindings.Add(new InputBinding(TransportControl.CmdPreviousChannel, new KeyGesture(Key.Left)));
            inputBindings.Add(new MultiTouch.FlickBinding(TransportControl.CmdPreviousChannel, new MultiTouch.FlickGesture(MultiTouch.FlickDirection.West)));
            inputBindings.Add(new InputBinding(TransportControl.CmdPreviousChannel, new KeyGesture(Key.MediaPreviousTrack)));
            inputBindings.Add(new MultiTouch.FlickBinding(TransportControl.CmdNextChannel, new MultiTouch.FlickGesture(MultiTouch.FlickDirection.East)));
            inputBindings.Add(new InputBinding(TransportControl.CmdNextChannel, new KeyGesture(Key.Right)));
            inputBindings.Add(new InputBinding(TransportControl.CmdNextChannel, new KeyGesture(Key.Down)));
            inputBindings.Add(new InputBinding(TransportControl.CmdNextChannel, new KeyGesture(Key.MediaNextTrack)));
            inputBindings.Add(new InputBinding(TransportControl.CmdLastChannel, new KeyGesture(Key.L)));
            inputBindings.Add(new InputBinding(TransportControl.CmdVolumeDown, new KeyGesture(Key.OemMinus)));
            inputBindings.Add(new InputBinding(TransportControl.CmdVolumeDown, new KeyGesture(Key.Subtract)));
            inputBindings.Add(new InputBinding(TransportControl.CmdVolumeUp, new KeyGesture(Key.OemPlus)));
            inputBindings.Add(new InputBinding(TransportControl.CmdVolumeUp, new KeyGesture(Key.Add)));
            inputBindings.Add(new InputBinding(TransportControl.CmdMute, new KeyGesture(Key.M)));
            inputBindings.Add(new InputBinding(TransportControl.CmdAudioSelect, new KeyGesture(Key.A, ModifierKeys.Alt)));
            inputBindings.Add(new InputBinding(TransportControl.CmdSubtitleSelect, new KeyGesture(Key.T, ModifierKeys.Alt)));
            // Return raises CmdSelectChannel, which toggles the channel selector window.
            inputBindings.Add(new InputBinding(TransportControl.CmdSelectChannel, new KeyGesture(Key.Return)));
            inputBindings.Add(new InputBinding(TransportControl.CmdSnapshot, new KeyGesture(Key.C, ModifierKeys.Alt)));
            // Plain C starts a recording and plain S stops it; Alt+C takes a snapshot instead.
            inputBindings.Add(new InputBinding(TransportControl.CmdRecord, new KeyGesture(Key.C)));
            inputBindings.Add(new InputBinding(TransportControl.CmdStopRecord, new KeyGesture(Key.S)));
            // Only a gesture is added for this MasterControl command, with no CommandBinding here.
            // The window is passed as the command parameter.
            InputBinding inputBinding = new InputBinding(MasterControl.CmdShowChannelInfo, new KeyGesture(Key.I, ModifierKeys.Alt));
            inputBinding.CommandParameter = window;
            inputBindings.Add(inputBinding);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Swapping the player moves the Source-change subscription to the new instance and
        /// recomputes the recording task id for its source. Assigning null disables every command
        /// whose CanExecute tests the player.
        /// </summary>
        public IMediaPlayer MediaPlayer
        {
            get { return m_MediaPlayer; }
            set
            {
                // Unsubscribing from the old player first keeps a replaced player's Source changes
                // from updating this handler's recording state.
                if (m_MediaPlayer != null)
                {
                    m_MediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
                }
                m_MediaPlayer = value;
                OnPropertyChanged("MediaPlayer");
                if (m_MediaPlayer != null)
                {
                    m_MediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
                }
                // The recompute runs after the swap because the new player may already have a
                // source, and no Source change event would announce it.
                UpdateRecordingTaskId();
            }
        }

        /// <summary>
        /// True while RecordingTaskId holds a valid id, meaning a pending or active recording task
        /// was found for the player's current virtual channel. Change notifications for it come
        /// from the RecordingTaskId setter.
        /// </summary>
        public bool IsRecording
        {
            get { return m_RecordingTaskId != TaskManager.InvalidTaskId; }
        }

        /// <summary>
        /// Starts as the invalid id, so IsRecording is false until UpdateRecordingTaskId finds a
        /// matching task.
        /// </summary>
        private long m_RecordingTaskId = TaskManager.InvalidTaskId;

        /// <summary>
        /// The channel that CmdLastChannel switches back to. It is written by ExecuteChannelSwitch
        /// and ExecuteLastChannel, and its setter raises no PropertyChanged.
        /// </summary>
        public IChannelBase LastChannel
        {
            get { return m_LastChannel; }
            internal set
            {
                if (m_LastChannel != value)
                {
                    m_LastChannel = value;
                }
            }
        }
        private IChannelBase m_LastChannel;

        /// <summary>
        /// Amount added or subtracted by VolumeUp and VolumeDown, on the 0 to 1 volume scale those
        /// handlers clamp to. With the default 0.1, a volume of 0.95 goes up to 1 rather than 1.05.
        /// </summary>
        public double VolumeStep
        {
            get { return m_VolumeStep; }
            set
            {
                m_VolumeStep = value;
                OnPropertyChanged("VolumeStep");
            }
        }

        private double m_VolumeStep = 0.1;

        /// <summary>
        /// Taken from the window's ChannelMediaPlayerContext on each read, so it follows changes of
        /// the active list. It returns null only when there is no window.
        /// </summary>
        private IChannelList CurrentChannelList
        {
            get
            {
                if (m_Control != null)
                {
                    return m_Control.ChannelMediaPlayerContext.CurrentChannelList;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The setter raises the IsRecording notification only when the id actually changes, so
        /// repeated recomputes do not spam bound views.
        /// </summary>
        private long RecordingTaskId
        {
            get { return m_RecordingTaskId; }
            set
            {
                if (m_RecordingTaskId != value)
                {
                    m_RecordingTaskId = value;
                    OnPropertyChanged("IsRecording");
                }
            }
        } 
        #endregion

        #region Commands

        #region TransportControl.CmdPlayPause

        /// <summary>
        /// Enabled when the player reports either the Play or the Pause capability.
        /// </summary>
        private void CanExecutePlayPause(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null) && (m_MediaPlayer.CurrentCapabilities & (MediaPlayerCapabilities.Play | MediaPlayerCapabilities.Pause)) != 0;
        }

        /// <summary>
        /// In timeshift it toggles between pause and run. From non-timeshift playback, the first
        /// press pauses and turns timeshift on, so the next press takes the toggle branch and
        /// resumes.
        /// </summary>
        private void ExecutePlayPause(Object sender, ExecutedRoutedEventArgs e)
        {
            if (m_MediaPlayer.IsTimeshift)
            {
                if (m_MediaPlayer.WorkState == WorkState.Playing)
                {
                    m_MediaPlayer.Pause();
                }
                else
                {
                    m_MediaPlayer.Run();
                }
            }
            else
            {
                m_MediaPlayer.Pause();
                m_MediaPlayer.IsTimeshift = true;
            }
        }  

        #endregion

        #region TransportControl.CmdStop

        /// <summary>
        /// Stop only applies while timeshift is on.
        /// </summary>
        private void CanExecuteStop(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null) && m_MediaPlayer.IsTimeshift;
        }

        /// <summary>
        /// Turns timeshift off and, if the player is not in the Playing state, runs it again, so
        /// Stop never leaves the picture paused.
        /// </summary>
        private void ExecuteStop(Object sender, ExecutedRoutedEventArgs e)
        {
            m_MediaPlayer.IsTimeshift = false;
            if (m_MediaPlayer.WorkState != WorkState.Playing)
            {
                m_MediaPlayer.Run();
            }
        }  

        #endregion

        #region TransportControl.CmdStepBackward

        private void CanExecuteStepBackward(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null) && m_MediaPlayer.CurrentCapabilities.HasFlag(MediaPlayerCapabilities.StepBackward);
        }

        private void ExecuteStepBackward(Object sender, ExecutedRoutedEventArgs e)
        {
            // Converts the configured step to ticks by way of whole milliseconds, so fractions of
            // a millisecond are dropped. For example, 30 s gives 30000 ms × 10000 = 300,000,000
            // ticks subtracted from CurrentPosition.
            long value = (long)App.Current.SettingsBag.StepBackwardTimeSpan.TotalMilliseconds * TimeSpan.TicksPerMillisecond;
            // Clamped at MinPosition, so stepping back near the start lands exactly on the start
            // instead of before it.
            m_MediaPlayer.CurrentPosition = Math.Max(m_MediaPlayer.CurrentPosition - value, m_MediaPlayer.MinPosition);
        }

        #endregion

        #region TransportControl.CmdStepForward

        private void CanExecuteStepForward(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null) && m_MediaPlayer.CurrentCapabilities.HasFlag(MediaPlayerCapabilities.StepForward);
        }

        private void ExecuteStepForward(Object sender, ExecutedRoutedEventArgs e)
        {
            long value = (long)App.Current.SettingsBag.StepForwardTimeSpan.TotalMilliseconds * TimeSpan.TicksPerMillisecond;
            // Clamped at MaxPosition. For example, a position 5 s before MaxPosition plus a 30 s
            // step lands on MaxPosition.
            m_MediaPlayer.CurrentPosition = Math.Min(m_MediaPlayer.CurrentPosition + value, m_MediaPlayer.MaxPosition);
        } 

        #endregion

        #region TransportControl.CmdJumpStart

        private void CanExecuteJumpStart(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null) && m_MediaPlayer.CurrentCapabilities.HasFlag(MediaPlayerCapabilities.JumpStart);
        }

        private void ExecuteJumpStart(Object sender, ExecutedRoutedEventArgs e)
        {
            // Jumps to the earliest position the player reports, and JumpEnd below to the latest.
            m_MediaPlayer.CurrentPosition = m_MediaPlayer.MinPosition;
        } 

        #endregion

        #region TransportControl.CmdJumpEnd

        private void CanExecuteJumpEnd(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null) && m_MediaPlayer.CurrentCapabilities.HasFlag(MediaPlayerCapabilities.JumpEnd);
        }

        private void ExecuteJumpEnd(Object sender, ExecutedRoutedEventArgs e)
        {
            m_MediaPlayer.CurrentPosition = m_MediaPlayer.MaxPosition;
        }  

        #endregion

        #region TransportControl.CmdVolume

        private void CanExecuteVolume(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null);
        }

        private void ExecuteVolume(Object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is unboxed straight to double, so a parameter that is null or of
            // another type throws instead of changing the volume.
            m_MediaPlayer.Volume = (double)e.Parameter;
        }  

        #endregion

        #region TransportControl.CmdVolumeDown

        private void CanExecuteVolumeDown(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null);
        }

        private void ExecuteVolumeDown(Object sender, ExecutedRoutedEventArgs e)
        {
            // Clamped at 0. For example, 0.05 minus the 0.1 step gives 0, not -0.05.
            m_MediaPlayer.Volume = Math.Max(m_MediaPlayer.Volume - VolumeStep, 0);
        } 

        #endregion

        #region TransportControl.CmdVolumeUp

        private void CanExecuteVolumeUp(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null);
        }

        private void ExecuteVolumeUp(Object sender, ExecutedRoutedEventArgs e)
        {
            m_MediaPlayer.Volume = Math.Min(m_MediaPlayer.Volume + VolumeStep, 1d);
        }  

        #endregion

        #region TransportControl.CmdMute

        private void CanExecuteMute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (m_MediaPlayer != null);
        }

        private void ExecuteMute(Object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles mute without touching Volume, so unmuting restores the previous level.
            m_MediaPlayer.IsMuted = !m_MediaPlayer.IsMuted;
        }

        #endregion

        #region TransportControl.CmdAudioSelect

        private void CanExecuteAudioSelect(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs at least two audio tracks, since cycling through one track would change
            // nothing.
            e.CanExecute = (m_MediaPlayer != null) && m_MediaPlayer.AudioInformations.Count > 1;
        }

        /// <summary>
        /// Cycles to the track after the current one and wraps to the first. With tracks [A, B, C]:
        /// current B gives C, and current C makes k reach 3, leaving next null, so A is chosen. A
        /// current track that is not in the list also falls back to the first.
        /// </summary>
        private void ExecuteAudioSelect(Object sender, ExecutedRoutedEventArgs e)
        {
            var audioList = MediaPlayer.AudioInformations;
            var cur = MediaPlayer.CurrentAudioInformation;
            IAudioInformation next = null;
            for (int k = 0; k < audioList.Count; k++)
            {
                if (cur.Equals(audioList[k]))
                {
                    // The loop index is reused to address the entry after the match; the breaks
                    // end the loop so the increment is not applied twice.
                    k++;
                    if (k >= audioList.Count)
                    {
                        break;
                    }

                    next = audioList[k];
                    break;
                }
            }

            if (next == null)
            {
                next = audioList[0];
            }

            m_MediaPlayer.CurrentAudioInformation = next;
        } 

        #endregion

        #region TransportControl.CmdSubtitleSelect

        private void CanExecuteSubtitleSelect(Object sender, CanExecuteRoutedEventArgs e)
        {
            // One subtitle is enough, because the cycle also passes through a "no subtitle" state.
            e.CanExecute = (m_MediaPlayer != null) && m_MediaPlayer.TextInformations.Count > 0;
        }

        /// <summary>
        /// Unlike audio selection, this does not wrap straight to the first entry. With [X, Y]:
        /// none gives X, X gives Y, and Y leaves next null, which clears the subtitle. A current
        /// entry with no language counts as "none", and a current entry not in the list also clears
        /// it.
        /// </summary>
        private void ExecuteSubtitleSelect(Object sender, ExecutedRoutedEventArgs e)
        {
            var textList = MediaPlayer.TextInformations;
            var cur = MediaPlayer.CurrentTextInformation;
            ITextInformation next = null;
            if (cur == null || string.IsNullOrEmpty(cur.Language))
            {
                next = textList[0];
            }
            else
            {
                for (int k = 0; k < textList.Count; k++)
                {
                    if (cur.Equals(textList[k]))
                    {
                        k++;
                        if (k >= textList.Count)
                        {
                            break;
                        }

                        next = textList[k];
                        break;
                    }
                }
            }

            m_MediaPlayer.CurrentTextInformation = next;
        } 

        #endregion

        #region TransportControl.CmdPreviousChannel

        /// <summary>
        /// Channel zapping is disabled while the current channel is recording.
        /// </summary>
        private void CanExecutePreviousChannel(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteChannelSwitch() && (!IsRecording);
        }

        /// <summary>
        /// Checks the switch guard again inside the handler. If the current source is not in the
        /// list it starts from index 0, and ChannelHelper looks for the previous available channel
        /// from there. A negative result means no switch; any exception is logged with PTrace.DERR
        /// instead of propagating.
        /// </summary>
        private void ExecutePreviousChannel(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (CanExecuteChannelSwitch())
                {
                    IChannelList list = CurrentChannelList;
                    // The lookup uses Source here, whereas ExecuteLastChannel looks up
                    // CurrentSource.
                    int index = GetCurrentChannelListIndex(list, m_MediaPlayer.Source);
                    if (index < 0)
                    {
                        index = 0;
                    }
                    index = ChannelHelper.FindPrevAvailableChannelIndex(list, index);
                    if (index >= 0)
                    {
                        ExecuteChannelSwitch(list[index]);
                    }
                }
            }
            catch (System.Exception error)
            {
                PTrace.DERR(error.ToString());
            }
        } 

        #endregion

        #region TransportControl.CmdNextChannel

        private void CanExecuteNextChannel(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteChannelSwitch() && (!IsRecording);
        }

        private void ExecuteNextChannel(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (CanExecuteChannelSwitch())
                {
                    IChannelList list = CurrentChannelList;
                    int index = GetCurrentChannelListIndex(list, m_MediaPlayer.Source);
                    // Also resets an index past the end of the list before searching for the next
                    // available channel.
                    if (index < 0 || index >= list.Count)
                    {
                        index = 0;
                    }
                    index = ChannelHelper.FindNextAvailableChannelIndex(list, index);
                    if (index >= 0)
                    {
                        ExecuteChannelSwitch(list[index]);
                    }
                }
            }
            catch (System.Exception error)
            {
                PTrace.DERR(error.ToString());
            }
        } 

        #endregion

        #region TransportControl.CmdLastChannel

        /// <summary>
        /// Requires a remembered channel, a non-empty list, no recording, and a LastChannel whose
        /// Available value is above 0.
        /// </summary>
        private void CanExecuteLastChannel(Object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExec = (LastChannel != null) && CanExecuteChannelSwitch() && (IsRecording == false);
            if (canExec)
            {
                var lastChannel = LastChannel;
                if ((lastChannel != null) && lastChannel.Available <= 0)
                {
                    canExec = false;
                }
            }
            e.CanExecute = canExec;
        }

        /// <summary>
        /// Switches to the remembered channel, falling back to the first list entry if it is not in
        /// the list. Before switching it stores the current source as LastChannel, so pressing L
        /// again swaps back.
        /// </summary>
        private void ExecuteLastChannel(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (CanExecuteChannelSwitch())
                {
                    var list = CurrentChannelList;
                    if (list != null)
                    {
                        int index = GetCurrentChannelListIndex(list, LastChannel);
                        if (index < 0 || index >= list.Count)
                        {
                            index = 0;
                        }

                        // If the current source is not in the list, LastChannel is left unchanged
                        // here. ExecuteChannelSwitch may still overwrite it, provided its
                        // 10-second window has passed.
                        int k = GetCurrentChannelListIndex(list, MediaPlayer.CurrentSource);
                        if (k >= 0)
                        {
                            this.LastChannel = (IChannelBase)list[k];
                        }
                        ExecuteChannelSwitch(list[index]);
                    }
                }
            }
            catch (System.Exception error)
            {
                PTrace.DERR(error.ToString());
            }
        } 

        #endregion

        #region TransportControl.CmdChannelSelect

        private void CanExecuteChannelSelect(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteChannelSwitch() && (!IsRecording);
        }

        /// <summary>
        /// The command parameter is read as a string and turned into a list index by
        /// InputCommandHandler.Input2Index. The switch happens only if CanSelectChannelIndex
        /// accepts that index, which also rejects negative results.
        /// </summary>
        private void ExecuteChannelSelect(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (CanExecuteChannelSwitch())
                {
                    var index = InputCommandHandler.Input2Index(e.Parameter as string);
                    if (CanSelectChannelIndex(index))
                    {
                        ExecuteChannelSwitch(CurrentChannelList[index]);
                    }
                }
            }
            catch (System.Exception error)
            {
                PTrace.DERR(error.ToString());
            }
        } 

        #endregion

        #region TransportControl.CmdSelectChannel

        private void CanExecuteSelectChannel(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs only a player, so the selector can be opened even while recording.
            e.CanExecute = (m_MediaPlayer != null);
        }

        /// <summary>
        /// Toggles the selector window. A new window always gets a new ChannelSelectorView
        /// subscribed to Selected. If a window is already open, its view gets the current player
        /// and placement target and then the window is closed. The cast of m_Control to Window
        /// requires the TvWindow to be a Window.
        /// </summary>
        private void ExecuteSelectChannel(Object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ChannelSelectorView channelSelector = m_ChannelSelectorWindow == null ? null : m_ChannelSelectorWindow.Content as ChannelSelectorView;
                if (channelSelector == null)
                {
                    channelSelector = new ChannelSelectorView(m_Control.ChannelMediaPlayerContext)
                    {
                        Placement = PlacementMode.Center,
                    };

                    channelSelector.Selected += OnChannelSelected;
                }
                channelSelector.MediaPlayer = MediaPlayer;
                channelSelector.PlacementTarget = m_Control;

                if (m_ChannelSelectorWindow == null)
                {
                    m_ChannelSelectorWindow = new ChannelSelectorWindow()
                    {
                        Content = channelSelector,
                    };
                    m_ChannelSelectorWindow.Closed += OnChannelSelectorWindowClosed;
                    m_ChannelSelectorWindow.Owner = (Window)m_Control;
                    m_ChannelSelectorWindow.Show();
                }
                else
                {
                    m_ChannelSelectorWindow.Close();
                }
            }
            catch (System.Exception error)
            {
                PTrace.DERR(error.ToString());
            }
        }

        /// <summary>
        /// Switches to the channel picked in the view that raised the event, then closes the window
        /// only when its AutoClose is set. The sender must be a ChannelSelectorView.
        /// </summary>
        private void OnChannelSelected(object sender, EventArgs e)
        {
            this.ExecuteChannelSwitch((sender as ChannelSelectorView).CurrentChannel);
            if (m_ChannelSelectorWindow != null && m_ChannelSelectorWindow.AutoClose)
            {
                m_ChannelSelectorWindow.Close();
            }
        }

        /// <summary>
        /// Unsubscribes, detaches the view from the window and clears the field, so the next
        /// CmdSelectChannel opens a fresh window.
        /// </summary>
        private void OnChannelSelectorWindowClosed(Object sender, EventArgs e)
        {
            m_ChannelSelectorWindow.Closed -= OnChannelSelectorWindowClosed;
            if (m_ChannelSelectorWindow.Content != null)
            {
                m_ChannelSelectorWindow.Content = null;
            }
            m_ChannelSelectorWindow = null;
        }

        /// <summary>
        /// Maps a source to its list index through the identifier its type uses: Id for IChannel
        /// and IInputChannel, VirtualChannelId for IDeviceChannel. The first matching type test
        /// wins, and null or any other type gives -1.
        /// </summary>
        private int GetCurrentChannelListIndex(IChannelList list, object currentSource)
        {
            if (currentSource is IChannel)
            {
                return list.IndexOf(((IChannel)currentSource).Id);
            }
            else if (currentSource is IDeviceChannel)
            {
                return list.IndexOf(((IDeviceChannel)currentSource).VirtualChannelId);
            }
            else if (currentSource is IInputChannel)
            {
                return list.IndexOf(((IInputChannel)currentSource).Id);
            }
            return -1;
        }

        #endregion

        #region Channel methods

        /// <summary>
        /// Starts at the current time, so the first switch does the last-channel and device-channel
        /// bookkeeping. After each switch it is pushed 10 s ahead.
        /// </summary>
        private DateTime m_LastChannelNextUpdateTime = DateTime.Now;

        /// <summary>
        /// Bookkeeping runs only if at least 10 s have passed since the previous switch, and every
        /// call resets that window. For example, switches at t=0, 4 and 9 s do bookkeeping only at
        /// 0, and the next one is allowed from t=19 s. So only a channel watched for 10 s or more
        /// becomes LastChannel or gets a device update.
        /// </summary>
        public void ExecuteChannelSwitch(IChannelBase channel)
        {
            if (m_LastChannelNextUpdateTime <= DateTime.Now)
            {
                IChannelBase lastChannel = m_MediaPlayer.Source as IChannelBase;
                // Switching to the same virtual channel leaves LastChannel untouched, so
                // reselecting the current channel does not erase the remembered one.
                if (!ChannelHelper.IsSameVirtualChannel(lastChannel, channel))
                {
                    this.LastChannel = lastChannel;
                }

                // A device channel source with a positive Id is marked Watched, given the PVR
                // player's signal quality and strength when available, and sent to the channel
                // manager. An Id of 0 or less is only logged as a warning.
                IDeviceChannel deviceChannelSource = m_MediaPlayer.CurrentSource as IDeviceChannel;
                if (deviceChannelSource != null)
                {
                    if (deviceChannelSource.Id > 0)
                    {
                        deviceChannelSource.State = DeviceChannelState.Watched;
                        PvrMediaPlayer mediaPlayer = m_MediaPlayer as PvrMediaPlayer;
                        if (mediaPlayer != null)
                        {
                            deviceChannelSource.SignalQuality = mediaPlayer.SignalQuality;
                            deviceChannelSource.SignalStrength = mediaPlayer.SignalStrength;
                        }
                        App.Current.TvContext.ChannelManager.DeviceChannelUpdate(deviceChannelSource);
                    }
                    else
                    {
                        PTrace.DW("Invalid device channel detected Id={0}!!!", deviceChannelSource.Id);
                    }
                }
            }
            m_LastChannelNextUpdateTime = DateTime.Now.AddSeconds(10);

            // The new source is assigned after the bookkeeping, which reads the old source. The
            // player is then run if it is not already playing.
            m_MediaPlayer.Source = channel;
            if (m_MediaPlayer.WorkState != WorkState.Playing)
            {
                m_MediaPlayer.Run();
            }
        }

        /// <summary>
        /// True when a player exists and the current channel list has at least one entry, since
        /// index 0 must be selectable.
        /// </summary>
        public bool CanExecuteChannelSwitch()
        {
            if (m_MediaPlayer == null)
            {
                return false;
            }

            return CanSelectChannelIndex(0);
        }

        /// <summary>
        /// Bounds check against the current list. With Count 5, indexes 0 to 4 pass; -1 and 5 fail,
        /// as does any index when the list is null.
        /// </summary>
        public bool CanSelectChannelIndex(int index)
        {
            IChannelList list = CurrentChannelList;

            return list != null && list.Count > index && index >= 0;
        }
        #endregion

        #region TransportCommand.CmdSnapshot

        private void CanExecuteSnapshot(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Snapshots need a PvrMediaPlayer and a channel source, because the file name comes
            // from the channel's display name.
            e.CanExecute = (m_MediaPlayer is PvrMediaPlayer) && (m_MediaPlayer.Source is IChannelBase);
        }

        private void ExecuteSnapshot(Object sender, ExecutedRoutedEventArgs e)
        {
            if (m_MediaPlayer is PvrMediaPlayer && m_MediaPlayer.Source is IChannelBase)
            {
                // The name has the form "DisplayName yyyy-MM-dd HH-mm-ss.jpg". The time uses
                // hyphens because colons are not allowed in Windows file names. The result then
                // goes through FileHelper.ValidateFilename with "_".
                string filename = string.Format("{0} {1}.jpg", (m_MediaPlayer.Source as IChannelBase).DisplayName, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
                filename = WELTETIX.Misc.IO.FileHelper.ValidateFilename(filename, "_");
                var img = (m_MediaPlayer as PvrMediaPlayer).Snapshot();
                // A null image saves nothing. The photo folder from the settings is created on
                // demand before saving as JPEG.
                if (img != null)
                {
                    string path = App.Current.SettingsBag.PhotoRecordingFolderPath;
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    img.Save(System.IO.Path.Combine(path, filename), System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
        }
        #endregion

        #region TransportCommand.CmdRecord & TransportCommand.CmdStopRecord

        /// <summary>
        /// Enabled while recording, so the dialog can be opened, or whenever a player exists to
        /// start one.
        /// </summary>
        private void CanExecuteRecord(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsRecording || (m_MediaPlayer != null);
        }

        /// <summary>
        /// Has two modes: if the current channel is already recording it shows that task's dialog;
        /// otherwise it starts an instant recording of the current source.
        /// </summary>
        private void ExecuteRecord(Object sender, ExecutedRoutedEventArgs e)
        {
            if (this.IsRecording)
            {
                // The dialog is modal and owned by the window that contains m_Control.
                ITask task = TaskManager.Global.GetTask(m_RecordingTaskId);
                var dialog = new RecordingTaskWindow(task as IRecordingTask)
                {
                    Owner = Window.GetWindow(m_Control)
                };
                dialog.ShowDialog();
            }
            else
            {
                // A recording cannot start during timeshift without confirmation. Any answer other
                // than Yes aborts; Yes turns timeshift off and resumes playback first.
                if (m_MediaPlayer != null && m_MediaPlayer.IsTimeshift)
                {
                    var messageResult = WELTETIX.WPFCore.MessageBox.Show("Tv.StopTimeshift", ControlHelper.GetWindowForFocusedElement(), Translator.Global.Localize("TV.StopTimeshift"), Translator.Global.Localize("App.Caption"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    if (messageResult != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    m_MediaPlayer.IsTimeshift = false;
                    if (m_MediaPlayer.WorkState != WorkState.Playing)
                    {
                        m_MediaPlayer.Run();
                    }
                }

                // Creates an instant task for the player's current source, gives it the default
                // display name, and adds it with conflict checking.
                IRecordingTask task = RecordHelper.CreateInstantRecordingTask();
                task.Settings.Source = m_MediaPlayer.CurrentSource;
                RecordHelper.SetDefaultDisplayName(task);
                IEditInfo editInfo = TaskManager.Global.Add(task, EditOptions.CheckConflicts);
                // On a conflict, each conflicting task that starts before the new task ends and
                // ends at or after that end pulls the new end back to its start. For example, a
                // new end at +120 min and a conflict from +90 to +150 min gives an end at +90 min.
                // Other overlaps are only logged, and the task is then added again with default
                // options.
                if (editInfo.Result != EditResult.Ok)
                {
                    foreach (IRecordingTask conflictTask in editInfo.Conflicts)
                    {
                        if (conflictTask.RealStartTime < task.RealEndTime && conflictTask.RealEndTime >= task.RealEndTime)
                        {
                            task.RealEndTime = conflictTask.RealStartTime;
                        }
                        else
                        {
                            PTrace.DERR("This should not happen!");
                        }
                    }
                    editInfo = TaskManager.Global.Add(task, EditOptions.Default);
                }
            }
        }

        private void CanExecuteStopRecord(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsRecording;
        }

        /// <summary>
        /// Stops the task by id. IsRecording updates later, when the task state change reaches
        /// UpdateRecordingTaskId through the dispatcher.
        /// </summary>
        private void ExecuteStopRecord(Object sender, ExecutedRoutedEventArgs e)
        {
            if (IsRecording)
            {
                TaskManager.Global.Stop(RecordingTaskId);
            }
        } 

        #endregion

        #endregion

        /// <summary>
        /// Only Source changes affect which recording task belongs to the channel on screen.
        /// </summary>
        private void OnMediaPlayerPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Source")
            {
                UpdateRecordingTaskId();
            }
        }

        /// <summary>
        /// The changed task is ignored. A full recompute is posted asynchronously to the
        /// application dispatcher, so RecordingTaskId and its PropertyChanged are updated on the UI
        /// thread.
        /// </summary>
        private void OnTaskStateChanged(ITask task)
        {
            App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodNoParam(UpdateRecordingTaskId));
        }

        /// <summary>
        /// Looks for a recording task from now onward whose source is the same virtual channel as
        /// the player's source. Pending tasks are checked first, then active ones only if none
        /// matched, and the first match ends each search. With no player, null is passed as the
        /// player's channel.
        /// </summary>
        private void UpdateRecordingTaskId()
        {
            long taskId = TaskManager.InvalidTaskId;
            DateTime now = DateTime.Now;

            IList<ITask> tasks = TaskManager.Global.GetTasks(typeof(IRecordingTask), TaskState.Pending, now, DateTime.MaxValue);
            foreach (var task in tasks)
            {
                if (ChannelHelper.IsSameVirtualChannel(((IRecordingTask)task).Settings.Source as IChannelBase, this.MediaPlayer?.Source as IChannelBase))
                {
                    // A match in the DoneCanceled state ends this search with the invalid id, so
                    // the active-task search still runs.
                    taskId = (task.State == TaskState.DoneCanceled) ? (TaskManager.InvalidTaskId) : (task.Id);
                    break;
                }
            }

            if (taskId == TaskManager.InvalidTaskId)
            {
                tasks = TaskManager.Global.GetTasks(typeof(IRecordingTask), TaskState.Active, now, DateTime.MaxValue);
                foreach (var task in tasks)
                {
                    if (ChannelHelper.IsSameVirtualChannel(((IRecordingTask)task).Settings.Source as IChannelBase, this.MediaPlayer?.Source as IChannelBase))
                    {
                        taskId = (task.State == TaskState.DoneCanceled) ? (TaskManager.InvalidTaskId) : (task.Id);
                        break;
                    }
                }
            }

            // Assigned through the property so IsRecording is notified only when the id changes.
            this.RecordingTaskId = taskId;
        }
    }
}
