using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace WELTETIX.Transcode
{
    /// <summary>
    /// The "server is running" signal between TranscodeServerProxy and TranscodeServer3: a named manual-reset event
    /// on Windows; elsewhere (Mono shares no named handles across processes) a file in the temp directory (named after
    /// the event and the IPC channel) holding the server's process id, set by the server, polled by the proxy and
    /// removed when the server closes it.
    /// </summary>
    public class TranscodeServerEvent
    {
        readonly EventWaitHandle m_Handle;
        readonly string m_File;
        bool m_Owner;

        public TranscodeServerEvent(bool initialState, EventResetMode mode, string name)
        {
            bool created;
            // On Windows, whether the named event already existed is not reported by this
            // overload.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                m_Handle = new EventWaitHandle(initialState, mode, name, out created);
            else
                m_File = FileName(name);
        }

        public TranscodeServerEvent(bool initialState, EventResetMode mode, string name, out bool createdNew)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                m_Handle = new EventWaitHandle(initialState, mode, name, out createdNew);
            else
            {
                m_File = FileName(name);
                // Elsewhere, the event counts as new when no live process id is found in the file;
                // a file left by a dead process counts as new.
                createdNew = !IsSet;
            }
        }

        // One signal per user and IPC channel.
        public static string FileName(string name) { return Path.Combine(Path.GetTempPath(), name + "." + TranscodeServerHelper.ChannelName + "." + Environment.UserName); }

        // Set by a server process that is still alive.
        bool IsSet
        {
            get
            {
                try
                {
                    // Unreadable files, unparsable text and ids with no running process all read
                    // as not set.
                    Process.GetProcessById(int.Parse(File.ReadAllText(m_File).Trim())).Dispose();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Set()
        {
            if (m_Handle != null) { m_Handle.Set(); return; }
            File.WriteAllText(m_File, Process.GetCurrentProcess().Id.ToString());
            // Only the process that set the signal deletes the file on Close.
            m_Owner = true;
        }

        public bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            if (m_Handle != null)
                return m_Handle.WaitOne(millisecondsTimeout, exitContext);
            // Polls every 100 ms and checks at least once; exitContext is not used on this path.
            for (DateTime end = DateTime.UtcNow.AddMilliseconds(millisecondsTimeout); !IsSet; Thread.Sleep(100))
                if (DateTime.UtcNow > end)
                    return false;
            return true;
        }

        public void Close()
        {
            // A non-owner leaves the file in place for the server that wrote it.
            if (m_Handle != null)
                m_Handle.Close();
            else if (m_Owner)
                File.Delete(m_File);
        }
    }
}
