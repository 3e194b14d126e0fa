/*
 * Adds timeshift control on top of the information player. Timeshift on or off is asked of the
 * player and set through it. Position, minimum and maximum come from the player, scaled by 10000,
 * and are -1 while timeshift is off. The folder, maximum duration and autostart flag are cached
 * from the global settings. The caches are reset when those settings change and pushed to the
 * player on each new source. Changing source while timeshifting asks the user first. Afterwards,
 * timeshift is restarted if it was on or autostart is set.
 */
using System.Windows;
using System.ComponentModel;
using WELTETIX.QUASL;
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
using WELTETIX.Translation;

using WELTETIX.Misc.Windows;

namespace TvApp
{
    public class PvrPlayerTimeshift : PvrPlayerInformation
    {
        public PvrPlayerTimeshift(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// The base starts playback first. Timeshift is turned on only when autostart is set.
        /// </summary>
        public override void Run()
        {
            base.Run();
            if (Player != null)
            {
                // IMPORTANT: For whatever reason real record persists to work if
                // we set the timeshift mode before starting the playback. Sigh!
                if (TimeshiftAutostart) IsTimeshift = TimeshiftAutostart;
            }
        }
        public override object Source
        {
            get
            {
                return base.Source;
            }
            set
            {
                // If we are timeshifting then asking the user is the right thing...
                bool isTimeshift = IsTimeshift;
                if (isTimeshift)
                {
                    MessageBoxResult res = WELTETIX.WPFCore.MessageBox.Show("Tv.StopTimeshift", null, Translator.Global.Localize("TV.StopTimeshift"), Translator.Global.Localize("App.Caption"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    // If the user declines, the source is left unchanged and timeshift keeps
                    // running.
                    if (res != MessageBoxResult.Yes) return;
                    IsTimeshift = false;
                }

                // Ok, we have to do it!

                // Set the new source and run...
                base.Source = value;

                // The base.Source automatically redirects to Run if
                // a) it is a new source AND b) we were running before
                // so respawn the timeshift...
                bool besure = isTimeshift | TimeshiftAutostart;
                if (besure) IsTimeshift = besure;
            }
        }

        /// <summary>
        /// Sources from outside never ask the user. If timeshift is on, it is stopped, base.Source
        /// is set directly to skip this class's prompt, playback is restarted, and timeshift is
        /// turned on again. Device channels are first turned into a Channel from the channel
        /// manager.
        /// </summary>
        protected override void SetSourceFromExternDispatched(IChannelBase channel)
        {
            if (!IsTimeshift)
            {
                base.SetSourceFromExternDispatched(channel);
            }
            else
            {
                IsTimeshift = false;

                if (channel is IDeviceChannel)
                {
                    channel = ChannelHelper.DeviceChannel2Channel(App.Current.TvContext.ChannelManager, channel, typeof(Channel));
                }

                base.Source = channel;
                Run();
                IsTimeshift = true;
            }
        }

        /// <summary>
        /// The setter does not raise a change notification itself. The player reports the mode
        /// change through the callback, which raises IsTimeshift.
        /// </summary>
        public override bool IsTimeshift
        {
            get
            {
                if (Player == null) return false;
                return Player.IsTimeshiftMode;
            }
            set
            {
                if (Player != null)
                {
                    Player.SetTimeshiftMode(value, OnPlayerTimeshiftModeChanged);
                }
            }
        }

        /// <summary>
        /// Positions are the player's value times 10000: player value 5 gives 50000, and 50000
        /// written back gives 5. Writes while timeshift is off are ignored.
        /// </summary>
        public override long CurrentPosition
        {
            get
            {
                if (!IsTimeshift) return -1;
                return Player.CurrentPosition * 10000;
            }
            set
            {
                if (IsTimeshift)
                {
                    Player.CurrentPosition = value / 10000;
                    OnPropertyChanged("CurrentPosition");
                }
            }
        }

        public override long MinPosition
        {
            get
            {
                if (!IsTimeshift) return -1;
                return Player.MinPosition * 10000;
            }
        }

        public override long MaxPosition
        {
            get
            {
                if (!IsTimeshift) return -1;
                return Player.MaxPosition * 10000;
            }
        }

        /// <summary>
        /// The offset counts forward from the start of the buffer, forward or backward from the
        /// current position, or back from the end. Example: end at 900000 with offset 100000 gives
        /// 800000. Other seek types do nothing.
        /// </summary>
        public override void SetPosition(long offset, SeekType type)
        {
            switch (type)
            {
                case SeekType.SeekTimeshiftBegin:
                    CurrentPosition = MinPosition + offset;
                    break;
                case SeekType.SeekCurrent:
                    CurrentPosition += offset;
                    break;
                case SeekType.SeekTimeshiftEnd:
                    CurrentPosition = MaxPosition - offset;
                    break;
            }
        }

        /// <summary>
        /// Runs after the base has pushed the general settings, then adds the timeshift folder,
        /// buffer and duration.
        /// </summary>
        protected override void SyncPlayerProperties(IPlayer player, string reason)
        {
            base.SyncPlayerProperties(player, reason);
            if (reason == "SetSource")
            {
                SetupTimeshiftParameter(player);
            }
        }

        protected override void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnSettingsPropertyChanged(sender, e);
            // Clearing a cache (null or -1) makes the next read take the new setting. Changes to
            // other settings return early without touching the player.
            switch (e.PropertyName)
            {
                case "TimeshiftFolderPath":
                    m_TimeshiftPath = null;
                    break;
                case "TimeshiftMaxDuration":
                    m_TimeshiftDuration = -1;
                    break;
                case "TimeshiftAutostart":
                    m_TimeshiftAutostart = -1;
                    break;
                default:
                    return;
            }
            SetupTimeshiftParameter(Player);
        }

        private void SetupTimeshiftParameter(IPlayer player)
        {
            // Assigned before the null check. It is only used inside the check.
            IPvrChannelObj player2 = player;
            if (player != null)
            {
                if (string.IsNullOrEmpty(m_TimeshiftPath))
                {
                    m_TimeshiftPath = App.Current.SettingsBag.TimeshiftFolderPath;
                }
                if (m_TimeshiftDuration < 0)
                {
                    m_TimeshiftDuration = (int)App.Current.SettingsBag.TimeshiftMaxDuration.TotalSeconds;
                }

                player2.TimeshiftDirectory = m_TimeshiftPath;
                // The buffer size is set to 0, while the duration is passed in whole seconds: 90
                // minutes becomes 5400.
                player2.TimeshiftBufferSize = 0;
                player2.TimeshiftDuration = m_TimeshiftDuration;
            }
        }

        /// <summary>
        /// Cached as -1 for not yet read, 0 for off and 1 for on. It is read again from settings
        /// after OnSettingsPropertyChanged resets it.
        /// </summary>
        private bool TimeshiftAutostart
        {
            get
            {
                if (m_TimeshiftAutostart < 0)
                {
                    m_TimeshiftAutostart = App.Current.SettingsBag.TimeshiftAutostart ? 1 : 0;
                }
                return m_TimeshiftAutostart > 0;
            }
        }

        private void OnPlayerTimeshiftModeChanged(object sender, object result)
        {
            OnPropertyChanged("IsTimeshift");
        }

        private string m_TimeshiftPath;
        private int m_TimeshiftDuration = -1;
        private int m_TimeshiftAutostart = -1;
    }
 }
