using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using HttpServer;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.RemoteTv;
using WELTETIX.TV.Remoting;

namespace WELTETIX.TV.RemoteTv
{
    /// <summary>Hands the requests for the iTVCenter pages (.aspx) to the ASP.NET application.</summary>
    internal class BaseModuleASP : BaseModule
    {
        private readonly AspHostProvider m_Host;

        public BaseModuleASP(IIPhoneWebServerManager parent, AspHostProvider host)
            : base(parent)
        {
            m_Host = host;
        }

        protected override string UriPath
        {
            get { return TvUriPath.Path + "/"; }
        }

        /// <summary>
        /// Only .aspx and .axd requests below TvUriPath.Path/ go to ASP.NET; other files there are
        /// left to later modules.
        /// </summary>
        public override bool CanHandle(Uri uri, IHttpSession session)
        {
            string ext = Path.GetExtension(uri.AbsolutePath).ToLowerInvariant();
            return base.CanHandle(uri, session) && (ext == ".aspx" || ext == ".axd");
        }

        protected override bool OnProcess(IHttpRequest request, IHttpResponse response, IHttpSession session)
        {
            var headers = new List<string>();
            // A header named like the session cookie is dropped here and re-added with this
            // server's session id. The pages therefore always see exactly the id used below for
            // the user lookup.
            foreach (string name in request.Headers.AllKeys)
            {
                if (name == HttpServer.HttpServer.SessionCookie) continue;
                headers.Add(name);
                headers.Add(request.Headers[name]);
            }
            // the pages know their user by this server's session
            headers.Add(HttpServer.HttpServer.SessionCookie);
            headers.Add(session.Id);

            var body = new MemoryStream();
            request.Body.CopyTo(body);
            // Uri.Query keeps the leading '?', so "?a=1" becomes "a=1". Page drops the UriPath
            // prefix, so "<Path>/Login.aspx" becomes "Login.aspx".
            string query = request.Uri.Query;
            AspReply reply = m_Host.Process(new AspRequest
            {
                Method = request.Method,
                RawUrl = request.UriPath,
                Page = request.Uri.AbsolutePath.Substring(UriPath.Length),
                Query = query.Length > 0 ? query.Substring(1) : query,
                RemoteAddress = request.Headers["remote_addr"],
                Headers = headers.ToArray(),
                Body = body.ToArray()
            });

            response.Status = (HttpStatusCode)reply.Status;
            // Content-Length and Transfer-Encoding are dropped because the length is set from the
            // buffered body below. Location goes through Redirect.
            for (int i = 0; i < reply.Headers.Count; i += 2)
            {
                string name = reply.Headers[i], value = reply.Headers[i + 1];
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = value;
                else if (name.Equals("Location", StringComparison.OrdinalIgnoreCase)) response.Redirect(value);
                else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) && !name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) response.AddHeader(name, value);
            }
            // the login page passed this client (Login.RedirectOnLoginOk marks the session's user)
            string ip = request.Headers["remote_addr"];
            // This is checked after every page run. If the session's user is enabled for this kind
            // of address (private means EnabledLocal), the IP is stored, and AuthenticationModule
            // then lets later requests from that IP through.
            IRemoteUser user = ((IRemoteTvServerHttp)Parent).RemoteUsers.GetRemoteUserFromId(session.Id);
            object enabled;
            if (user != null && user.Data.TryGetValue(IPHelper.IsPrivateIp(ip) ? "EnabledLocal" : "EnabledInternet", out enabled) && true.Equals(enabled))
                session[TvSessionParam.Authentication] = ip;
            if (reply.Status == 302) response.Status = HttpStatusCode.Found;
            // The whole reply is buffered, so the length is always known up front.
            response.ContentLength = reply.Body.Length;
            response.SendHeaders();
            response.SendBody(reply.Body);
            return true;
        }
    }
}
