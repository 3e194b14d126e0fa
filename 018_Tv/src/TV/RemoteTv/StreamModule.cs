/*
 * Streams the session transcoder's growing output file to the client. OnProcess gets the file name
 * from the SessionTranscoder stored in the session and waits for the file to appear. It then sends
 * up to the requested length, starting at the requested offset, in fixed-size blocks. KeepRunning
 * is polled throughout, so removing the transcoder from the session ends both the wait and the
 * send loop.
 */
using System;
using System.Threading;
using System.IO;

using HttpServer;
using HttpServer.Sessions;

using WELTETIX.TV.Assistant;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;

using WELTETIX.QUASL;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.IO;
 

namespace WELTETIX.TV.RemoteTv
{
  internal class StreamModule : BaseModule
  {
    public 
      StreamModule(IIPhoneWebServerManager parent)
      :base(parent)
    {
    }

    protected override string UriPath
    {
      get { return TvUriPath.ChannelStream; }
    }
    /// <summary>
    /// Reads 32768 bytes at a time, so a 100000-byte request goes out as three 32768-byte blocks
    /// and one of 1696.
    /// </summary>
    private static int c_ReadBlockSize = 65536/2; //32K: Special value for testing purposes (avoid packet-fragmentation)

    private bool KeepRunning(IHttpSession session)
    {
      SessionTranscoder enc = (SessionTranscoder)session[TvSessionParam.Transcoder];
      return enc != null;
    }

    protected override bool OnProcess(IHttpRequest request, IHttpResponse response, IHttpSession session)
    {
      string dstPath;

      // The session lock is held only while reading the transcoder, not during the long send
      // below.
      lock (session)
      {
        SessionTranscoder enc = (SessionTranscoder)session[TvSessionParam.Transcoder];
        if (enc == null)
        {
          return false;
        }
        enc.Accessed = DateTime.Now;

        dstPath = enc.DestinationFilename;
      }

      if (string.IsNullOrEmpty(dstPath))
      {
        return true; //Let everything the session init handler has prepared
      }

      // A parse failure yields 0: a bad offset starts at the file's beginning, and a bad length
      // sends no body.
      long offset = 0;
      if (request.QueryString[TvUriPath.ParamOffset].Value != null)
      {
        string value = request.QueryString[TvUriPath.ParamOffset].Value;
        Int64.TryParse(value, out offset);
      }

      const 
        long c_MaxLength = 30000000;
      // Without a length parameter, 30,000,000 bytes are announced and sent.
      long length = c_MaxLength;
      if (request.QueryString[TvUriPath.ParamLength].Value != null)
      {
        string value = request.QueryString[TvUriPath.ParamLength].Value;
        Int64.TryParse(value, out length);
      }

      //
      //Wait until file exists
      //
      long wait = 60000;
      // Polls every 100 ms for up to 60 seconds (600 tries) before throwing, and returns early
      // once the transcoder leaves the session.
      while (!File.Exists(dstPath))
      {
        Thread.Sleep(100);

        wait -= 100;
        if (wait <= 0)
        {
          throw new Exception("timeout while wait for transcoder!");
        }
        if (!KeepRunning(session))
        {
          return true;
        }
      }

      // ReadWrite sharing lets the transcoder keep writing the file while it is read here.
      using (FileStream fs = new System.IO.FileStream(dstPath, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        long seek = fs.Seek(offset, System.IO.SeekOrigin.Begin);
        if (seek != offset)
        {
          PTrace.DERR("Stream...seek to offset={0} failed!", offset);
        }

        if (!string.IsNullOrEmpty(request.Headers["if-Modified-Since"]))
        {
          DateTime modifedSince = DateTime.Parse(request.Headers["if-Modified-Since"]);
          if (modifedSince.CompareTo(File.GetLastWriteTime(dstPath)) >= 0)
          {
            response.Status = System.Net.HttpStatusCode.NotModified;
          }
        }

        // The announced length is the requested one, not the current file size, because the file
        // is still growing.
        response.ContentLength = length;
        response.ContentType = MimeTypes.Video_IPHONE; 
        response.AddHeader("Pragma", "no-cache");
        response.AddHeader("Cache-Control", "no-cache");

        response.SendHeaders();

        if((request.Method != "Headers")&&(response.Status!=System.Net.HttpStatusCode.NotModified))
        {
          byte[] buffer = new byte[c_ReadBlockSize];
          int readSize;
          while (0 < length)
          {
            if (!KeepRunning(session))
            {
              break;
            }
            int doReadSize = (c_ReadBlockSize <= length) ? c_ReadBlockSize : (int)length;
            readSize = fs.Read(buffer, 0, doReadSize);
            // At the end of the data written so far, wait 20 ms and retry instead of ending the
            // response.
            if (readSize == 0)
            {
              Thread.Sleep(20);
              continue;
            }
            try
            {
              response.SendBody(buffer, 0, readSize);
            }
            catch (Exception err)
            {
              PTrace.DW("WriteStream failed - {0}", err.Message);
              break;
            }
            // The loop ends when the announced length has been sent, the transcoder is gone or a
            // write fails.
            length -= readSize;
          }
        }
      } //f
        
      return true;
    }
  }
}
