/*
 * Wraps a named system mutex in lock and unlock calls, plus a guard that locks on construction and
 * unlocks once on Dispose.
 */
using System;
using System.Threading;

namespace WELTETIX.Misc.Util
{
    /// <summary>A named, re-entrant mutex shared by every user of the same name.</summary>
    public class MutexLock : IDisposable
    {
        private readonly Mutex m_Mutex;

        /// <summary>
        /// The mutex is opened or created without taking ownership.
        /// </summary>
        public MutexLock(string name) { m_Mutex = new Mutex(false, name); }

        public void Lock() { TryLock(Timeout.Infinite); }

        public bool TryLock(int msTimeout)
        {
            // An abandoned mutex still passes ownership to this thread, so it counts as acquired.
            try { return m_Mutex.WaitOne(msTimeout, false); }
            catch (AbandonedMutexException) { return true; }
        }

        public void Unlock() { m_Mutex.ReleaseMutex(); }

        public void Dispose() { m_Mutex.Close(); }
    }

    /// <summary>Holds a MutexLock from construction until Dispose.</summary>
    public class MutexAutoLock : IDisposable
    {
        private MutexLock m_Lock;

        public MutexAutoLock(MutexLock mutexLock)
        {
            mutexLock.Lock();
            m_Lock = mutexLock;
        }

        public void Dispose()
        {
            // The field is cleared first so a second Dispose does not release the mutex again.
            MutexLock l = m_Lock;
            m_Lock = null;
            if (l != null) l.Unlock();
        }
    }
}
