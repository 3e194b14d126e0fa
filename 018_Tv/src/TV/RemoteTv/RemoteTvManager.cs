using System;


using WELTETIX.QUASL;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Assistant;

namespace WELTETIX.TV.RemoteTv
{
  public class RemoteTvManager : IInitializable
  {
   private IPhoneWebServerManager m_IPhoneWebServerManager;
    private IConfiguration m_Configuration;

    /// <summary>
    /// Constructs RemoteTvManager object.
    /// </summary>
    /// <param name="configuration">Interface configuration.</param>
    public RemoteTvManager(IConfiguration configuration)
    {
      m_Configuration = configuration;
    }

    /// <summary>
    /// Destructs RemoteTvManager object.
    /// </summary>
    public void Dispose()
    {
      // The web server manager is not stopped here. That is done only by Terminate.
      m_Configuration = null;
    }

    /// <summary>
    /// Method called to initialize object.
    /// </summary>
    /// <param name="config">Profile data.</param>
    public void Initialize(IInitializationData config)
    {
      // Failures are logged and swallowed so host initialization continues. If Initialize throws,
      // the field still holds the new instance, and Terminate will still be called on it.
      try
      {
        m_IPhoneWebServerManager = new IPhoneWebServerManager(m_Configuration);
        m_IPhoneWebServerManager.Initialize(config);
      }
      catch (Exception ex)
      {
        PTrace.DERR(ex.ToString());
      }
    }

    /// <summary>
    /// Method called to terminate anything that was initialized in Initialize.
    /// </summary>
    public void Terminate(IInitializationData config)
    {
      try
      {
        if (m_IPhoneWebServerManager != null)
        {
          m_IPhoneWebServerManager.Terminate(config);
          // Cleared so a repeated Terminate does nothing. If Terminate throws, the field stays
          // set.
          m_IPhoneWebServerManager = null;
        }
      }
      catch (Exception ex)
      {
        PTrace.DERR(ex.ToString());
      }
    }
  }
}
