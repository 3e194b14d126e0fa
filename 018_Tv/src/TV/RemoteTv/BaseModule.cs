using System;
using System.Net;
using System.Text;
using HttpServer;
using HttpServer.HttpModules;
using WELTETIX.TV.Configuration;

namespace WELTETIX.TV.RemoteTv
{
    /// <summary>Keys of the values 018 keeps in an HTTP session.</summary>
    internal static class TvSessionParam
    {
        /// <summary>
        /// Holds the transcoder of the session.
        /// </summary>
        public const string Transcoder = "TvSession.Transcoder";
        // the client address that passed the login page
        public const string Authentication = "TvSession.Authentication";
    }

    /// <summary>A module answering the requests below its UriPath.</summary>
    internal abstract class BaseModule : HttpModule
    {
        protected const string c_CRLF = "\r\n";
        protected const string c_HtmlDocStart = "<!DOCTYPE html>" + c_CRLF + "<html>";
        protected const string c_HtmlHeader = c_CRLF + "<head><meta name=\"viewport\" content=\"width=device-width\"/><title>iTVCenter</title></head>";
        protected const string c_HtmlBodyStart = c_CRLF + "<body>";
        protected const string c_HtmlDocEnd = c_CRLF + "</body></html>";

        protected BaseModule(IIPhoneWebServerManager parent)
        {
            Parent = parent;
        }

        protected IIPhoneWebServerManager Parent { get; private set; }

        protected IConfiguration Configuration
        {
            get { return Parent.Configuration; }
        }

        protected virtual string UriPath
        {
            get { return "/"; }
        }

        /// <summary>
        /// The match is a case-insensitive prefix test, so the default "/" accepts every path.
        /// </summary>
        public virtual bool CanHandle(Uri uri, IHttpSession session)
        {
            return uri.AbsolutePath.StartsWith(UriPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// False means this module did not handle the request. OnProcess is only asked about paths
        /// this module accepts.
        /// </summary>
        public override bool Process(IHttpRequest request, IHttpResponse response, IHttpSession session)
        {
            return CanHandle(request.Uri, session) && OnProcess(request, response, session);
        }

        protected abstract bool OnProcess(IHttpRequest request, IHttpResponse response, IHttpSession session);

        /// <summary>Answers with size bytes of buffer, or 404 without a buffer.</summary>
        protected bool SendBuffer(IHttpRequest request, IHttpResponse response, byte[] buffer, int size, string mime)
        {
            if (buffer == null)
            {
                response.Status = HttpStatusCode.NotFound;
                return true;
            }
            response.ContentType = mime;
            response.ContentLength = size;
            response.SendHeaders();
            response.SendBody(buffer, 0, size);
            return true;
        }

        /// <summary>
        /// Always UTF-8, with no byte order mark.
        /// </summary>
        protected static byte[] String2Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
