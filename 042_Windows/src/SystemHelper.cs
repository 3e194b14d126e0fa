/*
 * Counts listeners per channel and keeps one loopback TcpListener per instance; its port goes into
 * an announcement file when a channel gets its first listener. SendMessage first raises
 * MessageReceived in its own process. It then connects to each other process announced for the
 * channel, sends the channel, name and data with BinaryFormatter and waits for a one-byte reply. A
 * background thread reads each incoming connection, binds types through KnownTypesBinder and
 * answers 1 only when its process listens on that channel. Separately, window procedures are
 * stored with their message lists and, off Windows, fed device changes from a /dev watcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using WELTETIX.Misc.Util;

namespace WELTETIX.Misc.Windows
{
    /// <summary>Window procedure hooked into the SystemHelper message window.</summary>
    public delegate IntPtr WindowProcHandler(IntPtr hWnd, int msg, int wParam, int lParam);

    /// <summary>
    /// Message bus between the parts of one process and the running instances of the suite.
    /// A message sent on a channel reaches every process that registered a listener on that channel:
    /// the sending process directly, the others over a loopback socket whose port each listening
    /// process announces in a file named after channel and process id in the temporary folder.
    /// </summary>
    public class SystemHelper
    {
        public delegate void MessageReceivedEventHandler(string channelName, string messageName, object messageData);

        /// <summary>
        /// The static SendMessage checks and raises local messages through this instance.
        /// </summary>
        public static readonly SystemHelper Global = new SystemHelper();

        /// <summary>Folder of the listener announcements; TVCENTER_MESSAGEDIR points elsewhere.</summary>
        static readonly string s_Dir = Environment.GetEnvironmentVariable("TVCENTER_MESSAGEDIR") ?? Path.Combine(Path.GetTempPath(), "WELTETIX.SystemHelper");
        static readonly int s_Pid = Process.GetCurrentProcess().Id;
        /// <summary>
        /// Applies to reading and writing on each connection, not to Connect.
        /// </summary>
        const int c_TimeoutMs = 5000;

        /// <summary>
        /// Registration count per channel. The dictionary is also the lock that guards creating the
        /// listener and writing the announcement files.
        /// </summary>
        readonly Dictionary<string, int> m_Channels = new Dictionary<string, int>();
        readonly Dictionary<WindowProcHandler, int[]> m_WndProcs = new Dictionary<WindowProcHandler, int[]>();
        TcpListener m_Listener;
        bool m_BlockSuspend;

        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>Keeps the machine from suspending while set (on Windows through SetThreadExecutionState).</summary>
        public bool BlockSuspend
        {
            get { return m_BlockSuspend; }
            set
            {
                m_BlockSuspend = value;
                // The separator test stands for running on Windows; elsewhere only the field
                // changes. Clearing passes ES_CONTINUOUS alone, which drops the system-required
                // bit set before.
                if (Path.DirectorySeparatorChar == '\\')
                    SetThreadExecutionState(value ? 0x80000001u /* ES_CONTINUOUS | ES_SYSTEM_REQUIRED */ : 0x80000000u);
            }
        }

        [DllImport("kernel32.dll")] static extern uint SetThreadExecutionState(uint flags);

        static string AnnouncePath(string channel, int pid)
        {
            // Example: channel "tv/epg" in process 4321 gives tv%2Fepg.4321. Escaping keeps path
            // separators out of the name, and the pid becomes the extension that SendMessage
            // parses.
            return Path.Combine(s_Dir, Uri.EscapeDataString(channel) + "." + pid);
        }

        public void RegisterListener(string channel)
        {
            lock (m_Channels)
            {
                int count;
                // TryGetValue leaves count at 0 for a new channel, so the first call stores 1 and
                // goes on, while later calls only raise the count.
                m_Channels.TryGetValue(channel, out count);
                m_Channels[channel] = count + 1;
                if (count > 0) return;
                // Port 0 lets the system pick a free port. The accept thread is a background
                // thread, so it does not keep the process alive.
                if (m_Listener == null)
                {
                    m_Listener = new TcpListener(IPAddress.Loopback, 0);
                    m_Listener.Start();
                    new Thread(AcceptLoop) { IsBackground = true, Name = "SystemHelper" }.Start(m_Listener);
                }
                Directory.CreateDirectory(s_Dir);
                // The file is written only on a first registration; after a full unregistration,
                // the next RegisterListener writes it again.
                File.WriteAllText(AnnouncePath(channel, s_Pid), ((IPEndPoint)m_Listener.LocalEndpoint).Port.ToString());
            }
        }

        public void UnregisterListener(string channel)
        {
            lock (m_Channels)
            {
                int count;
                if (!m_Channels.TryGetValue(channel, out count)) return;
                // Only the last unregistration deletes the file. The listener stays open, and
                // later connections for this channel get a 0 reply.
                if (count > 1) { m_Channels[channel] = count - 1; return; }
                m_Channels.Remove(channel);
                try { File.Delete(AnnouncePath(channel, s_Pid)); } catch (IOException) { }
            }
        }

        bool IsListening(string channel)
        {
            lock (m_Channels) return m_Channels.ContainsKey(channel);
        }

        /// <summary>Sends a message to the listeners of channel in this and in the other processes; true if someone listened.</summary>
        public static bool SendMessage(string channel, string messageName, object messageData)
        {
            bool delivered = false;
            // Local handlers run synchronously on the caller's thread before any other process is
            // contacted.
            if (Global.IsListening(channel))
            {
                Global.Raise(channel, messageName, messageData);
                delivered = true;
            }
            if (!Directory.Exists(s_Dir)) return delivered;
            // The pattern also matches files of longer channel names: "a.*" matches a.b.4321,
            // whose extension parses too. The receiver checks the channel itself and answers 0
            // there.
            foreach (string file in Directory.GetFiles(s_Dir, Uri.EscapeDataString(channel) + ".*"))
            {
                int pid;
                if (!int.TryParse(Path.GetExtension(file).TrimStart('.'), out pid) || pid == s_Pid) continue;
                try
                {
                    using (var client = new TcpClient())
                    {
                        // The file holds only the port number. Other content makes int.Parse
                        // throw, and the last catch traces that while the file stays.
                        client.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(file).Trim()));
                        client.ReceiveTimeout = client.SendTimeout = c_TimeoutMs;
                        NetworkStream stream = client.GetStream();
                        new BinaryFormatter().Serialize(stream, new object[] { channel, messageName, messageData });
                        // ReadByte waits until the receiver's handlers have returned, at most for
                        // the 5-second timeout, and -1 from a closed stream counts as not
                        // delivered. A timeout surfaces as an IOException, which is traced and
                        // leaves the file in place.
                        delivered |= stream.ReadByte() == 1;
                    }
                }
                catch (SocketException)
                {
                    try { File.Delete(file); } catch (IOException) { }   // the process has gone
                }
                catch (Exception ex) { Trace.WriteLine("SystemHelper: " + ex.Message); }
            }
            return delivered;
        }

        void AcceptLoop(object listener)
        {
            while (true)
            {
                TcpClient client;
                // AcceptTcpClient throws once the listener stops, and that ends the thread.
                // Connections are handled one after another on this thread, so a slow handler
                // delays the next sender.
                try { client = ((TcpListener)listener).AcceptTcpClient(); }
                catch (Exception) { return; }
                using (client)
                {
                    try
                    {
                        client.ReceiveTimeout = client.SendTimeout = c_TimeoutMs;
                        NetworkStream stream = client.GetStream();
                        // A message holding a type outside KnownTypesBinder's set fails here and
                        // is traced. It gets no reply byte, so the sender reads -1.
                        var message = (object[])new BinaryFormatter { Binder = new KnownTypesBinder() }.Deserialize(stream);
                        bool listening = IsListening((string)message[0]);
                        if (listening) Raise((string)message[0], (string)message[1], message[2]);
                        // The byte is written only after Raise returns, so the sender's reply also
                        // waits for the handlers.
                        stream.WriteByte(listening ? (byte)1 : (byte)0);
                    }
                    catch (Exception ex) { Trace.WriteLine("SystemHelper: " + ex.Message); }
                }
            }
        }

        void Raise(string channel, string messageName, object messageData)
        {
            // The handler is copied to a local so that an unsubscribe on another thread between
            // the test and the call cannot leave it null.
            MessageReceivedEventHandler handler = MessageReceived;
            if (handler != null) handler(channel, messageName, messageData);
        }

        /// <summary>
        /// Hooks a window procedure for the given messages. Off Windows, WM_DEVICECHANGE (DBT_DEVNODES_CHANGED)
        /// is raised when a device node comes or goes in /dev; other window messages do not occur there.
        /// </summary>
        public void AddWndProc(WindowProcHandler handler, int[] messages)
        {
            lock (m_WndProcs)
            {
                // Adding the same handler again replaces its message list.
                m_WndProcs[handler] = messages;
                // The watcher is created at most once per instance: only when the list holds
                // WM_DEVICECHANGE, off Windows, and with /dev present. Otherwise registration only
                // stores the list.
                if (m_DevWatcher != null || Array.IndexOf(messages, WM_DEVICECHANGE) < 0 || Path.DirectorySeparatorChar == '\\' || !Directory.Exists("/dev")) return;
                m_DevWatcher = new FileSystemWatcher("/dev");
                // Creations and deletions raise the same message with wParam 0x07, delivered on
                // the watcher's pool threads.
                FileSystemEventHandler changed = (s, e) => DispatchWndProc(WM_DEVICECHANGE, 0x07 /* DBT_DEVNODES_CHANGED */, 0);
                m_DevWatcher.Created += changed;
                m_DevWatcher.Deleted += changed;
                m_DevWatcher.EnableRaisingEvents = true;
            }
        }

        const int WM_DEVICECHANGE = 0x0219;
        FileSystemWatcher m_DevWatcher;

        void DispatchWndProc(int msg, int wParam, int lParam)
        {
            // Handlers are copied under the lock and called outside it, so a handler may add or
            // remove procedures without deadlocking. hWnd is zero and return values are discarded.
            var handlers = new List<WindowProcHandler>();
            lock (m_WndProcs)
                foreach (KeyValuePair<WindowProcHandler, int[]> entry in m_WndProcs)
                    if (Array.IndexOf(entry.Value, msg) >= 0) handlers.Add(entry.Key);
            foreach (WindowProcHandler handler in handlers) handler(IntPtr.Zero, msg, wParam, lParam);
        }

        public void RemoveWndProc(WindowProcHandler handler)
        {
            lock (m_WndProcs) m_WndProcs.Remove(handler);
        }
    }
}
