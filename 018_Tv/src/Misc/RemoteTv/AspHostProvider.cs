using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WELTETIX.Misc.RemoteTv
{
    /// <summary>A request handed to the ASP.NET application; Headers holds name, value, name, value...</summary>
    [Serializable]
    public class AspRequest
    {
        /// <summary>
        /// Page is the path relative to the application and Query has no leading '?', as
        /// BaseModuleASP fills them. The class is serializable because it is copied into the
        /// ASP.NET domain.
        /// </summary>
        public string Method, RawUrl, Page, Query, RemoteAddress;
        public string[] Headers;
        public byte[] Body;
    }

    /// <summary>What the ASP.NET application answered; Headers holds name, value, name, value...</summary>
    [Serializable]
    public class AspReply
    {
        /// <summary>
        /// Stays 200 unless the runtime calls SendStatus.
        /// </summary>
        public int Status = 200;
        public List<string> Headers = new List<string>();
        public byte[] Body;
    }

    /// <summary>Runs the ASP.NET application at a virtual path from a folder, in an application domain of its own.</summary>
    public class AspHostProvider : IDisposable
    {
        private readonly string m_VirtualPath, m_PhysicalPath;
        private AspHost m_Host;

        public AspHostProvider(string virtualPath, string physicalPath)
        {
            m_VirtualPath = virtualPath;
            m_PhysicalPath = physicalPath;
        }

        public string VirtualPath
        {
            get { return m_VirtualPath; }
        }

        /// <summary>
        /// The host is created on the first request. FillBin runs before CreateApplicationHost,
        /// because the new domain loads AspHost from the application's bin. The lock makes sure
        /// only one host is ever built.
        /// </summary>
        public AspReply Process(AspRequest request)
        {
            lock (this)
            {
                if (m_Host == null)
                {
                    FillBin();
                    m_Host = (AspHost)ApplicationHost.CreateApplicationHost(typeof(AspHost), m_VirtualPath, m_PhysicalPath);
                }
            }
            // The request runs outside the lock, so several requests can be processed at once.
            return m_Host.Process(request);
        }

        /// <summary>
        /// Unloads the application domain. A later Process builds a new host and runs FillBin
        /// again.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (m_Host != null)
                {
                    // Unload failures are ignored, so m_Host is always cleared.
                    try { m_Host.Unload(); } catch (Exception) { }
                    m_Host = null;
                }
            }
        }

        // the application's bin gets this assembly (the host) and the code-behind assembly with what it references
        private void FillBin()
        {
            string from = Path.GetDirectoryName(typeof(AspHost).Assembly.Location);
            string bin = Path.Combine(m_PhysicalPath, "bin");
            Directory.CreateDirectory(bin);
            // Breadth-first walk that starts from this assembly and iTVCenter.
            var todo = new Queue<string>(new[] { typeof(AspHost).Assembly.GetName().Name, "iTVCenter" });
            var seen = new HashSet<string>();
            while (todo.Count > 0)
            {
                string name = todo.Dequeue();
                string src = Path.Combine(from, name + ".dll"), dst = Path.Combine(bin, name + ".dll");
                // Names already seen, or with no dll beside this assembly (framework assemblies,
                // for example), are skipped. This also ends the walk.
                if (!seen.Add(name) || !File.Exists(src)) continue;
                // A file is copied only when it is missing or its write time differs, so unchanged
                // files are not copied on every start.
                if (!File.Exists(dst) || File.GetLastWriteTimeUtc(dst) != File.GetLastWriteTimeUtc(src))
                {
                    File.Copy(src, dst, true);
                }
                // The first name dequeued is this assembly, and its references are not followed.
                // Only iTVCenter and what it pulls in are walked.
                if (seen.Count > 1)
                {
                    // ReflectionOnlyLoadFrom only reads metadata; none of the assembly's code runs
                    // here.
                    foreach (AssemblyName reference in Assembly.ReflectionOnlyLoadFrom(src).GetReferencedAssemblies())
                        todo.Enqueue(reference.Name);
                }
            }
        }
    }

    /// <summary>Lives in the ASP.NET application's domain and runs requests through HttpRuntime.</summary>
    public class AspHost : MarshalByRefObject
    {
        /// <summary>
        /// A null lease keeps the proxy alive no matter how long it stays idle between requests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public AspReply Process(AspRequest request)
        {
            // ProcessRequest can finish asynchronously. Done is set only in EndOfRequest, and only
            // then is Reply complete.
            var worker = new AspWorkerRequest(request);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne();
            return worker.Reply;
        }

        public void Unload()
        {
            HttpRuntime.UnloadAppDomain();
        }
    }

    /// <summary>
    /// Feeds one AspRequest into HttpRuntime and collects the answer into Reply and m_Body.
    /// </summary>
    internal class AspWorkerRequest : SimpleWorkerRequest
    {
        private readonly AspRequest m_Request;
        private readonly MemoryStream m_Body = new MemoryStream();
        public readonly AspReply Reply = new AspReply();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public AspWorkerRequest(AspRequest request)
            : base(request.Page, request.Query, TextWriter.Null)
        {
            m_Request = request;
        }

        /// <summary>
        /// Headers alternates name and value. The lookup ignores case, the first match wins, and an
        /// absent header gives null.
        /// </summary>
        private string Header(string name)
        {
            for (int i = 0; i < m_Request.Headers.Length; i += 2)
                if (string.Equals(m_Request.Headers[i], name, StringComparison.OrdinalIgnoreCase)) return m_Request.Headers[i + 1];
            return null;
        }

        public override string GetHttpVerbName() { return m_Request.Method; }
        public override string GetRawUrl() { return m_Request.RawUrl; }
        public override string GetRemoteAddress() { return m_Request.RemoteAddress; }
        /// <summary>
        /// Known headers are fetched by index, so they are looked up here by their standard name.
        /// </summary>
        public override string GetKnownRequestHeader(int index) { return Header(GetKnownRequestHeaderName(index)); }
        public override string GetUnknownRequestHeader(string name) { return Header(name); }

        /// <summary>
        /// Only names outside the known set are listed; the runtime gets the known ones through
        /// GetKnownRequestHeader.
        /// </summary>
        public override string[][] GetUnknownRequestHeaders()
        {
            var list = new List<string[]>();
            for (int i = 0; i < m_Request.Headers.Length; i += 2)
                if (GetKnownRequestHeaderIndex(m_Request.Headers[i]) < 0) list.Add(new[] { m_Request.Headers[i], m_Request.Headers[i + 1] });
            return list.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return m_Request.Body; }
        /// <summary>
        /// Body always carries the whole request body, so the runtime never asks for more.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// The description is dropped; only the code is kept.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { Reply.Status = statusCode; }
        /// <summary>
        /// Known headers are stored by name like the others, so Reply.Headers stays one flat
        /// name/value list.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
        public override void SendUnknownResponseHeader(string name, string value) { Reply.Headers.Add(name); Reply.Headers.Add(value); }
        public override void SendResponseFromMemory(byte[] data, int length) { m_Body.Write(data, 0, length); }

        public override void SendResponseFromMemory(IntPtr data, int length)
        {
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            m_Body.Write(bytes, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                // A negative length means up to the end of the file. For example, offset 100 in a
                // 1000-byte file gives 900 bytes.
                var bytes = new byte[length < 0 ? file.Length - offset : length];
                m_Body.Write(bytes, 0, file.Read(bytes, 0, bytes.Length));
            }
        }

        // Mono ends a request with the final flush, closing the connection (after an error) or EndOfRequest
        public override void FlushResponse(bool finalFlush) { if (finalFlush) EndOfRequest(); }
        public override void CloseConnection() { EndOfRequest(); }

        /// <summary>
        /// This can run more than once (final flush and CloseConnection). Each call rebuilds
        /// Reply.Body from everything written so far, and Done stays set.
        /// </summary>
        public override void EndOfRequest()
        {
            Reply.Body = m_Body.ToArray();
            Done.Set();
        }
    }
}
