/*
 * Contract for an HTTP remote-TV server that raises property change notifications. It exposes LAN,
 * internet, port and PIN settings and its remote users, creates users, and is started and stopped.
 */
using System.ComponentModel;
using WELTETIX.TV.Remoting;

namespace WELTETIX.TV.RemoteTv
{
  public interface IRemoteTvServerHttp : INotifyPropertyChanged
  {
    bool IsLanAccessEnabled
    {
      get;
      set;
    }

    bool IsInternetAccessEnabled
    {
      get;
      set;
    }

    int Port 
    {
      get;
      set;
    }
    
    int Pin 
    { 
      get; 
      set; 
    }

    bool IsPinRequiredOnce
    {
      get;
      set;
    }
    
    bool IsRunning 
    { 
      get; 
    }

    RemoteUserCollection RemoteUsers
    {
      get;
    }

    IRemoteUser CreateUser(string id, string language);

    void Start();

    void Stop();
  }
}
