/*
 * Wraps a PVR player to expose its audio tracks, subtitle tracks, video details and output
 * settings through the media player interface, and picks an audio track to match the user's
 * preferences. Settings such as resolution, interlacing, letterbox, hardware decoding, audio
 * output and digital audio are kept in fields, so they can change while no player exists. When the
 * base signals a new source through SyncPlayerProperties, every stored value is pushed to the new
 * player. The audio and subtitle lists are built on first read and emptied when CurrentSource
 * changes. On a channel change, a background delay starts the preferred audio track selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.ComponentModel;
using WELTETIX.QUASL;
using WELTETIX.TV;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.Media;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.Assistant;
using WELTETIX.TV.PvrManager;
using WELTETIX.WPFCoreMedia;
using WELTETIX.WPFCore;
using WELTETIX.Misc.ActiveX;
using WELTETIX.TV.DistanTv;
using WELTETIX.TV.Configuration;

using WELTETIX.Misc.Windows;

namespace TvApp
{
	public class PvrPlayerInformation : PvrPlayerSetSource, IMediaPlayerExt, INotifyPropertyChanged
	{
        public PvrPlayerInformation(IConfiguration configuration) : base(configuration)
        {
        }

        #region IDispose-Member

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

        #region Init/Term-Member

        /// <summary>
        /// The base runs first, then the stored audio output, deinterlacing and resolution are read
        /// from settings. Deinterlace maps true to BilinearInterlace and false to OrigInterlace.
        /// FullResolution maps true to Full and false to Half. If no audio output was saved, the
        /// current field value is kept as the default.
        /// </summary>
        protected override void OnInitialize(IInitializationData config)
        {
            base.OnInitialize(config);

            m_AudioOutput = config.Settings.Get("MediaPlayer.AudioOutput", m_AudioOutput);
            m_Interlacing = config.Settings.Get("Deinterlace", true) ? Interlace.BilinearInterlace : Interlace.OrigInterlace;
            m_Resolution = config.Settings.Get("FullResolution", true) ? DVResolution.Full : DVResolution.Half;
        }

        /// <summary>
        /// Saves the audio output only when it has a value, so an empty output never overwrites a
        /// saved one. The property getter may first read the output from the player. The save
        /// happens before base.OnTerminate runs.
        /// </summary>
        protected override void OnTerminate(IInitializationData config)
        {
            if(!string.IsNullOrEmpty(AudioOutput))
            {
                config.Settings.Set("MediaPlayer.AudioOutput", AudioOutput);
            }
            base.OnTerminate(config);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // A new source has different streams, so both cached lists are emptied and get rebuilt
            // on their next read. The resolution rule is applied again because it depends on the
            // new player's frame width.
            if(propertyName == "CurrentSource")
            {
                m_AudioInformation.Clear();
                m_TextInformation.Clear();
                Dispatch(new EventHandlerT<IPlayer, DVResolution>(InternalSetResolution), new object[] { Player, Resolution });
            }
            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region IMediaPlayerExt members

        /// <summary>
        /// Returns a new object on each read. Size, aspect ratio and format stay at their defaults
        /// when there is no player or the player is stopped.
        /// </summary>
        public override IVideoInformation CurrentVideoInformation
        {
            get
            {
                VideoInformation vi = new VideoInformation();
                IPlayer player = Player;
                if((player != null) && (player.State != WorkState.Stopped))
                {
                    vi.Size = player.Size;
                    vi.AspectRatio = player.AspectRatio;
                    vi.Format = player.PreviewFormat;
                }
                return vi;
            }
            set
            {
                // Video details come only from the player, so writing this property throws.
                throw new NotSupportedException();
            }
        }

        public override IList<IAudioInformation> AudioInformations
        {
            get
            {
                // The list is built only while it is empty. If the player has no audio streams, it
                // stays empty and every read tries again.
                if(m_AudioInformation.Count == 0)
                {
                    IPlayer player = Player;
                    if(player != null)
                    {
                        IStreams<IAudioStream> streams = player.AudioStreams;
                        if(streams != null)
                        {
                            foreach(IAudioStream stream in streams)
                            {
                                AudioInformation ai = new PvrAudioInformation(stream);
                                m_AudioInformation.Add(ai);
                                Console.WriteLine("AudioInformation channels {0} type {1} format {2} language {3} ", ai.Channels, ai.Type, ai.Format, ai.Language);
                            }
                        }
                    }
                }
                return m_AudioInformation;
            }
        }

        /// <summary>
        /// Each read wraps the player's current stream in a new PvrAudioInformation. With no
        /// player, no stream list or no current stream, an empty AudioInformation is returned
        /// instead of null.
        /// </summary>
        public override IAudioInformation CurrentAudioInformation
        {
            get
            {
                IPlayer player = Player;
                if(player != null)
                {
                    IStreams<IAudioStream> streams = player.AudioStreams;
                    if(streams != null)
                    {
                        IAudioStream stream = streams.CurrentStream;
                        if(stream != null)
                        {
                            return new PvrAudioInformation(stream);
                        }
                    }
                }
                return new AudioInformation();
            }
            set
            {
                IPlayer player = Player;
                if(player == null) return;
                IStreams<IAudioStream> streams = player.AudioStreams;
                if(streams == null) return;
                // Only values from this class's own lists (PvrAudioInformation) carry a stream.
                // Any other value, or null, is ignored without notice.
                PvrAudioInformation pai = value as PvrAudioInformation;
                if(pai == null) return;
                // Choosing the stream that is already playing does nothing and raises no change
                // notification.
                if((streams.CurrentStream != null) && (streams.CurrentStream.Equals(pai.AudioStream))) return;
                streams.CurrentStream = pai.AudioStream;
                OnPropertyChanged("CurrentAudioInformation");
            }
        }

        public override IList<ITextInformation> TextInformations
        {
            get
            {
                // Built the same way as the audio list. It is cleared when CurrentSource changes
                // and rebuilt while it is empty.
                if(m_TextInformation.Count == 0)
                {
                    IPlayer player = Player;
                    if(player != null)
                    {
                        IStreams<ISubtitleStream> streams = player.SubtitleStreams;
                        if(streams != null)
                        {
                            foreach(ISubtitleStream stream in streams)
                            {
                                TextInformation ai = new PvrTextInformation(stream);
                                m_TextInformation.Add(ai);
                            }
                        }
                    }
                }
                return m_TextInformation;
            }
        }

        public override ITextInformation CurrentTextInformation
        {
            get
            {
                IPlayer player = Player;
                if(player != null)
                {
                    IStreams<ISubtitleStream> streams = player.SubtitleStreams;
                    if(streams != null)
                    {
                        ISubtitleStream stream = streams.CurrentStream;
                        if(stream != null)
                        {
                            return new PvrTextInformation(stream);
                        }
                    }
                }
                // Unlike audio, no current subtitle stream gives null, which means subtitles are
                // off.
                return null;
            }
            set
            {
                IPlayer player = Player;
                if(player == null) return;
                IStreams<ISubtitleStream> streams = player.SubtitleStreams;
                if(streams == null) return;
                PvrTextInformation ti = value as PvrTextInformation;
                // A PvrTextInformation switches to its stream. Null or any other type turns
                // subtitles off by clearing the current stream. A notification is raised only when
                // the selection really changes.
                if(ti != null)
                {
                    if((streams.CurrentStream != null) && (streams.CurrentStream.Equals(ti.SubtitleStream))) return;
                    streams.CurrentStream = ti.SubtitleStream;
                }
                else
                {
                    if(streams.CurrentStream == null) return;
                    streams.CurrentStream = null;
                }
                OnPropertyChanged("CurrentTextInformation");
            }
        }

        /// <summary>
        /// The base stores the new mute and volume values. The player takes volume as a whole
        /// number, so the value is scaled by 100 and cut off: 0.755 becomes 75.
        /// </summary>
        protected override void UpdateAudioProperties()
        {
            base.UpdateAudioProperties ();
            IPlayer player = Player;
            if(player != null)
            {
                player.IsMuted = IsMuted;
                player.Volume = (int)(Volume * 100);
            }
        }

        public int SignalStrength
        {
            get
            {
                // -1 means there is no player, not a measured strength.
                if(Player == null) return -1;
                return Player.SignalStrength;
            }
        }

        public int SignalQuality
        {
            get
            {
                if(Player == null) return -1;
                return Player.SignalQuality;
            }
        }

        /// <summary>
        /// The setter calls InternalSetResolution, which stores the value even without a player. It
        /// also raises VideoInformation, because the picture size shown may change.
        /// </summary>
        public DVResolution Resolution
        {
            get
            {
                return m_Resolution;
            }
            set
            {
                if(m_Resolution != value)
                {
                    InternalSetResolution(Player, value);
                    OnPropertyChanged("Resolution");
                    OnPropertyChanged("VideoInformation");
                }
            }
        }

        /// <summary>
        /// The wanted resolution is used only for large frames. The width is doubled when the
        /// player already runs at Quarter or ZoomQuarter. Otherwise Full is forced. Example: width
        /// 720 at Full gives 720, which is not over 1024, so Full. Width 720 at Quarter gives 1440,
        /// so the stored value is used. Width 1920 always uses the stored value. The player is set
        /// only if its resolution differs.
        /// </summary>
        private void InternalSetResolution(IPlayer player, DVResolution res)
        {
            m_Resolution = res;
            if(player != null)
            {
                DVResolution play = player.Resolution;
                int pixelSize = (play == DVResolution.ZoomQuarter || play == DVResolution.Quarter) ? 2 : 1;
                DVResolution want = ((pixelSize * player.Size.Width) > 1024) ? m_Resolution : DVResolution.Full;
                if(want != play)
                {
                    player.Resolution = want;
                }
            }
        }

        /// <summary>
        /// Like LetterBox, PreferDXVA, AudioOutput and PreferSPDIF, this keeps its value in a field
        /// and passes it to the player if one exists. It notifies only on a real change, and
        /// SyncPlayerProperties reapplies it to each new player.
        /// </summary>
        public Interlace Interlacing
        {
            get
            {
                return m_Interlacing;
            }
            set
            {
                if(m_Interlacing != value)
                {
                    m_Interlacing = value;
                    if(Player != null)
                    {
                        Player.Interlacing = value;
                    }
                    OnPropertyChanged("Interlacing");
                }
            }
        }

        public bool LetterBox
        {
            get
            {
                return m_LetterBox;
            }
            set
            {
                if(m_LetterBox != value)
                {
                    m_LetterBox = value;
                    if(Player != null)
                    {
                        Player.LetterBox = value;
                    }
                    OnPropertyChanged("LetterBox");
                }
            }
        }

        public bool PreferDXVA
        {
            get
            {
                return m_PreferDXVA;
            }
            set
            {
                if(m_PreferDXVA != value)
                {
                    m_PreferDXVA = value;
                    if(Player != null)
                    {
                        Player.PreferDXVA = value;
                    }
                    OnPropertyChanged("PreferDXVA");
                }
            }
        }

        public string[] AudioOutputs
        {
            get
            {
                IPlayer player = Player;
                // Null, not an empty array, when there is no player.
                if(player == null) return null;
                return player.AudioOutputs;
            }
        }

        public string AudioOutput
        {
            get
            {
                // With nothing configured, the player's current output is taken and cached. Later
                // reads then keep it even after the player changes.
                if((m_AudioOutput == null) && (Player != null))
                {
                    m_AudioOutput = Player.AudioOutput;
                }
                return m_AudioOutput;
            }
            set
            {
                if(m_AudioOutput != value)
                {
                    m_AudioOutput = value;
                    if(Player != null)
                    {
                        Player.AudioOutput = value;
                    }
                    OnPropertyChanged("AudioOutput");
                }
            }
        }

        public bool PreferSPDIF
        {
            get
            {
                return m_PreferSPDIF;
            }
            set
            {
                if(m_PreferSPDIF != value)
                {
                    m_PreferSPDIF = value;
                    if(Player != null)
                    {
                        Player.PreferSPDIF = value;
                    }
                    OnPropertyChanged("PreferSPDIF");
                }
            }
        }

        protected override void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnSettingsPropertyChanged(sender, e);
            if(e.PropertyName == "PreferSPDIF")
            {
                // Follows the global setting, so a change there reaches the player through the
                // PreferSPDIF setter.
                PreferSPDIF = (sender as SettingsBag).PreferSPDIF;
            }
        }

        #endregion

        #region PvrPlayer members

        /// <summary>
        /// On SetChannel, audio selection runs on a background delegate. The new channel's stream
        /// list may not be ready yet, so the selection waits first. On SetSource, every stored
        /// setting is pushed to the new player before the base does its own sync.
        /// </summary>
        protected override void SyncPlayerProperties(IPlayer player, string reason)
        {
            if(reason == "SetChannel")
            {
                new EventHandlerT(DelayedSelectPreferredAudioStream).BeginInvoke(null, null);
            }
            else if(reason == "SetSource")
            {
                player.Interlacing  = this.Interlacing;
                player.LetterBox    = this.LetterBox;
                player.PreferDXVA   = this.PreferDXVA;
                player.Volume       = (int) (this.Volume * 100);
                player.IsMuted      = this.IsMuted;
                player.AudioOutput  = this.AudioOutput;
                player.PreferSPDIF  = this.PreferSPDIF;
            }
            base.SyncPlayerProperties(player, reason);
        }

        private void DelayedSelectPreferredAudioStream()
        {
            // Runs off the UI thread. It waits one second, then passes the selection back through
            // Dispatch, because that selection reads and sets player properties.
            System.Threading.Thread.Sleep(1000);
            Dispatch(new EventHandlerT(this.SelectPreferredAudioStream));
        }

        private void SelectPreferredAudioStream()
        {
            SelectPreferredAudioStream(this, App.Current.SettingsBag.PreferredAudioLanguage, App.Current.SettingsBag.PreferredAudioFormat);
        }

        /// <summary>
        /// Goes through fallbacks in a fixed order. No streams: log and stop. One stream: take it.
        /// Then the first stream matching both the language (by display name, ignoring case) and
        /// the format. Then the first stream matching the language only. Then the first stream
        /// matching the format only. Finally, the rule at the end of this method.
        /// </summary>
        public static void SelectPreferredAudioStream(IMediaPlayer player, string preferredLanguage, AudioFormat preferredFormat)
        {
            IAudioInformation ai = player.CurrentAudioInformation;
            string language;
            IList<IAudioInformation> list = player.AudioInformations;
            if(list.Count == 0)
            {
                PTrace.DW("Found NO stream matching language {0} and/or format {1}", preferredLanguage, preferredFormat);
                return;
            }
            if(list.Count == 1)
            {
                PTrace.D1("Select the only audio stream.");
                player.CurrentAudioInformation = list[0];
                return;
            }
            foreach(IAudioInformation ai2 in list)
            {
                language = CountryHelper.Global.GetStreamLanguageName(ai2.Language);
                if(string.Compare(language, preferredLanguage, true) == 0)
                {
                    if(ai2.Format == preferredFormat)
                    {
                        PTrace.D1("Found stream matching language {0} and format {1}", preferredLanguage, preferredFormat);
                        player.CurrentAudioInformation = ai2;
                        return;
                    }
                }
            }
            foreach(IAudioInformation ai2 in list)
            {
                language = CountryHelper.Global.GetStreamLanguageName(ai2.Language);
                if(string.Compare(language, preferredLanguage, true) == 0)
                {
                    PTrace.D1("Found stream matching language {0} (format {1} instead of {2})", preferredLanguage, ai2.Format, preferredFormat);
                    player.CurrentAudioInformation = ai2;
                    return;
                }
            }
            foreach(IAudioInformation ai2 in player.AudioInformations)
            {
                if(ai2.Format == preferredFormat)
                {
                    language = CountryHelper.Global.GetStreamLanguageName(ai2.Language);
                    PTrace.D1("Found stream matching format {0} (language {1} instead of {2})", preferredFormat, language, preferredLanguage);
                    player.CurrentAudioInformation = ai2;
                    return;
                }
            }
            // Starts with the first stream. Any later stream whose raw language equals "sto"
            // (ignoring case) replaces it, so the last such stream wins. For example, with
            // languages deu, sto, sto, the third stream is chosen. The list has at least two
            // entries here, so first is never null.
            IAudioInformation first = null;
            foreach(IAudioInformation ai2 in player.AudioInformations)
            {
                if(first == null || string.Compare(ai2.Language, "sto", true) == 0)
                {
                    first = ai2;
                }
            }
            PTrace.D1("Use first stereo channel (language {0} format {1})", first.Language, first.Format);
            player.CurrentAudioInformation = first;
        }
        #endregion

        #region Member variables

        /// <summary>
        /// Stored settings that outlive any one player. Resolution and interlacing start as Full
        /// and BilinearInterlace until OnInitialize reads the settings.
        /// </summary>
        private bool m_LetterBox;
        private bool m_PreferDXVA;
        private DVResolution m_Resolution = DVResolution.Full;
        private Interlace m_Interlacing = Interlace.BilinearInterlace;
        private string m_AudioOutput;
        private bool m_PreferSPDIF;

        /// <summary>
        /// Caches built by the list getters. They stay empty until read and are emptied when
        /// CurrentSource changes.
        /// </summary>
        private List<IAudioInformation> m_AudioInformation = new List<IAudioInformation>();
        private List<ITextInformation> m_TextInformation = new List<ITextInformation>();

        #endregion
    }
}
