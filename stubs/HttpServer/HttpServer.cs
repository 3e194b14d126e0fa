// Stands in for the C# WebServer library (HttpServer.dll): the members TvRemoteTv uses, over System.Net.HttpListener.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using HttpServer.HttpModules;
using HttpServer.Rules;
using HttpServer.Sessions;

namespace HttpServer
{
    public enum ConnectionType { Close, KeepAlive }

    public class HttpInputItem
    {
        public HttpInputItem(string name, string value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>Query string parameters; a missing name gives an item whose Value is null.</summary>
    public class HttpInput : IEnumerable<HttpInputItem>
    {
        private readonly List<HttpInputItem> m_Items = new List<HttpInputItem>();

        public HttpInput(NameValueCollection values)
        {
            foreach (string key in values.AllKeys)
                m_Items.Add(new HttpInputItem(key, values[key]));
        }

        public HttpInputItem this[string name]
        {
            get { return m_Items.Find(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)) ?? new HttpInputItem(name, null); }
        }

        public string ToString(bool asQueryString)
        {
            var sb = new StringBuilder();
            foreach (HttpInputItem i in m_Items)
                sb.Append(sb.Length == 0 ? (asQueryString ? "?" : "") : "&").Append(Uri.EscapeDataString(i.Name ?? "")).Append('=').Append(Uri.EscapeDataString(i.Value ?? ""));
            return sb.ToString();
        }

        public IEnumerator<HttpInputItem> GetEnumerator() { return m_Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IHttpRequest
    {
        HttpInput QueryString { get; }
        NameValueCollection Headers { get; }
        string Method { get; }
        Uri Uri { get; }
        /// <summary>Path and query as sent.</summary>
        string UriPath { get; }
        Stream Body { get; }
    }

    public interface IHttpResponse
    {
        HttpStatusCode Status { get; set; }
        long ContentLength { get; set; }
        string ContentType { get; set; }
        bool Chunked { get; set; }
        ConnectionType Connection { get; set; }
        void AddHeader(string name, string value);
        void SendHeaders();
        void SendBody(byte[] buffer);
        void SendBody(byte[] buffer, int offset, int count);
        void Redirect(string url);
    }

    public interface IHttpSession
    {
        string Id { get; }
        object this[string name] { get; set; }
        /// <summary>Raised when the session is removed from its store or expires.</summary>
        event HttpSessionClearedHandler BeforeClear;
    }

    public delegate void HttpSessionClearedHandler(object source, HttpSessionClearedArgs args);

    public class HttpSessionClearedArgs : EventArgs
    {
        public HttpSessionClearedArgs(bool expired) { Expired = expired; }
        public bool Expired { get; private set; }
    }

    internal class HttpRequest : IHttpRequest
    {
        public HttpRequest(HttpListenerRequest r)
        {
            QueryString = new HttpInput(r.QueryString);
            Headers = new NameValueCollection(r.Headers);
            // as the C# WebServer does: the peer's address, never what the client claims
            Headers["remote_addr"] = r.RemoteEndPoint.Address.ToString();
            Headers["remote_port"] = r.RemoteEndPoint.Port.ToString();
            Method = r.HttpMethod;
            Uri = r.Url;
            UriPath = r.RawUrl;
            Body = r.InputStream;
        }

        public HttpInput QueryString { get; private set; }
        public NameValueCollection Headers { get; private set; }
        public string Method { get; private set; }
        public Uri Uri { get; private set; }
        public string UriPath { get; private set; }
        public Stream Body { get; private set; }
    }

    internal class HttpResponse : IHttpResponse
    {
        private readonly HttpListenerResponse m_Response;
        private readonly bool m_Head;
        public HttpResponse(HttpListenerResponse response, bool head) { m_Response = response; m_Head = head; }

        public HttpStatusCode Status { get { return (HttpStatusCode)m_Response.StatusCode; } set { m_Response.StatusCode = (int)value; } }
        public long ContentLength { get { return m_Response.ContentLength64; } set { m_Response.ContentLength64 = value; } }
        public string ContentType { get { return m_Response.ContentType; } set { m_Response.ContentType = value; } }
        public bool Chunked { get { return m_Response.SendChunked; } set { m_Response.SendChunked = value; } }
        public ConnectionType Connection { get { return m_Response.KeepAlive ? ConnectionType.KeepAlive : ConnectionType.Close; } set { m_Response.KeepAlive = value == ConnectionType.KeepAlive; } }
        public void AddHeader(string name, string value) { m_Response.AddHeader(name, value); }
        // HttpListener sends the headers with the first body bytes (or on close)
        public void SendHeaders() { }
        public void SendBody(byte[] buffer) { SendBody(buffer, 0, buffer.Length); }
        public void SendBody(byte[] buffer, int offset, int count) { if (!m_Head) m_Response.OutputStream.Write(buffer, offset, count); }
        public void Redirect(string url) { m_Response.Redirect(url); }
    }

    /// <summary>Serves each request through the rules, then the modules in the order added; 404 if none handles it.</summary>
    public class HttpServer
    {
        public const string SessionCookie = "__tiny_sessid";
        private readonly MemorySessionStore m_Store;
        private readonly List<IRule> m_Rules = new List<IRule>();
        private readonly List<HttpModule> m_Modules = new List<HttpModule>();
        private HttpListener m_Listener;

        public HttpServer(MemorySessionStore store) { m_Store = store; }

        public void Add(IRule rule) { m_Rules.Add(rule); }
        public void Add(HttpModule module) { m_Modules.Add(module); }

        public void Start(IPAddress address, int port)
        {
            // The wildcard prefix makes HttpListener on Windows need a URL reservation or
            // administrator rights. The C# WebServer library listens on its own TCP socket and
            // needs neither.
            string host = address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any) ? "*" : address.ToString();
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(string.Format("http://{0}:{1}/", host, port));
            m_Listener.Start();
            m_Listener.BeginGetContext(OnContext, m_Listener);
        }

        public void Stop()
        {
            HttpListener listener = m_Listener;
            m_Listener = null;
            if (listener != null) listener.Close();
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListener listener = (HttpListener)ar.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnContext, listener);
            }
            catch (Exception) { return; }
            ThreadPool.QueueUserWorkItem(_ => Process(context));
        }

        private void Process(HttpListenerContext context)
        {
            HttpListenerResponse r = context.Response;
            try
            {
                var request = new HttpRequest(context.Request);
                var response = new HttpResponse(r, context.Request.HttpMethod == "HEAD");
                Cookie cookie = context.Request.Cookies[SessionCookie];
                IHttpSession session = m_Store.Load(cookie == null ? null : cookie.Value);
                if (cookie == null || cookie.Value != session.Id)
                    r.AppendCookie(new Cookie(SessionCookie, session.Id, "/"));
                bool handled = false;
                foreach (IRule rule in m_Rules)
                    if (handled = rule.Process(request, response)) break;
                for (int i = 0; !handled && i < m_Modules.Count; i++)
                    handled = m_Modules[i].Process(request, response, session);
                if (!handled) r.StatusCode = 404;
            }
            catch (Exception ex)
            {
                try { r.StatusCode = 500; } catch (Exception) { }
                Console.Error.WriteLine(ex);
            }
            try { r.Close(); } catch (Exception) { }
        }
    }
}

namespace HttpServer.Rules
{
    public interface IRule
    {
        bool Process(IHttpRequest request, IHttpResponse response);
    }

    /// <summary>Redirects requests for exactly fromUrl to toUrl.</summary>
    public class RedirectRule : IRule
    {
        private readonly string m_From, m_To;
        public RedirectRule(string fromUrl, string toUrl) { m_From = fromUrl; m_To = toUrl; }

        public bool Process(IHttpRequest request, IHttpResponse response)
        {
            if (request.Uri.AbsolutePath != m_From) return false;
            response.Redirect(m_To);
            return true;
        }
    }
}

namespace HttpServer.Sessions
{
    internal class MemorySession : IHttpSession
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public MemorySession(string id) { Id = id; Accessed = DateTime.Now; }
        public string Id { get; private set; }
        public DateTime Accessed;
        public object this[string name]
        {
            get { lock (m_Values) { object v; return m_Values.TryGetValue(name, out v) ? v : null; } }
            set { lock (m_Values) { m_Values[name] = value; } }
        }
        public event HttpSessionClearedHandler BeforeClear;
        internal void Clear(bool expired)
        {
            BeforeClear?.Invoke(this, new HttpSessionClearedArgs(expired));
            lock (m_Values) { m_Values.Clear(); }
        }
    }

    /// <summary>Sessions in memory, dropped after ExpireTime minutes without a request.</summary>
    public class MemorySessionStore
    {
        private readonly Dictionary<string, MemorySession> m_Sessions = new Dictionary<string, MemorySession>();
        public int ExpireTime { get; set; } = 15;

        internal IHttpSession Load(string id)
        {
            DateTime limit = DateTime.Now.AddMinutes(-ExpireTime);
            foreach (string old in GetIDs())
                Remove(old, limit);
            lock (m_Sessions)
            {
                MemorySession s;
                if (id == null || !m_Sessions.TryGetValue(id, out s))
                    m_Sessions[(s = new MemorySession(Guid.NewGuid().ToString("N"))).Id] = s;
                s.Accessed = DateTime.Now;
                return s;
            }
        }

        public string[] GetIDs() { lock (m_Sessions) { return new List<string>(m_Sessions.Keys).ToArray(); } }
        public void Remove(string id) { Remove(id, DateTime.MaxValue); }
        // removes the session when it was last used before the given time
        private void Remove(string id, DateTime before)
        {
            MemorySession s;
            lock (m_Sessions) { if (!m_Sessions.TryGetValue(id, out s) || s.Accessed >= before) return; m_Sessions.Remove(id); }
            s.Clear(before != DateTime.MaxValue);
        }
    }
}

namespace HttpServer.HttpModules
{
    public abstract class HttpModule
    {
        /// <summary>True when the module has answered the request.</summary>
        public abstract bool Process(IHttpRequest request, IHttpResponse response, IHttpSession session);
    }

    /// <summary>Serves files below a folder for the extensions in MimeTypes.</summary>
    public class FileModule : HttpModule
    {
        private readonly string m_BaseUri, m_BasePath;
        public FileModule(string baseUri, string basePath) { m_BaseUri = baseUri; m_BasePath = Path.GetFullPath(basePath); }

        public Dictionary<string, string> MimeTypes { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, int> CacheMaxAge { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public void AddDefaultMimeTypes()
        {
            string[] pairs = { "html", "text/html", "htm", "text/html", "txt", "text/plain", "css", "text/css", "js", "application/javascript",
                "xml", "text/xml", "png", "image/png", "gif", "image/gif", "jpg", "image/jpeg", "jpeg", "image/jpeg", "ico", "image/x-icon" };
            for (int i = 0; i < pairs.Length; i += 2) MimeTypes[pairs[i]] = pairs[i + 1];
        }

        public override bool Process(IHttpRequest request, IHttpResponse response, IHttpSession session)
        {
            string path = Uri.UnescapeDataString(request.Uri.AbsolutePath);
            if (!path.StartsWith(m_BaseUri, StringComparison.OrdinalIgnoreCase)) return false;
            string file = Path.GetFullPath(Path.Combine(m_BasePath, path.Substring(m_BaseUri.Length).TrimStart('/')));
            string ext = Path.GetExtension(file).TrimStart('.');
            string mime;
            if (!file.StartsWith(m_BasePath, StringComparison.Ordinal) || !File.Exists(file) || !MimeTypes.TryGetValue(ext, out mime)) return false;
            int age;
            if (CacheMaxAge.TryGetValue(ext, out age)) response.AddHeader("Cache-Control", "max-age=" + age);
            byte[] bytes = File.ReadAllBytes(file);
            response.ContentType = mime;
            response.ContentLength = bytes.Length;
            response.SendHeaders();
            response.SendBody(bytes);
            return true;
        }
    }
}
