/*
 * Runs a result-returning job on one background thread at a time and raises Finished with its
 * result on that thread. The generic subclass captures a per-run argument and goes through the
 * same Start.
 */
using System;
using System.Threading;

namespace WELTETIX.Misc.Util
{
    /// <summary>Runs a job returning a result code on a background thread and reports the code through Finished.</summary>
    public class SimpleThreadJob
    {
        private readonly Func<int> m_Job;
        private Thread m_Thread;

        public SimpleThreadJob(Func<int> job) { m_Job = job; }

        public event EventHandlerT<int> Finished;

        /// <returns>false when the job is already running.</returns>
        public bool Run() { return Start(m_Job); }

        protected bool Start(Func<int> job)
        {
            lock (this)
            {
                // A second Run while the thread is alive returns false; once it has ended, a new
                // thread replaces it.
                if (m_Thread != null && m_Thread.IsAlive) return false;
                m_Thread = new Thread(() =>
                {
                    int result = job();
                    // The handler is copied first, so an unsubscribe between the check and the
                    // call cannot lead to a null call.
                    var h = Finished;
                    if (h != null) h(result);
                });
                m_Thread.IsBackground = true;
                m_Thread.Start();
                return true;
            }
        }

        public void Abort()
        {
            Thread t = m_Thread;
            if (t != null && t.IsAlive) t.Abort();
        }
    }

    public class SimpleThreadJob<T> : SimpleThreadJob
    {
        private readonly Func<T, int> m_Job;

        public SimpleThreadJob(Func<T, int> job) : base(null) { m_Job = job; }

        public bool Run(T arg) { return Start(() => m_Job(arg)); }
    }
}
