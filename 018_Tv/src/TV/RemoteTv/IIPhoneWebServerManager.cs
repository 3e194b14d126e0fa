/*
 * Members that RemoteTv modules read from their owning manager: configuration, init data, HTTP
 * server, session store and document root.
 */
using HttpServer;
using HttpServer.Sessions;

using WELTETIX.TV.Configuration;


namespace WELTETIX.TV.RemoteTv
{
  internal interface IIPhoneWebServerManager 
  {
    IConfiguration Configuration { get; }
    IInitializationData Config { get; }
    HttpServer.HttpServer Server { get; }
    MemorySessionStore SessionStore { get; }
    string DocumentRoot { get; }
  }
}
