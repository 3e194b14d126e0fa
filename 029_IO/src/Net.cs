/*
 * Provides network helpers: a threaded download with progress, cancel and completion signals, a
 * port reachability check against an external service, a 16-bit CRC, and a helper that opens a new
 * mail. BeginDownload starts a background thread that copies the response into a file. The Result
 * object handed to the caller is also where that thread stores its error and marks completion, and
 * EndDownload waits on its event. The access check runs Check on a Task and returns that Task as
 * the IAsyncResult, so End just reads its Result. CRCCalc needs Init before crctablefast, because
 * Init fills the table and the start value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WELTETIX.Misc.IO
{
    public delegate void HttpDownloadProgressCallback(IAsyncDownloadResult downloadResult, long totalBytes, long bytesSoFar, DateTime startTime);
    public delegate void HttpDownloadDoneCallback(IAsyncDownloadResult downloadResult);

    public interface IAsyncDownloadResult : IAsyncResult
    {
        void Cancel();
        bool WasCanceled { get; }
        bool Failed { get; }
    }

    /// <summary>Downloads a URI (http, https, file) into a file on a thread of its own.</summary>
    public class HttpDownload
    {
        /// <summary>
        /// Read when BeginDownload is called; values below 1024 are raised to 1024.
        /// </summary>
        public int BufferSize = 8192;

        class Result : IAsyncDownloadResult
        {
            readonly ManualResetEvent m_Done = new ManualResetEvent(false);
            /// <summary>
            /// volatile because the caller's thread sets the cancel flag and the download thread
            /// sets completion.
            /// </summary>
            volatile bool m_Cancel, m_Completed;
            public Exception Error;

            public void Cancel() { m_Cancel = true; }
            /// <summary>
            /// A cancel requested at any time, even after completion, makes WasCanceled true once
            /// completed and keeps Failed false.
            /// </summary>
            public bool WasCanceled { get { return m_Cancel && m_Completed; } }
            public bool Failed { get { return Error != null && !m_Cancel; } }
            public bool IsCancelRequested { get { return m_Cancel; } }
            public object AsyncState { get { return null; } }
            public WaitHandle AsyncWaitHandle { get { return m_Done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return m_Completed; } }
            /// <summary>
            /// The flag is set before the event, so a waiter woken by the event sees IsCompleted
            /// true.
            /// </summary>
            public void Complete() { m_Completed = true; m_Done.Set(); }
        }

        public IAsyncDownloadResult BeginDownload(Uri uri, string path)
        {
            return BeginDownload(uri, path, null, null);
        }

        public IAsyncDownloadResult BeginDownload(Uri uri, string path, HttpDownloadProgressCallback progress, HttpDownloadDoneCallback done)
        {
            var result = new Result();
            int bufferSize = Math.Max(1024, BufferSize);
            // The buffer size is captured now, so later changes to BufferSize do not affect this
            // download; a background thread does not keep the process alive.
            new Thread(() => Run(uri, path, bufferSize, progress, done, result)) { IsBackground = true, Name = "HttpDownload" }.Start();
            return result;
        }

        static void Run(Uri uri, string path, int bufferSize, HttpDownloadProgressCallback progress, HttpDownloadDoneCallback done, Result result)
        {
            DateTime start = DateTime.Now;
            try
            {
                using (WebResponse response = WebRequest.Create(uri).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(path))
                {
                    long total = response.ContentLength, soFar = 0;
                    byte[] buffer = new byte[bufferSize];
                    int read;
                    // Cancel is checked before each read, so it takes effect after at most one
                    // more block; progress runs once per block on the download thread, with total
                    // passed as the response reports it.
                    while (!result.IsCancelRequested && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        soFar += read;
                        if (progress != null) progress(result, total, soFar, start);
                    }
                }
                // Thrown after the using blocks have closed the file, so the catch can delete it;
                // Error then holds an OperationCanceledException.
                if (result.IsCancelRequested) throw new OperationCanceledException("Download canceled");
            }
            catch (Exception ex)
            {
                result.Error = ex;
                // Any failure, including one before the file was opened, deletes whatever is at
                // path; errors from the delete itself are ignored.
                try { File.Delete(path); } catch (Exception) { }
            }
            // Complete runs before done, so the callback and EndDownload both see a finished
            // result; done runs on the download thread.
            result.Complete();
            if (done != null) done(result);
        }

        /// <summary>Waits for the download; null when it succeeded, else what went wrong.</summary>
        public Exception EndDownload(IAsyncDownloadResult downloadResult)
        {
            // Blocks until Complete; the cast only succeeds for results returned by BeginDownload.
            downloadResult.AsyncWaitHandle.WaitOne();
            return ((Result)downloadResult).Error;
        }
    }

    public enum InternetAccessCheckResult
    {
        InternetAccessCheckSuccess, InternetAccessCheckFailed, InternetAccessCheckNotPossible, InternalError, NoAccessToInternet, NoAccessFromInternet,
    }

    public class InternetAccessCheckInfo
    {
        public InternetAccessCheckResult InternetAccessCheckResult { get; set; }
        public IPAddress InternetIPAddress { get; set; }
        public object StateObject { get; set; }
    }

    /// <summary>
    /// Asks the access-check service (URL in the environment variable TVCENTER_ACCESSCHECK_URL) for this machine's
    /// internet address and whether it reached the given port from outside. The service answers GET url?port=N
    /// with the caller's address on the first line and "open" or "closed" on the second.
    /// </summary>
    public static class InternetAccessCheck
    {
        public static IAsyncResult BeginGetInternetIpAddressWithPortCheck(int port, object state, AsyncCallback callback)
        {
            // state becomes the task's AsyncState, and the callback receives the task itself as
            // its IAsyncResult on a continuation.
            Task<InternetAccessCheckInfo> task = Task.Factory.StartNew(s => Check(port, s), state);
            if (callback != null) task.ContinueWith(t => callback(t));
            return task;
        }

        public static InternetAccessCheckInfo EndGetInternetIpAddressWithPortCheck(IAsyncResult asyncResult)
        {
            // Blocks until Check finishes; Check catches its own exceptions and reports them
            // through the result code instead.
            return ((Task<InternetAccessCheckInfo>)asyncResult).Result;
        }

        static InternetAccessCheckInfo Check(int port, object state)
        {
            var info = new InternetAccessCheckInfo { StateObject = state, InternetAccessCheckResult = InternetAccessCheckResult.InternetAccessCheckNotPossible };
            string url = Environment.GetEnvironmentVariable("TVCENTER_ACCESSCHECK_URL");
            // With no URL configured the result is InternetAccessCheckNotPossible, and no request
            // is made.
            if (string.IsNullOrEmpty(url)) return info;
            try
            {
                string[] lines;
                // Lines are split on '\n'; the Trim calls below remove any '\r'.
                using (var client = new WebClient()) lines = client.DownloadString(url + "?port=" + port).Split('\n');
                IPAddress address;
                // A first line that is not an address gives InternetAccessCheckFailed; after that,
                // only an exact "open" on the second line counts as success, and anything else,
                // including a missing line, gives NoAccessFromInternet.
                if (!IPAddress.TryParse(lines[0].Trim(), out address)) info.InternetAccessCheckResult = InternetAccessCheckResult.InternetAccessCheckFailed;
                else
                {
                    info.InternetIPAddress = address;
                    info.InternetAccessCheckResult = lines.Length > 1 && lines[1].Trim() == "open"
                        ? InternetAccessCheckResult.InternetAccessCheckSuccess : InternetAccessCheckResult.NoAccessFromInternet;
                }
            }
            catch (WebException ex)
            {
                // An HTTP error status means the service answered, so it gives
                // InternetAccessCheckFailed; other web errors, such as a failed connection, give
                // NoAccessToInternet.
                info.InternetAccessCheckResult = ex.Status == WebExceptionStatus.ProtocolError
                    ? InternetAccessCheckResult.InternetAccessCheckFailed : InternetAccessCheckResult.NoAccessToInternet;
            }
            catch (Exception) { info.InternetAccessCheckResult = InternetAccessCheckResult.InternalError; }
            return info;
        }
    }

    /// <summary>Table-driven CRC (the parameters of the chosen CRCCode).</summary>
    public class CRCCalc
    {
        public enum CRCCode { CRC_CCITT }

        readonly ulong[] m_Table = new ulong[256];
        ulong m_Init;

        /// <summary>CRC-CCITT: 16 bit, polynomial 0x1021, start 0xFFFF, not reflected.</summary>
        public void Init(CRCCode code)
        {
            const ulong poly = 0x1021;
            m_Init = 0xFFFF;
            for (ulong i = 0; i < 256; i++)
            {
                // Builds the table MSB-first: the index byte is moved to the top of 16 bits and
                // shifted eight times, XORing the polynomial whenever bit 15 is set; the mask
                // keeps 16 bits.
                ulong crc = i << 8;
                for (int b = 0; b < 8; b++) crc = (crc & 0x8000) != 0 ? (crc << 1) ^ poly : crc << 1;
                m_Table[i] = crc & 0xFFFF;
            }
        }

        public ulong crctablefast(byte[] data)
        {
            ulong crc = m_Init;
            // For each byte, the high byte of crc XOR the data byte selects a table entry, which
            // is XORed with crc shifted left by 8 and masked to 16 bits; empty data returns
            // 0xFFFF. Without Init the table is all zeros, so the result is 0.
            foreach (byte b in data) crc = ((crc << 8) ^ m_Table[((crc >> 8) ^ b) & 0xFF]) & 0xFFFF;
            return crc;
        }
    }

    public static class MailTo
    {
        /// <summary>Opens a new mail in the user's mail program (xdg-email where there is no Windows shell).</summary>
        public static void Send(string address, string subject, string body, string[] attachments)
        {
            // On Windows a mailto URI goes to the shell; the address is not escaped and
            // attachments are not passed.
            if (Path.DirectorySeparatorChar == '\\')
            {
                Process.Start(string.Format("mailto:{0}?subject={1}&body={2}", address, Uri.EscapeDataString(subject ?? ""), Uri.EscapeDataString(body ?? "")));
                return;
            }
            var args = new System.Text.StringBuilder();
            args.AppendFormat("--utf8 --subject \"{0}\" --body \"{1}\"", Quote(subject), Quote(body));
            // Each attachment becomes its own --attach argument; a null array counts as empty.
            foreach (string file in attachments ?? new string[0]) args.AppendFormat(" --attach \"{0}\"", Quote(file));
            args.AppendFormat(" \"{0}\"", Quote(address));
            // UseShellExecute false runs xdg-email directly, found through PATH.
            Process.Start(new ProcessStartInfo("xdg-email", args.ToString()) { UseShellExecute = false });
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the added backslashes are not
        /// doubled again: a"b becomes a\"b.
        /// </summary>
        static string Quote(string s) { return (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\""); }
    }
}
