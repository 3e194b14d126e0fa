/*
 * Runs ICmd commands one at a time on a single background thread that the first AddCommand starts.
 * A new command is shown each waiting entry through its Filter, which can drop waiting entries or
 * end the scan early; dropped entries complete with a null result and no callback. The worker
 * takes entries in order, runs Execute, and completes the entry, calling the owner's callback with
 * the result. Dispose stops the running command, completes the waiting ones with null, and lets
 * the worker end.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace WELTETIX.Misc.Util
{
    /// <summary>A command executed by a CommandQueue.</summary>
    public interface ICmd
    {
        object Execute();
        void Stop();
        /// <summary>Called on a new command for each command still waiting in the queue.</summary>
        CommandQueue.Filter Filter(ICmd other);
    }

    /// <summary>Executes commands one after the other on a worker thread. The IAsyncResult of a command carries its result as AsyncState.</summary>
    public class CommandQueue : IDisposable
    {
        /// <summary>None: keep the waiting command and look further. Replace: drop the waiting command. Accept: queue the new one without looking further.</summary>
        public enum Filter { None, Replace, Accept }

        /// <summary>
        /// Serves both as the queued item and as the IAsyncResult handed back, so callers wait on
        /// Done and read the result from AsyncState.
        /// </summary>
        private class Entry : IAsyncResult
        {
            public ICmd Cmd; public object Owner; public EventHandlerT<object, object> Callback;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public object Result; public volatile bool Completed;
            public object AsyncState { get { return Result; } }
            public WaitHandle AsyncWaitHandle { get { return Done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return Completed; } }
            public void Complete(object result, bool notify)
            {
                Result = result; Completed = true; Done.Set();
                if (notify && Callback != null) Callback(Owner, result);
            }
        }

        private readonly LinkedList<Entry> m_Queue = new LinkedList<Entry>();
        private Thread m_Thread;
        private Entry m_Current;
        private bool m_Disposed;

        public IAsyncResult AddCommand(ICmd cmd, object owner, EventHandlerT<object, object> callback)
        {
            var entry = new Entry { Cmd = cmd, Owner = owner, Callback = callback };
            var dropped = new List<Entry>();
            lock (m_Queue)
            {
                if (m_Disposed) throw new ObjectDisposedException("CommandQueue");
                // The next node is saved before a possible Remove, so the walk carries on past a
                // removed node.
                for (var node = m_Queue.First; node != null; )
                {
                    var next = node.Next;
                    Filter f = cmd.Filter(node.Value.Cmd);
                    if (f == Filter.Accept) break;
                    if (f == Filter.Replace) { dropped.Add(node.Value); m_Queue.Remove(node); }
                    node = next;
                }
                m_Queue.AddLast(entry);
                if (m_Thread == null)
                {
                    m_Thread = new Thread(Worker) { IsBackground = true, Name = "CommandQueue" };
                    m_Thread.Start();
                }
                Monitor.PulseAll(m_Queue);
            }
            // Dropped entries are completed outside the lock and without their callback, so anyone
            // waiting on them wakes with a null result.
            foreach (var d in dropped) d.Complete(null, false);
            return entry;
        }

        private void Worker()
        {
            while (true)
            {
                Entry entry;
                lock (m_Queue)
                {
                    while (m_Queue.Count == 0 && !m_Disposed) Monitor.Wait(m_Queue);
                    // After Dispose the queue has already been emptied, so the worker simply
                    // leaves.
                    if (m_Disposed) return;
                    entry = m_Queue.First.Value;
                    m_Queue.RemoveFirst();
                    m_Current = entry;
                }
                object result = null;
                // An exception from Execute is only traced; the entry then completes with a null
                // result.
                try { result = entry.Cmd.Execute(); }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("CommandQueue: " + ex); }
                // Cleared under the lock so Dispose, which reads m_Current under the same lock,
                // does not stop a command that has already finished.
                lock (m_Queue) m_Current = null;
                entry.Complete(result, true);
            }
        }

        /// <summary>Stops the running command, drops the waiting ones and ends the worker.</summary>
        public void Dispose()
        {
            Entry[] waiting;
            lock (m_Queue)
            {
                if (m_Disposed) return;
                m_Disposed = true;
                waiting = new Entry[m_Queue.Count];
                m_Queue.CopyTo(waiting, 0);
                m_Queue.Clear();
                // Stop only signals the running command; the worker completes that entry with its
                // callback once Execute returns, then sees m_Disposed and returns.
                if (m_Current != null) m_Current.Cmd.Stop();
                Monitor.PulseAll(m_Queue);
            }
            foreach (var e in waiting) e.Complete(null, false);
        }
    }
}
