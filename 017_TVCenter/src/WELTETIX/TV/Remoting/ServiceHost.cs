using System;
using System.Collections.Generic;
using WELTETIX.TV;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Collections;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.Remoting
{
    /// <summary>
    /// creates the actual instance of the remote object
    /// </summary>
    public class ServiceHost : ILifeTimeManagerClient
    {
        /// <summary>
        /// Raised inside the lock when the client count drops to zero.
        /// </summary>
        public event EventHandler FinalTerminate;  
        int m_ClientCount;
        IConfiguration m_Configuration;

        /// <summary>
        /// Set once by CreateGlobal; Global is null until then.
        /// </summary>
        private static ServiceHost s_Global;

        /// <summary>
        /// instantiates the only instance of this class
        /// </summary>
        public static void CreateGlobal(IConfiguration configuration)
        {
            // Locking on the type keeps concurrent callers from both creating an instance; a
            // second call throws.
            lock (typeof(ServiceHost))
            {
                if (s_Global != null)
                {
                    throw new System.InvalidOperationException("A global instance was already created !");
                }
                s_Global = new ServiceHost(configuration);
            }
        }

        /// <summary>
        /// gets the only instance of this class
        /// </summary>
        public static ServiceHost Global
        {
            get { return s_Global; }
        }

        /// <summary>
        /// for ILifeTimeManagerClient.QueryShutdown
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="args"></param>
        public void QueryShutdown(ILifeTimeManager manager, QueryShutdownArgs args)
        {
            // The process is kept alive while any client holds the service.
            args.WantsToKeepAlive = ClientCount > 0;
        }

        ServiceHost(IConfiguration configuration)
        {
            m_Configuration = configuration;

            // With no lifetime manager, registration is skipped and QueryShutdown is never asked.
            ILifeTimeManager lifeTimeManager = PublicInterface.Get<ILifeTimeManager>();
            if(lifeTimeManager != null)
                lifeTimeManager.RegisterClient(this);
        }

        /// <summary>
        /// registers the interface on the remoting system of .net
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.RemotingConfiguration)]
        public void Register()
        {                        
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
            
            BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();

            IDictionary dict = new Hashtable();

            dict["portName"] = ServiceHelper.ChannelName;
            // The IPC port name comes from ServiceHelper.ChannelName; clients must connect with
            // the same name.
            IpcChannel _ipcChannel = new IpcChannel(dict, clientProvider, serverProvider);

            ChannelServices.RegisterChannel(_ipcChannel, false);
            
            // In Singleton mode all clients share one Service instance.
            RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(Service),
                ServiceHelper.ServiceName, WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// gets the count of clients that are created
        /// </summary>
        public int ClientCount
        {
            get
            {
                // Read under the same lock that Add and Remove use.
                lock (this)
                {
                    return m_ClientCount;
                }
            }
        }

        /// <summary>
        /// informs that a client does not need us anymore
        /// if the number of clients is zero, the shutdown is signaled
        /// </summary>
        internal void Remove(IService service)
        {
            lock (this)
            {
                // Each Remove must follow an Add; an unpaired call lets the count pass zero
                // without signalling.
                m_ClientCount--;

                PTrace.D1("{0} clients connected", Global.ClientCount);
                if (m_ClientCount == 0)
                {
                    if (FinalTerminate != null)
                    {
                        FinalTerminate(this, EventArgs.Empty);
                    }
                }
            }
            // The shutdown check runs outside the lock, after the FinalTerminate handlers have
            // returned.
            if (m_ClientCount == 0)
            {
                ILifeTimeManager manager = PublicInterface.Get<ILifeTimeManager>();
                if (manager != null)
                {
                    manager.CheckForShutdown(false);
                }
            }
        }

        /// <summary>
        /// indicates that a client is using us
        /// </summary>
        internal void Add(IService service)
        {
            lock (this)
            {
                m_ClientCount++;
                PTrace.D1("{0} clients connected", Global.ClientCount);
            }        
        }

        /// <summary>
        /// gets the configuration object 
        /// </summary>
        internal IConfiguration Configuration
        {
            get { return m_Configuration; }
        }
    }
}
