/*
 * Implements the IAsyncResult pattern: a worker completes the object once with a result or an
 * exception, which sets the wait handle if one exists and then runs the callback, and EndInvoke
 * blocks on that handle before returning or rethrowing. ProgressiveAsyncResult adds a stop flag
 * that the worker is expected to poll, and a progress callback it can call.
 */
using System;
using System.Threading;

namespace WELTETIX.Misc.Util
{
    /// <summary>An IAsyncResult completed by the worker with a result or an exception; EndInvoke waits and returns or rethrows.</summary>
    public class AsyncResult<TResult> : IAsyncResult
    {
        private readonly AsyncCallback m_Callback;
        private readonly object m_State;
        private int m_Completed; // 0 pending, 1 synchronously, 2 asynchronously
        private ManualResetEvent m_Event;
        private Exception m_Exception;
        private TResult m_Result;

        public AsyncResult(AsyncCallback asyncCallback, object state)
        {
            m_Callback = asyncCallback;
            m_State = state;
        }

        public object AsyncState { get { return m_State; } }
        public bool CompletedSynchronously { get { return Thread.VolatileRead(ref m_Completed) == 1; } }
        public bool IsCompleted { get { return Thread.VolatileRead(ref m_Completed) != 0; } }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // The event is created only on demand; if two threads race, CompareExchange keeps
                // the first event and the other thread closes its own. If completion came before
                // the event existed, Complete found it null and did not set it, so it is set here.
                if (m_Event == null)
                {
                    var e = new ManualResetEvent(false);
                    if (Interlocked.CompareExchange(ref m_Event, e, null) != null) e.Close();
                    else if (IsCompleted) m_Event.Set();
                }
                return m_Event;
            }
        }

        public void SetAsCompleted(TResult result, bool completedSynchronously)
        {
            m_Result = result;
            Complete(null, completedSynchronously);
        }

        public void SetAsCompleted(Exception exception, bool completedSynchronously)
        {
            Complete(exception, completedSynchronously);
        }

        private void Complete(Exception exception, bool completedSynchronously)
        {
            // The exception is stored before the state flips, and the interlocked write publishes
            // it, so a thread that sees IsCompleted also sees the exception.
            m_Exception = exception;
            // Only the first completion can move the state from 0 to 1 or 2; any later call finds
            // a non-zero state and throws.
            if (Interlocked.CompareExchange(ref m_Completed, completedSynchronously ? 1 : 2, 0) != 0)
                throw new InvalidOperationException("The result can only be set once.");
            if (m_Event != null) m_Event.Set();
            if (m_Callback != null) m_Callback(this);
        }

        /// <summary>Waits for completion; returns the result or rethrows the worker's exception.</summary>
        public TResult EndInvoke()
        {
            // When already complete, no wait handle is created at all.
            if (!IsCompleted)
            {
                AsyncWaitHandle.WaitOne();
            }
            // Throwing the stored object again replaces its stack trace with this point.
            if (m_Exception != null) throw m_Exception;
            return m_Result;
        }
    }

    public delegate void ASyncResultProgressCallback(IProgressiveAsyncResult sender, double progress, object data);

    /// <summary>An asynchronous operation that reports progress and can be asked to stop.</summary>
    public interface IProgressiveAsyncResult : IAsyncResult
    {
        bool IsStopRequired { get; }
        void Stop();
    }

    public class ProgressiveAsyncResult<TResult> : AsyncResult<TResult>, IProgressiveAsyncResult
    {
        /// <summary>
        /// Volatile so the worker's polls see a Stop set from another thread.
        /// </summary>
        private volatile bool m_StopRequired;

        public ProgressiveAsyncResult(AsyncCallback asyncCallback, object state, ASyncResultProgressCallback progressCallback)
            : base(asyncCallback, state)
        {
            ProgressCallback = progressCallback;
        }

        public ASyncResultProgressCallback ProgressCallback { get; private set; }
        public bool IsStopRequired { get { return m_StopRequired; } }
        /// <summary>Asks the worker to stop; the worker polls IsStopRequired and completes.</summary>
        public void Stop() { m_StopRequired = true; }
    }
}
