/*
 * Remote singleton transcoder that ends its own process when it has been idle long enough.
 * Construction sets the state to Running and schedules shutdown. A background thread waits up to
 * m_AutoshutdownTimespan on a stop event; if the wait times out, ShutdownCore is queued on the
 * thread pool. ShutdownCore stops transcodes, moves the state to Down, raises DoShutdown and calls
 * Program.DoShutdown, which releases the process's main wait. Changes to the waiting jobs, and
 * additions to the finished jobs, cancel the timer by signalling and joining the thread.
 * OnWentEmpty starts the timer again. Each state change is pushed to subscribers, and the
 * parameter members expose only the shutdown timespan.
 */
using System;
using System.Threading;

using WELTETIX.Misc.Util;
using WELTETIX.QUASL;

namespace WELTETIX.Transcode
{
    /// <summary>
    /// Remotable TranscodeServer
    /// </summary>
    public class TranscodeServer : Transcoder, ITranscodeServer, ITranscoder, ISetGetParameter
    {
        // autoshutdown params
        static private string Param_AutoshutdownTimespan = "AutoshutdownTimespan";
        /// <summary>
        /// The default is one minute; SetParameter can change it.
        /// </summary>
        private TimeSpan m_AutoshutdownTimespan = new TimeSpan(0, 1, 0);
        /// <summary>
        /// Setting this ends the timer's wait early; it is reset before each new timer thread
        /// starts.
        /// </summary>
        private ManualResetEvent m_evtStopShutdownThread = new ManualResetEvent(false);


        /// <summary>
        /// Remoting activation uses this constructor, which takes its directory from
        /// Program.SettingsDir.
        /// </summary>
        public TranscodeServer()
            : this(Program.SettingsDir)
        {
        }

        public TranscodeServer(string settingsDirectory)
            : base(settingsDirectory)
        {
            // The server starts as Running, and ScheduleShutdown moves it straight to AutoShutdown
            // until work arrives.
            StateCore = TranscodeServerState.Running;
            ScheduleShutdown();
        }

        // DoShutdown
        private EventHandler m_DoShutdown;
        public event EventHandler DoShutdown
        {
            // Synchronized accessors lock the instance, the same lock that ScheduleShutdown and
            // StopShutdownThread take.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_DoShutdown += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_DoShutdown -= value;
            }
        }

        // TranscodeServerStateChanged
        private TranscodeServerStateChangedEventHandler m_TranscodeServerStateChanged;
        public event TranscodeServerStateChangedEventHandler TranscodeServerStateChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_TranscodeServerStateChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_TranscodeServerStateChanged -= value;
            }
        }

        // State
        private static Thread m_ShutdownThread;
        private TranscodeServerState m_State;

        /// <summary>
        /// Read-only for callers; every change goes through StateCore so that subscribers are
        /// notified.
        /// </summary>
        public TranscodeServerState TranscodeServerState
        {
            get
            {
                return m_State;
            }
        }

        #region "Core"

        private TranscodeServerState StateCore
        {
            // track the state
            set
            {
                // Assigning the current value does nothing and notifies no one, for example when
                // CancelShutdown runs while the server is already Running.
                if (m_State != value)
                {
                    m_State = value;
                    if (m_TranscodeServerStateChanged != null)
                    {
                        // Each subscriber is called on its own, so one that throws does not stop
                        // the rest; it is logged and unsubscribed.
                        foreach (TranscodeServerStateChangedEventHandler Invoker in m_TranscodeServerStateChanged.GetInvocationList())
                        {
                            try
                            {
                                Invoker(this, m_State);
                            }
                            catch (System.Exception EX)
                            {
                                PTrace.DERR(EX.Message);
                                // Removing a subscriber here is allowed because GetInvocationList
                                // returned a separate array.
                                this.m_TranscodeServerStateChanged -= Invoker;
                            }
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void ScheduleShutdown()
        {
            PTrace.D1("ScheduleShutdown");

            // Only one timer thread exists at a time; if one is already running, the call returns
            // without touching the state.
            if (m_ShutdownThread != null)
                return;

            // Resetting first keeps a Set left over from an earlier cancel from ending the new
            // wait at once.
            this.m_evtStopShutdownThread.Reset();
            m_ShutdownThread = new Thread(new ThreadStart(ShutdownThread));
            m_ShutdownThread.Start();

            // here we track the state, that shutdown is scheduled..
            StateCore = TranscodeServerState.AutoShutdown;
        }

        private void CancelShutdown()
        {
            PTrace.D1("CancelShutdown");

            StopShutdownThread();

            // here we track the state, that shutdown is canceld, and we are working..
            StateCore = TranscodeServerState.Running;
        }

        private void OnDoShutdown()
        {
            if (m_DoShutdown != null)
                m_DoShutdown(this, EventArgs.Empty);

            // Local DoShutdown subscribers run first, and then the process main loop is released.
            Program.DoShutdown(this, EventArgs.Empty);
        }

        private void ShutdownThread()
        {
            PTrace.D1("ShutdownThread started");

            // wait for the event and if timed-out we will do the shutdown
            if (!m_evtStopShutdownThread.WaitOne(m_AutoshutdownTimespan, false))
            {
                PTrace.D1("Timeout - Enqueue ShutdownCore Method");
                // This is queued rather than called here, because ShutdownCore calls
                // StopShutdownThread, which joins this very thread and would never return if run
                // on it.
                ThreadPool.QueueUserWorkItem(new WaitCallback(ShutdownCore));
            }
            PTrace.D1("ShutdownThread done");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void StopShutdownThread()
        {
            if (m_ShutdownThread != null)
            {
                PTrace.D1("Stop ShutdownThread");

                // The thread is signalled, then joined until it exits, then cleared so that
                // ScheduleShutdown can start a fresh one.
                m_evtStopShutdownThread.Set();
                m_ShutdownThread.Join();
                m_ShutdownThread = null;
            }
        }

        /// <summary>
        /// Returns to the remote caller right away; the actual work runs on the thread pool.
        /// </summary>
        public void Shutdown()
        {
            // All remote calls should return "ASAP". Do the job in a seperate thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ShutdownCore));
        }

        public void ShutdownCore(object stateInfo)
        {
            // Stopping the timer first means it cannot fire while transcodes are being stopped.
            StopShutdownThread();

            // the process is real shutting down so stop all running transcodes..
            Stop();

            StateCore = TranscodeServerState.Down;
            OnDoShutdown();
        }

        protected override void Dispose(bool disposing)
        {
            // The waiting thread is ended before the base class releases its resources.
            StopShutdownThread();

            base.Dispose(disposing);
        }


        #region "Overrides"
        protected override void OnWaitingJobsChanged(JobsChangedType Type, ITranscodeJob[] Jobs)
        {
            PTrace.D1("OnWaitingJobsChanged");
            // Any change to the waiting jobs counts as activity and cancels the idle timer.
            CancelShutdown();
            base.OnWaitingJobsChanged(Type, Jobs);
            PTrace.D1("OnWaitingJobsChanged Exit");
        }

        protected override void OnFinishedJobsChanged(JobsChangedType Type, ITranscodeJob[] Jobs)
        {
            PTrace.D1("OnFinishedJobsChanged");
            // Only additions to the finished list cancel the timer; other change types leave it
            // running.
            if (Type == JobsChangedType.Add)
                CancelShutdown();

            base.OnFinishedJobsChanged(Type, Jobs);
            PTrace.D1("OnFinishedJobsChanged Exit");
        }

        protected override void OnActiveJobChanged(ITranscodeJob OldJob, ITranscodeJob NewJob, ITranscodeJob FinishedJob)
        {
            PTrace.D1("OnActiveJobChanged");
            base.OnActiveJobChanged(OldJob, NewJob, FinishedJob);
            PTrace.D1("OnActiveJobChanged Exit");
        }

        protected override void OnWentEmpty()
        {
            // When the job queue empties, the idle countdown starts again.
            ScheduleShutdown();
        }

        #endregion

        #endregion

        #region "MyPSI Parameters"

        ParameterInfo[] m_ParameterInfos = null;
        public WELTETIX.Misc.Util.ParameterInfo[] GetParameterInfos()
        {
            // Built once on first call; later calls return the same array.
            if (m_ParameterInfos == null)
            {
                m_ParameterInfos = new ParameterInfo[] { 
                    new ParameterInfo(TranscodeServer.Param_AutoshutdownTimespan, typeof(System.TimeSpan))
                };
            }
            return m_ParameterInfos;
        }

        /// <summary>
        /// The new keyword hides the inherited member, so code holding a Transcoder-typed reference
        /// calls the base version instead.
        /// </summary>
        new public void SetParameter(string Name, object Value)
        {
            if (Name == Param_AutoshutdownTimespan)
            {
                // A value that is not a TimeSpan throws InvalidCastException. While in
                // AutoShutdown, setting 5 minutes stops the current wait and starts a full new
                // 5-minute one; while Running, the new value applies at the next schedule.
                m_AutoshutdownTimespan = (System.TimeSpan)Value;
                if (m_State == TranscodeServerState.AutoShutdown) { StopShutdownThread(); ScheduleShutdown(); }
            }
            else
                throw new System.ArgumentException("Unknown Parameter", Name);
        }

        /// <summary>
        /// Any name other than the timespan parameter throws ArgumentException, the same as in
        /// SetParameter.
        /// </summary>
        new public object GetParameter(string Name)
        {
            if (Name == Param_AutoshutdownTimespan)
                return m_AutoshutdownTimespan;
            else
                throw new System.ArgumentException("Unknown Parameter", Name);
        }

        /// <summary>
        /// Returns a snapshot holding only the current shutdown timespan.
        /// </summary>
        new public Parameter[] GetParameters()
        {
            return new Parameter[]
                    {
                        new Parameter(TranscodeServer.Param_AutoshutdownTimespan,
                                      m_AutoshutdownTimespan
                                      )
                    };
        }
        #endregion
    }

}
