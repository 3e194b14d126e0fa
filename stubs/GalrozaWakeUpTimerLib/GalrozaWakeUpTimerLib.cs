// Stands in for Interop.GalrozaWakeUpTimerLib, the COM wake-up timer that wakes the PC for a recording. This machine
// has none: the timer says it is not available, and only keeps the time and state it is given.
using System;

namespace Interop.GalrozaWakeUpTimerLib
{
    public interface IWakeUpTimer
    {
        bool Available { get; }
        bool Enabled { get; }
        DateTime Time { get; set; }
        void Start();
        void Stop();
    }

    public class WakeUpTimerClass : IWakeUpTimer
    {
        public bool Available { get { return false; } }
        public bool Enabled { get; private set; }
        public DateTime Time { get; set; }
        public void Start() { Enabled = true; }
        public void Stop() { Enabled = false; }
    }
}
