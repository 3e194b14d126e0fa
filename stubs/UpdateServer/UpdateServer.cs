// Stands in for the registration and update server (www/registration.update-server.example) that 034 TvLicensing
// reaches through its "UpdateServer" app setting: it answers on this machine and refuses everything: no patch file
// (404), no registration or profile page (403).
using System;
using System.Net;
using System.Text;

namespace UpdateServer
{
    public static class Program
    {
        // UpdateServer.exe [prefix], default http://127.0.0.1:8080/; runs until killed
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
            listener.Start();
            Console.WriteLine("UpdateServer stand-in refusing on " + string.Join(" ", listener.Prefixes));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                bool patch = ctx.Request.Url.AbsolutePath.StartsWith("/Portals/updates/", StringComparison.OrdinalIgnoreCase);
                ctx.Response.StatusCode = patch ? 404 : 403;
                byte[] body = Encoding.ASCII.GetBytes(patch ? "no update available\n" : "registration refused\n");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
    }
}
