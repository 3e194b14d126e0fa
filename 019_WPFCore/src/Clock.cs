/*
 * Drives an analog clock control from the system time: a one-second DispatcherTimer, started the
 * first time the template is applied, copies the current second, minute and hour into private
 * fields, and each setter raises PropertyChanged for its own value and for the hand angles derived
 * from it. The control makes itself its own DataContext, so its template binds to Hour, Minute,
 * Second, Now and the angle properties directly. Setters skip unchanged values, so most ticks
 * notify only Second, SecondAngle and Now.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WELTETIX.WPFCore
{
    public class Clock : Control, System.ComponentModel.INotifyPropertyChanged
    {
		#region Dependency Property & CLR Property

        // Hour
        private int m_Hour;
        public int Hour
        {
            get { return m_Hour; }
            private set
            {
                if (m_Hour == value) return;
                m_Hour = value;
                OnPropertyChanged("Hour");
                // HourAngle is derived from Hour, so bindings to it must be told as well.
                OnPropertyChanged("HourAngle");
            }
        }

        // Minute
        private int m_Minute;
        public int Minute
        {
            get { return m_Minute; }
            private set
            {
                if (m_Minute == value) return;
                m_Minute = value;
                OnPropertyChanged("Minute");
                OnPropertyChanged("MinuteAngle");
                // HourAngle also moves with the minute, so it is raised here too; at 14:45 it is
                // 14 % 12 * 30 + 45 / 2 = 60 + 22 = 82 degrees, the integer division dropping the
                // half degree.
                OnPropertyChanged("HourAngle");
            }
        }

        // Second
        private int m_Second;
        public int Second
        {
            get { return m_Second; }
            private set
            {
                if (m_Second == value) return;
                m_Second = value;
                OnPropertyChanged("Second");
                OnPropertyChanged("SecondAngle");
            }
        }

        public DateTime Now
        {
            get { return DateTime.Now; }
        }

        public double HourAngle
        {
            get { return m_Hour % 12 * 30 + m_Minute / 2; }
        }

        public double MinuteAngle
        {
            // Six degrees per minute: 45 minutes gives 270.
            get { return m_Minute * 6; }
        }

        public double SecondAngle
        {
            get { return m_Second * 6; }
        }

        public bool DisplaySecond { get; set; }

		#endregion // Dependency Property & CLR Property

		#region Event Method

        static Clock()
        {
            // Points default style lookup at a style keyed by the Clock type, which supplies the
            // template.
            FrameworkElement.DefaultStyleKeyProperty
                .OverrideMetadata(typeof(Clock), new FrameworkPropertyMetadata(typeof(Clock)));
            // Excludes the clock from Tab-key focus navigation.
            IsTabStopProperty
                .OverrideMetadata(typeof(Clock), new FrameworkPropertyMetadata(false));
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            DateTime time = DateTime.Now;
            Second = time.Second;
            Minute = time.Minute;
            Hour = time.Hour;
            // Now is read fresh on every get, so it is raised on each tick unconditionally.
            OnPropertyChanged("Now");
        }

        public override void OnApplyTemplate()
        {
            // Making the control its own DataContext lets the template's bindings resolve against
            // these properties.
            this.DataContext = this;

            base.OnApplyTemplate();
            // Filling the fields at once means the hands show the current time before the first
            // one-second tick.
            OnTimerTick(this, EventArgs.Empty);

            // The null check keeps a reapplied template from starting a second timer.
            if (m_Timer == null)
            {
                m_Timer = new DispatcherTimer();
                m_Timer.Interval = new TimeSpan(0, 0, 1);
                m_Timer.Tick += new EventHandler(OnTimerTick);
                m_Timer.Start();
            }
        }

		/// <summary>
		/// This is a simple call the INotifyPropertyChanged interface's PropertyChanged event.
		/// </summary>
        /// <param name="propertyName"></param>
		private void OnPropertyChanged(string propertyName)
		{
            if (PropertyChanged != null) PropertyChanged(this,
                new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

        #endregion // Event Method

		#region INotifyPropertyChanged Member

		/// <summary>
		/// This property change event handler.
		/// </summary>
		[field: NonSerializedAttribute()]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		#endregion // INotifyPropertyChanged Member

		#region Private Member Variable

        private DispatcherTimer m_Timer;

		#endregion // Private Member Variable
    }
}
