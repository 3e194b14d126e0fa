/*
 * Hosts the transcode service as a remoting singleton over an IPC channel and keeps the process
 * alive until something asks it to stop. Main lowers the process priority, reads the settings
 * directory, prepares the profile manager, registers the channel and service, and then forces the
 * singleton into existence. It signals the named running event and blocks on the stop event.
 * DoShutdown, reached from the server object or from session end, closes the running event under
 * the mutex and sets the stop event, which lets Main dispose the mutex and return.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;

using WELTETIX.QUASL;
using WELTETIX.Misc.Util;

namespace WELTETIX.Transcode
{
    internal class Program
    {
        /// <summary>
        /// Assigned from the command line before the service type is registered; the parameterless
        /// TranscodeServer constructor reads it, so it must be set before the first activation.
        /// </summary>
        internal static string SettingsDir = null;

        /// <summary>
        /// Created unsignalled and manual-reset; it is set only once the service is registered and
        /// reachable.
        /// </summary>
        private static TranscodeServerEvent m_evtRunning = new TranscodeServerEvent(false, EventResetMode.ManualReset, "WELTETIX.TransportServer.Event");
        /// <summary>
        /// Main blocks on this; only DoShutdown sets it.
        /// </summary>
        private static ManualResetEvent m_evtStop = new ManualResetEvent(false);
        /// <summary>
        /// Guards the closing of the running event; Main disposes it after the stop event fires.
        /// </summary>
        private static MutexLock m_MutexLock = new MutexLock("WELTETIX.TransportServer.Mutex");

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand)]
        private static void Main(string[] args)
        {
            // Set Priority
            try
            {
                // Any exception while changing priority is swallowed so that startup still
                // continues.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;
            }
            catch
            {
                // Do nothing
            }

            // This processwas started
            try
            {

                   // Read Commandline paramters
                CommandLineParser Parser = new CommandLineParser(args);
                SettingsDir = Parser.GetOptionValue("SettingsDir");
                CompressionProfileManager.CreateGlobalInstance(SettingsDir);

                //BinaryServerFormatterSinkProvider
                BinaryServerFormatterSinkProvider ServerProvider = new BinaryServerFormatterSinkProvider();
                // Full filtering lets incoming calls carry delegates and object references, which
                // remote subscribers to the server's events need.
                ServerProvider.TypeFilterLevel = TypeFilterLevel.Full;

                //Client Side: IPCChannel
                System.Runtime.Remoting.Channels.BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                IDictionary ipcClientProps = new Hashtable();
                ipcClientProps["portName"] = TranscodeServerHelper.ChannelName;
                // Limits which callers may connect to the port to the identity this process runs
                // under.
                ipcClientProps["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;

                // Create and register IPC Channel
                IpcChannel chan = new IpcChannel(ipcClientProps, clientProvider, ServerProvider);
                ChannelServices.RegisterChannel(chan, false);

                // Register WellKnownServiceType
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(TranscodeServer), TranscodeServerHelper.ServiceName, WellKnownObjectMode.Singleton);
                // create the singleton now, so that a server no client calls still shuts down when idle
                ((ITranscodeServer)Activator.GetObject(typeof(ITranscodeServer), TranscodeServerHelper.ServiceUrl)).GetParameterInfos();

                // For an unknown reason the servise does not end on reboot...
                SystemEvents.SessionEnding += new SessionEndingEventHandler(OnSystemEvents_SessionEnding);

                // Signalled only after registration, so anyone waiting on the named event can
                // connect at once.
                m_evtRunning.Set();

                // The main thread parks here, while remoting calls are served on other threads.
                m_evtStop.WaitOne();
                PTrace.D1("Stop event received");

                // Dispose running mutex
                m_MutexLock.Dispose();
                PTrace.D1("Mutex disposed");

            }
            catch (Exception E)
            {
                // Any startup failure is logged, and Main then returns.
                PTrace.DERR(E.ToString());
            }
        }
        // ensures that the IPC is properly stopped
        internal static void DoShutdown(object sender, EventArgs e)
        {
            PTrace.D1("DoShutdown");

            // Close Running Event
            using (new MutexAutoLock(m_MutexLock))
            {
                // Closing is done while holding the mutex, so this step is serialised with other
                // holders of that lock.
                m_evtRunning.Close();
            }

            // Releases Main from its wait.
            m_evtStop.Set();

            PTrace.D1("DoShutdown finished");
        }

        static void OnSystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // Session end takes the same path as an idle or requested shutdown.
            DoShutdown(null, EventArgs.Empty);
        }

    }
}
