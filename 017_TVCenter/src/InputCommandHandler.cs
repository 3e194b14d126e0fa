/*
 * Collects digit keys from a destination element's PreviewKeyDown events and turns them into a
 * channel-select command. Each accepted key adds to a pending buffer and restarts a dispatcher
 * timer. Flush runs the command on the destination and clears the buffer when the timer fires,
 * when P is pressed, or when the input reaches MaxInput. InputCommand and the padded and
 * channel-name previews are exposed for binding. With major/minor ids enabled, one separator is
 * allowed, which raises the limit and lengthens the wait.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WELTETIX.Misc.Util;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.Translation;

namespace TvApp
{
    public class InputCommandHandler : DependencyObject, System.ComponentModel.INotifyPropertyChanged
    {
        public InputCommandHandler()
        {
            long defaultInterval = App.Current.SettingsBag.InputDefaultInterval;

            this.m_DefaultTimerInterval = TimeSpan.FromMilliseconds(defaultInterval);
            // The extended interval is used after a separator; a 1500 ms setting gives 2250 ms.
            this.m_ExtendedTimerInterval = TimeSpan.FromMilliseconds(defaultInterval + 750);
   
            this.m_Timer = new DispatcherTimer();

            this.m_Timer.Interval = this.m_DefaultTimerInterval;
            this.m_Timer.Tick += new EventHandler(this.OnInputDoneTimer);
        }

        public static readonly DependencyProperty InputCommandProperty = DependencyProperty.Register("InputCommand", typeof(string), typeof(InputCommandHandler), new UIPropertyMetadata(null));

        public string InputCommand
        {
            get
            {
                return (string)GetValue(InputCommandProperty);
            }
            set
            {
                SetValue(InputCommandProperty, value);
            }
        }

        /// <summary>
        /// Pads the command with '-' up to MaxInput, so "12" with a limit of 4 shows "12--". The
        /// limit is read from the pending buffer, so after a separator it grows to 9.
        /// </summary>
        public string IntermediateInputCommand
        {
            get
            {
                string input = InputCommand;
                int inputPadding = this.MaxInput - input.Length;
                while (inputPadding-- > 0)
                {
                    input += '-';
                }
                return input;
            }
        }

        public string IntermediateInputChannelName
        {
            get
            {
                // Input2Index returns -1 for unparsable input, so empty or unknown numbers fall
                // into the range check and show the localized not-installed text.
                int channelIndex = InputCommandHandler.Input2Index(this.InputCommand);
                IChannelList channelList = App.Current.TvContext.ChannelList;
                if (channelIndex < 0 || channelIndex >= channelList.Count)
                {
                    return Translator.Global.Localize("Channel.NotInstalled");
                }
                IChannelBase channel = App.Current.TvContext.ChannelList[channelIndex];
                return channel.DisplayName;
            }
        }

        /// <summary>
        /// Passing the current element again does nothing. Switching, or passing null, clears
        /// pending input and unhooks the old element before hooking the new one, so at most one
        /// element feeds this handler.
        /// </summary>
        public void SetDestination(UIElement dest)
        {
            if (this.m_Destination == dest)
            {
                return;
            }
            if (this.m_Destination != null)
            {
                this.Reset();
                this.m_Destination.PreviewKeyDown -= new KeyEventHandler(this.OnPreviewKeyDown);
                this.m_Destination = null;
            }
            if (dest != null)
            {
                this.m_Destination = dest;
                this.m_Destination.PreviewKeyDown += new KeyEventHandler(this.OnPreviewKeyDown);
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Do not handle keys intended for the textboxes
            if (e.OriginalSource is TextBox)
            {
                return;
            }

            // Any pending timeout is cancelled first. Every path below either restarts it,
            // flushes, or leaves a buffer that is empty or was just cleared.
            if (this.m_Timer.IsEnabled)
            {
                this.m_Timer.Stop();
            }

            TimeSpan interval = this.m_DefaultTimerInterval;

            // Keypad and top-row digit keys are consecutive in the Key enum, so subtracting the 0
            // key gives the digit; NumPad7 becomes "7".
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                this.m_InputTemp += ((int)e.Key - (int)Key.NumPad0).ToString();
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                this.m_InputTemp += ((int)e.Key - (int)Key.D0).ToString();
            }
            else if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                // Backspace or Delete on an empty buffer is left unhandled, so the key reaches
                // other handlers.
                if (this.m_InputTemp.Length == 0)
                {
                    return;
                }
                this.m_InputTemp = this.m_InputTemp.Remove(this.m_InputTemp.Length - 1);
            }
            else if (e.Key == Key.P)
            {
                // P confirms at once instead of waiting for the timer; on an empty buffer it is
                // left unhandled.
                if (this.m_InputTemp.Length == 0)
                {
                    return;
                }
                Flush();
                e.Handled = true;
                return;
            }
            else if (IsMajorMinorChannelSeparatorKey(e.Key) && App.Current.SettingsBag.UseMajorMinorChannelIds)
            {
                //Only accept separator keypress if alpha-numeric value has been pressed before.
                if (this.m_InputTemp.Length == 0)
                {
                    return;
                }

                if (App.Current.SettingsBag.UseMajorMinorChannelIds)
                {
                    // need to wait a little longer to accumulate the minor
                    interval = this.m_ExtendedTimerInterval;
                }

                // allow only one '.' per channel number
                if (this.m_InputTemp.LastIndexOf('.') < 0)
                {
                    // allow separator
                    this.m_InputTemp += '.';
                }
            }
            else
            {
                // Any other key drops pending digits without selecting a channel and is never
                // marked handled.
                if (this.m_InputTemp.Length != 0)
                {
                    // key is used for completely different action
                    this.Reset();
                }
                return;
            }

            // From here the key was accepted: the buffer is published and the key is marked
            // handled.
            this.InputCommand = this.m_InputTemp;
            e.Handled = true;

            // Reaching the limit flushes immediately: with a limit of 4, the fourth digit of
            // "1234" selects at once. After a separator the limit is 9, so "12.3456" still waits
            // for the timer.
            bool bIsNotifyHandlingRequired = this.m_InputTemp.Length < this.MaxInput;

            this.OnPropertyChanged("IntermediateInputCommand");
            this.OnPropertyChanged("IntermediateInputChannelName");

            if (!bIsNotifyHandlingRequired)
            {
                this.Flush();
            }

            if (bIsNotifyHandlingRequired)
            {
                this.m_Timer.Interval = interval;
                this.m_Timer.Start();
            }
        }

        /// <summary>
        /// The base limit is 4 unless set. Once the buffer holds '.', the four minor digits and the
        /// separator are added: 4 + 4 + 1 = 9.
        /// </summary>
        public int MaxInput
        {
            get
            {
                int dotIndex = this.m_InputTemp.IndexOf('.');

                if (dotIndex >= 0)
                {
                    //Included separator character in count
                    return this.m_MaxInputCount + InputCommandHandler.c_ChannelMinorDigits + 1;
                }
                else
                {
                    return this.m_MaxInputCount;
                }
            }
            set
            {
                this.m_MaxInputCount = value;
            }
        }

        private void OnInputDoneTimer(object sender, EventArgs e)
        {
            // A DispatcherTimer keeps ticking until stopped, so it is stopped first to flush only
            // once per pause.
            this.m_Timer.Stop();
            this.Flush();
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private bool IsMajorMinorChannelSeparatorKey(Key code)
        {
            // '*' , 's', '.'
            return code == Key.MediaStop || code == Key.S || code == Key.Decimal || code == Key.OemPeriod;
        }

        /// <summary>
        /// The pending text is the command parameter and the destination is the target.
        /// PropertyChanged is raised for InputCommand because setting the dependency property alone
        /// does not notify INotifyPropertyChanged listeners.
        /// </summary>
        private void Flush()
        {
            if (this.m_InputTemp.Length == 0)
            {
                return;
            }
            this.InputCommand = this.m_InputTemp;
            TransportControl.CmdChannelSelect.Execute(this.m_InputTemp, this.m_Destination);
            this.OnPropertyChanged("InputCommand");
            this.Reset();
        }

        private void Reset()
        {
            this.m_InputTemp = string.Empty;
        }

        /// <summary>
        /// Converts typed text to a zero-based channel index, or -1 when parsing fails. Without
        /// major/minor ids the number is one-based, so "7" gives 6 and "0" gives -1.
        /// </summary>
        public static int Input2Index(string input)
        {
            int channelIndex = -1;
            if (App.Current.SettingsBag.UseMajorMinorChannelIds)
            {
                int major;
                int minor;
                if (ChannelHelper.String2ChannelNo(input, out major, out minor))
                {
                    channelIndex = App.Current.TvContext.ChannelList.IndexOf(major, minor);
                }
            }
            else
            {
                int inputValue;
                if (Int32.TryParse(input, out inputValue) == true)
                {
                    channelIndex = inputValue - 1;
                }
            }

            return channelIndex;
        }

        private const int c_ChannelMinorDigits = 4;

        /// <summary>
        /// Digits typed since the last flush or reset; shared by the key handler, MaxInput and
        /// Flush.
        /// </summary>
        private string m_InputTemp = string.Empty;
        private int m_MaxInputCount = 4;
        private TimeSpan m_DefaultTimerInterval;
        private TimeSpan m_ExtendedTimerInterval;
        private UIElement m_Destination;
        private DispatcherTimer m_Timer;
    }
}
