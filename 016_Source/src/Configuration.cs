using System;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Helper;
using WELTETIX.TV.PvrManager;

namespace WELTETIX.TV.Configuration
{
	/// <summary>
	/// This class is the encapsulation for all device related work. 
	/// It acts as a namespace for all services like ChannelMapper, ChannelManager, PvrManager, AntennaConfigManager, InputConfigManager 
	/// See IConfiguration description for details on throughput caching and locking
	/// </summary>
	public class Configuration : IConfiguration, IInitializable
	{
		/// <summary>
		/// creates a configuration instance
		/// </summary>
		public Configuration()
		{
		}

		/// <summary>
		/// creates a configuration instance
		/// </summary>
		/// <param name="name">Every configuration must have a unique name, it is used by ChannelManager and ConfigurationManager</param>
		public Configuration(string name)
		{
			// Name is passed through SqlValidateTableName for use as a table name, while
			// DisplayName keeps the raw string, so the two can differ.
			m_Name = DatabaseHelper.SqlValidateTableName(name);
			m_DisplayName = name;
		}

		/// <summary>
		/// Configurations Id, usage is not documented jet
		/// </summary>
		public int Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				m_Id = value;
			}
		}

		/// <summary>
		/// Configurations Name, should be a valid SQL Table Name
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		/// <summary>
		/// Configurations DisplayName, could be a human reabable string or a virtual Name
		/// </summary>
		public string DisplayName
		{
			get
			{
				return m_DisplayName;
			}
			set
			{
				m_DisplayName = value;
			}
		}

		/// <summary>
		/// Lazy instantiation for AntennaConfigManager
		/// </summary>
		public IAntennaConfigManager AntennaConfigManager
		{
			get
			{
        if (m_AntennaConfigManager == null) {
          // Keyed by Name as it is at first access; changing Name afterwards does not reach an
          // already created manager. Needs no Initialize call.
          m_AntennaConfigManager = new WELTETIX.TV.Configuration.AntennaConfigManager(ConfigurationManager.Global,this.Name);
        }
				
        return m_AntennaConfigManager;
			}
		}

		/// <summary>
		/// Lazy instantiation for InputConfigManager
		/// </summary>
		public IInputConfigManager InputConfigManager
		{
			get
			{
        if (m_InputConfigManager == null) {
            m_InputConfigManager = new WELTETIX.TV.Configuration.InputConfigManager(ConfigurationManager.Global,this.Name);
        }
				return m_InputConfigManager;
			}
		}

		/// <summary>
		/// Lazy instantiation for ChannelChecker
		/// </summary>
		public IChannelChecker ChannelChecker
		{
			get
			{
				if (m_ChannelChecker == null)
				{
					m_ChannelChecker = new ChannelChecker(this);
				}
				return m_ChannelChecker;
			}
		}

		/// <summary>
		/// Lazy instantiation for ChannelManager
		/// </summary>
		public IChannelManager ChannelManager
		{
			get
			{
				if (m_ChannelManager == null)
				{
					// ChannelManager and ChannelMapper require Initialize first and throw until it
					// is called, also again after Terminate.
					if (m_InitData == null)
						throw new Exception("Configuration not initialized!");
					// Gets DisplayName, not the sanitized Name used by the antenna and input
					// managers.
					m_ChannelManager = new ChannelManager(m_InitData.AppSettingsFolder, m_DisplayName);
					IInitializable init = m_ChannelManager as IInitializable;
					if (init != null)
						init.Initialize(m_InitData);
				}
				return m_ChannelManager;
			}
		}

		/// <summary>
		/// Lazy instantiation for ChannelMapper
		/// May be used by clients depending only on IChannelMapper interface
		/// </summary>
		public IChannelMapper ChannelMapper
		{
			get
			{
				if (m_ChannelMapper == null)
				{
					if (m_InitData == null)
						throw new Exception("Configuration not initialized!");
					m_ChannelMapper = new ChannelMapper(this);
					IInitializable init = m_ChannelMapper as IInitializable;
					if (init != null)
						init.Initialize(m_InitData);
				}
				return m_ChannelMapper;
			}
		}

		/// <summary>
		/// Lazy instantiation for PvrManager
		/// </summary>
		public IPvrManager PvrManager
		{
			get
			{
				if (m_PvrManager == null)
				{
					m_PvrManager = new WELTETIX.TV.PvrManager.PvrManager();
					// Initialized without the init data, so it is usable before Initialize;
					// Terminate shuts it down.
					m_PvrManager.Initialize();
				}
				return m_PvrManager;
			}
		}

		/// <summary>
		/// Initialization Data
		/// </summary>
		/// <param name="config"></param>
		public void Initialize(WELTETIX.TV.IInitializationData config)
		{
			// Only stores the data; services created earlier keep what they received.
			m_InitData = config;
		}

		/// <summary>
		/// Termination routine
		/// </summary>
		/// <param name="config"></param>
		public void Terminate(WELTETIX.TV.IInitializationData config)
		{
			// These three are dropped without any shutdown call; the next access creates them
			// anew.
			m_AntennaConfigManager = null;
			m_InputConfigManager = null;
			m_ChannelChecker = null;

			// Mapper is terminated before the channel manager. Both get the stored init data, not
			// the config argument.
			if (m_ChannelMapper != null)
			{
        IInitializable init = m_ChannelMapper as IInitializable;
        if (init != null)
          init.Terminate(m_InitData);
				m_ChannelMapper = null;
			}
			if (m_ChannelManager != null)
			{
				IInitializable init = m_ChannelManager as IInitializable;
				if (init != null)
					init.Terminate(m_InitData);
				m_ChannelManager = null;
			}
			if (m_PvrManager != null)
			{
				m_PvrManager.Shutdown();
				m_PvrManager = null;
			}
			// Must stay after the Terminate calls above, which pass m_InitData.
			m_InitData = null;
		}

		private int m_Id;
		private string m_Name;
		private string m_DisplayName;
		private IAntennaConfigManager m_AntennaConfigManager;
		private IInputConfigManager m_InputConfigManager;
		private IChannelChecker m_ChannelChecker;
		private IChannelManager m_ChannelManager;
		private IChannelMapper m_ChannelMapper;
		private IPvrManager m_PvrManager;
		private IInitializationData m_InitData;
	}
}
