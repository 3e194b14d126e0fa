using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Threading;
using Microsoft.Win32;

using HttpServer;
using HttpServer.Sessions;

using WELTETIX.QUASL;

//HServer
using HttpServer.HttpModules;

//Tv-Server
using WELTETIX.TV.Assistant;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.PvrManager;

using Interop.TaldeVel;
using IChannel = WELTETIX.TV.Channels.IChannel;
using ConfigurationManager = System.Configuration.ConfigurationManager;

using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
 
using WELTETIX.Misc.IO;


namespace WELTETIX.TV.RemoteTv
{
  /// <summary>
  /// Per-session pipeline: the PVR player pushes the channel to a local TCP port, ffmpeg reads that
  /// port and writes a .ts file, and the segmenter publishes it as an .m3u8 playlist under
  /// DocumentRoot.
  /// </summary>
  internal class SessionTranscoder
  {
    private IIPhoneWebServerManager m_Server;
    private IHttpSession m_Session;
    private IConfiguration m_Configuration;
    //
    //Waiting for Firmware support: PvrControl
    //
    IEpgDecoder m_EpgDecoder;
    
    //
    // Current parameters configured on this transcoder
    //
    private string m_m3uFilename; //Playlist file including segments to playback
    /// <summary>
    /// The full query string; an identical query on the next request reuses the running pipeline,
    /// any difference rebuilds it.
    /// </summary>
    private string m_Query;       //lor idantifying transcoder configuration changes
    private int    m_ChannelId;   //To idantify playback channel
    
    private string m_DecoderConnectionString = string.Empty;

    //
    // Phase 1: Create player which is streaming to ffmpeg encoder
    //

    //
    // Phase 2: Create ffmpeg which is encoding the stream provideb by player to video segments
    //     +-> parameters are provided by the client r.g. <VideoResolution>
    //
    private string m_StreamSrc;   //Source for the overall-stream 
    private string m_StreamDst;


    private IPlayer     m_Player;  //PVR-Player: Playing live-stream  
    private FFMpeg      m_FFmpeg;  //FFMpeg transcoder encodes source-stream to iPhone video-format (MPEG-ts container including video/audio)
    private Segmenter   m_Segmenter;

    //
    // Phase 3: Create playlist analyzer monvitoring available segments for streaming-client
    //
    public
      SessionTranscoder(
        IIPhoneWebServerManager server,
        IHttpSession session, 
        IIPhoneWebServerManager parent)
    {
      m_Server = server;
      m_Session = session;
      m_Configuration = parent.Configuration;
     
      m_ChannelId = -1;
      m_Query = string.Empty;
      m_DecoderConnectionString = Path.Combine(parent.Config.AppSettingsFolder, "PvrEpg.mdb");
      m_Enabled = false;
      m_OverlayMessage = null;

      //Can be used for sesion timeout
      Accessed = DateTime.Now;
    }

    bool m_Enabled;
    string m_OverlayMessage;
    public void Enable(string overlayMessage)
    {
      m_OverlayMessage = overlayMessage;
      m_Enabled = true;
    }

    //
    // Synch-helper for <Stream> and <session-cleanup>
    //
    private static int usePort = 38000;
    /// <summary>
    /// Ports are taken from startPort up to lastPort - 1 (38000..38255); usePort is static, so the
    /// range is shared by all sessions.
    /// </summary>
    private const int startPort = 38000;
    private const int lastPort  = startPort + 256;

    public DateTime Accessed
    {
      get;
      set;
    }


    public TvError Init(IHttpRequest request, IHttpResponse response)
    {
      if (!m_Enabled)
      {
        return TvError.SystemNotReady;
      }

      Accessed = DateTime.Now;

      TvError err = TvError.NoError;

      string query = request.QueryString.ToString(true);
      // Same query as the running pipeline: nothing is restarted, only Accessed was refreshed.
      if (query == m_Query)
      {
        //Reuse encoder
        return err;
      }
      //
      // New configuration
      //  stop streaming cleanup and restart...
      //
      int channelId = -1;
      if (request.QueryString[TvUriPath.ParamChannel].Value != null)
      {
        string value = request.QueryString[TvUriPath.ParamChannel].Value;
        // A missing channel parameter leaves -1, but a non-numeric value makes TryParse set 0, so
        // channel 0 is then looked up.
        Int32.TryParse(value, out channelId);
      }

      //This cleans up session settings
      Deinit();

      m_Query = query;
      m_ChannelId = channelId;

      try
      {
        // Example: usePort 38255 yields port 38255, the increment reaches lastPort and the counter
        // wraps to 38000.
        int port = usePort++;
        if (lastPort <= usePort)
        {
          usePort = startPort;
        }


        // Always true after the Deinit above, so file names are rebuilt with the new channel and
        // port.
        if (string.IsNullOrEmpty(m_m3uFilename))
        {
          // The first character of the URI path is dropped; a leading separator would make
          // Path.Combine discard DocumentRoot.
          m_m3uFilename = Path.Combine(m_Server.DocumentRoot, TvUriPath.Temp.Substring(1));
          // Example: channel 12 on port 38003 gives "12_38003.m3u8", and m_StreamDst becomes
          // "12_38003.ts" beside it.
          m_m3uFilename = Path.Combine(m_m3uFilename, string.Format("{0}_{1}.m3u8", m_ChannelId, port));
          
          m_StreamSrc = "sess_" + m_Session.Id + ".ts";
          m_StreamDst = m_m3uFilename.Replace(".m3u8", ".ts");
          // Removes leftovers of an earlier run with the same channel and port so the segmenter
          // starts from empty files.
          if (File.Exists(m_m3uFilename))
          { 
            File.Delete(m_m3uFilename);
          }
          if (File.Exists(m_StreamDst))
          {
            File.Delete(m_StreamDst);
          }
        }
        //
        //Waiting for firmware support
        //
        if(m_Player == null)
        {
          PTrace.D1("Start streaming...alloc pvr.");
          err = AllocPvrNetworkPlayer(m_ChannelId, out m_Player);
          if (err != TvError.NoError)
          {
            Deinit();
            return err;
          }
          
          // Player output and ffmpeg input below must use the same port.
          m_Player.DestinationPath = string.Format("TCP:127.0.0.1:{0}",port);
        }


        if (m_FFmpeg == null)
        {
          m_FFmpeg = new FFMpeg();
          m_FFmpeg.Source = string.Format("http://127.0.0.1:{0}/{1}", port, m_StreamSrc);

          string preset = null;
          if (request.QueryString[TvUriPath.ParamPreset].Value != null)
          {
            preset = request.QueryString[TvUriPath.ParamPreset].Value;
          }

          if (string.IsNullOrEmpty(preset))
          {
            preset = "iPhone.H264(320x240).stream.ffpreset";
          }

          m_FFmpeg.Preset = preset;
          //
          //Bind additional parameters from HTTP-request
          //
          foreach (HttpInputItem item in request.QueryString)
          {
            //Exclude arguments which have to be fix (server-restrictions)
            if ((!string.IsNullOrEmpty(item.Name))&&
                (FFMpeg.AllowedOverloadParameters.Contains(item.Name)))
            {
              m_FFmpeg.OverloadParameters.Add(item.Name, item.Value);
            }
          }

          m_FFmpeg.IsProgressEnabled = false;
          m_FFmpeg.IsTextOutputEnabled = false;
          m_FFmpeg.Destination = m_StreamDst;


          NameValueCollection appSettings = ConfigurationManager.AppSettings;

          string wndState;
          wndState = appSettings["FFMpegIsWindowVisible"];
          // Case-insensitive: "true" and "TRUE" also enable the window.
          m_FFmpeg.IsWindowVisible = (!string.IsNullOrEmpty(wndState)) && (0 == string.Compare(wndState, "True", true));
          if (m_FFmpeg.IsWindowVisible)
          {
            string verboseLevel = appSettings["FFMpegVerboseLevel"];
            // Verbose level is only passed with a visible window, defaulting to "0".
            m_FFmpeg.OverloadParameters.Add("v", (string.IsNullOrEmpty(verboseLevel) ? "0" : verboseLevel));
          }
          else //Normal mode: Logfile-support will output to console...wthout window: will not help
          {
            string logging = appSettings["FFMpegIsLogEnabled"];
            if ((!string.IsNullOrEmpty(logging)) && (0 == string.Compare(logging, "True", true)))
            {
              string filename = Path.Combine(m_Server.DocumentRoot, TvUriPath.Temp.Substring(1));
                     filename = Path.Combine(filename, string.Format("FFMpeg_{0}.log", m_Session.Id));
              
              string isLogAppend = appSettings["FFMpegIsLogAppend"];
              bool append = (!string.IsNullOrEmpty(isLogAppend)) && (0 == string.Compare(isLogAppend, "True", true));
              if(!append)
              {
                // A failed delete is ignored, so the log then continues in the existing file.
                try
                {
                  if (File.Exists(filename))
                  {
                    File.Delete(filename);
                  }
                }
                catch { /* ignore any error (probably file is in use) */ }
              }
              m_FFmpeg.LogFilePath = filename;
            }
          }
          

          // Lets the transcoder tear itself down once ffmpeg stops.
          m_FFmpeg.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnTranscodePropertyChanged);
        }

        //
        //Start processing pipeline
        //

        //1. Start player and stream to ffmpeg
        m_Player.Run(OnPlayerRunCompleted);
        //wait a moment for the network-sink to get alive    
        Thread.Sleep(100);

        //Start segmenter
        if (m_Segmenter == null)
        {
          m_Segmenter = new Segmenter(m_Server.DocumentRoot, m_m3uFilename);
          m_Segmenter.Run();
          // Registers the .ts path relative to DocumentRoot; m_StreamDst always starts with
          // DocumentRoot because it was built from it.
          m_Segmenter.Addfile(m_StreamDst.Substring(m_Server.DocumentRoot.Length));
        }

        //
        // Update EPG-data (e.g. for overlay info)
        //
        StartEpgUpdate();
        return TvError.NoError;
      }
      catch (Exception ex)
      {
        PTrace.DERR(ex);
      }

      // Reached only after an exception; err is then usually still NoError, but Deinit has reset
      // m_ChannelId so GetPlaylist returns null.
      Deinit();
      return err;
    }

    private void OnTranscodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // m_ChannelId >= 0 means the pipeline is active; after Deinit the notification is ignored.
      if ((e.PropertyName == "IsTranscoding")&&(m_ChannelId>=0))
      { //ffmpeg has been stopped working
        if (!m_FFmpeg.IsTranscoding)  
        {
          PTrace.DERR("ffmpeg has stopped working => release session transcoder!");
          // A new delegate removes the old one because delegates compare by target and method.
          m_FFmpeg.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnTranscodePropertyChanged); //Avoid this function to be called twice (lim: cannot be called after Deinit() )
          // Deinit runs asynchronously, not inside the ffmpeg notification.
          new EventHandlerT(Deinit).BeginInvoke(null, null);
        }
      }
    }
    //
    //Stop any recording/playback settings...
    //
    public void Deinit()
    {
      PTrace.D1("Deinit session transcoder...");
      
      // Serializes teardown with GetPlaylist and StartEpgUpdate, which lock the same object.
      lock (this)
      {
        m_Query = string.Empty;
        m_ChannelId = -1;

        //1. Stop all worker threads
        if (m_Segmenter != null)
        {
          // The segmenter is stopped before the playlist it writes is deleted, and ffmpeg before
          // its .ts output is deleted.
          m_Segmenter.Stop();
          m_Segmenter = null;
        }

        if (!string.IsNullOrEmpty(m_m3uFilename))
        {
          if (File.Exists(m_m3uFilename))
          {
            File.Delete(m_m3uFilename);
          }
          m_m3uFilename = null;
        }

        if (m_FFmpeg != null)
        {
          m_FFmpeg.Stop();
          m_FFmpeg = null;

          if(File.Exists(m_StreamDst))
          {
            File.Delete(m_StreamDst);
          }
          m_StreamDst = null;
        }

        //
        //Stop PvrControl singnal update: Anything else stay's
        //
        StopEpgUpdate();
        //


        if (m_Player != null)
        {
          // The field is cleared first so OnAcquisitionStateChanged stops matching this player
          // during disposal.
          IPlayer player = m_Player;
          m_Player = null;
          DisposePvrNetworkPlayer( player );
        }
      }
      PTrace.D1("Deinit session transcoder...done.");
    }

    public byte[] GetPlaylist()
    {
      // -1 after Deinit or before a successful Init.
      if (m_ChannelId < 0)
      {//No valid transcoder
        return null;
      }

      Accessed = DateTime.Now;
      // Polls every 50 ms with no time limit; only a stopped or missing segmenter ends the wait
      // with null.
      while (true)
      {
        lock (this)
        {
          if ((m_Segmenter == null) || (!m_Segmenter.IsRunning))
          {//Disposed...
            return null;
          }

          if (m_Segmenter.IsValid)
          {

            m_Segmenter.Flush();
            break;
          }
        }
        Thread.Sleep(50);
      }

      using (FileStream fs = new System.IO.FileStream(m_m3uFilename, System.IO.FileMode.Open, FileAccess.Read ))
      {
        byte[] buffer = new Byte[fs.Length];
        fs.Read(buffer, 0, buffer.Length);
        return buffer;
      }//f
    }

    public string DestinationFilename
    {
      get
      {
        if (m_m3uFilename == null)
        {
          return null;
        }

        // Same name as m_StreamDst, derived from the playlist name.
        return m_m3uFilename.Replace(".m3u8", ".ts");
      }
    }

    //
    // Alloc PVRX player for current channel (and overloaded layout)
    //
    private TvError AllocPvrNetworkPlayer(int channelId, out IPlayer player)
    {
      player = null;

      //
      // Find TV-Server channel for given ID
      //
      IChannelManager channelMgr = m_Configuration.ChannelManager;
      IChannel channel = channelMgr.ChannelGet(channelId, typeof(Channel));
      if (channel == null)
      {
        return TvError.ChannelNotFound;
      }

      //
      // Find physical channel (Stream-source settings: Sat/DVB-T/DVB-C/Analog)
      //
      IList<IChannelBase> physicalChannels = m_Configuration.ChannelMapper.Channel2DeviceChannels(channel);
      if ((physicalChannels == null)||(physicalChannels.Count==0))
      {
        return TvError.InvalidChannel;
      }

      //
      //Bind player to device
      //
      TvError err = TvError.NoError;

      PlayerAllocFlags flags = PlayerAllocFlags.NetworkInGraph;

      //
      //Auto-graph detection
      //
      player = PlayerHelper.AllocPvrPlayer(m_Configuration.PvrManager, physicalChannels, flags);
      if (player == null)
      {
        return TvError.InvalidService;
      }

      //
      //Configure playback mode
      //
      player.VideoRendererMode = VideoRendererMode.NoRenderer;


      //
      //Support PvrControl (Link-Quality...)
      //
      player.PvrControl = new PvrControl3Class();
      
      //Normal playback mode (but result will be used for timeshift check directly...)
      player.SetTimeshiftMode(true, new EventHandlerT<object, object>(OnPlayerTimeshiftModeChanged));
    

      //
      //Avoid lockout of this graph by using TvServer for EPG grabbing
      //
      IPvrManager pvrManager = m_Configuration.PvrManager;
      // Both subscriptions are added per allocated player and removed in DisposePvrNetworkPlayer;
      // they must stay paired.
      pvrManager.AcquisitionStateChanged += new EventHandlerT<IPvrMgrObj, AcquisitionReason>(OnAcquisitionStateChanged);

      //
      //Handle sleep-state of the machine
      //
      Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(OnPowerModeChanged);

      return err;
    }

    //
    // Release PVRX player for current channel (and overloaded layout)
    //
    private void DisposePvrNetworkPlayer(IPlayer player)
    {
      IPvrManager pvrManager = m_Configuration.PvrManager;
      pvrManager.AcquisitionStateChanged -= new EventHandlerT<IPvrMgrObj, AcquisitionReason>(OnAcquisitionStateChanged);
      Microsoft.Win32.SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(OnPowerModeChanged);

      if (player != null)
      {
        if (player.IsAcquired)
        {
          //Stop player: e.g. terminate connection with remote player
          if ((player.State == WorkState.Runnig) || 
              (player.State == WorkState.Paused))
          {
            // Blocks until the player has stopped before its control is removed.
            player.Stop(null).AsyncWaitHandle.WaitOne();
          }

          //Stop Msnm polling	
          player.PvrControl = null;
        }

        // Checked again because stopping may already have released the player.
        if (player.IsAcquired)
        {
          player.Release();
        }

        player.Dispose();
        player = null;
      }
    }

    //
    //Event: Playback has been started up: start transcoding
    //
    public void OnPlayerRunCompleted(object sender, object result)
    {
      PTrace.D1("OnPlayerRunCompleted: Network-player result={0}", result);
      //
      //Waiting to ffmpeg: Log debugging...(but not required...)
      //
      PTrace.D1("Start FFMpeg " + m_FFmpeg.Commandline);
      bool b = m_FFmpeg.Start();
      // A failed start is only logged; GetPlaylist then keeps waiting on the segmenter.
      if (!b)
      {
        PTrace.DERR("Start FFMpeg failed: " + m_FFmpeg.LastErrorCode);
      }
    }

    //
    //Event: Acquisition state of a TV-Server graph has been changed
    //
    private void OnAcquisitionStateChanged(IPvrMgrObj obj, AcquisitionReason reason)
    {
      if ((obj == null) || (m_Player == null))
      {
        return;
      }
      //Filter on relevant graphs of this plugin only: So not evey EPG-Update
      if (reason != AcquisitionReason.Exclusive)
      {
        return;
      }
      if (obj.DeviceName != m_Player.DeviceName)
      {
        return;
      }
      if ((obj is IRecorder) || (obj is IPlayer))
      { //Some other will use this device for recording/playback: Release session...
        new EventHandlerT(Deinit).BeginInvoke(null, null);
      }
    }

    //
    //Event: Handle any change of the machine state
    //
    private void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
    {
      Microsoft.Win32.PowerModes powerChange = e.Mode;
      switch (powerChange)
      {
        case Microsoft.Win32.PowerModes.Resume:
          {
            // After resume the pipeline is dropped; m_Query is cleared, so the next request
            // rebuilds it.
            new EventHandlerT(Deinit).BeginInvoke(null, null);
            break;
          }
      }
    }

    private void OnPlayerTimeshiftModeChanged(object sender, object result)
    {
    }

    private void StartEpgUpdate()
    {
      if (m_Player == null)
      {
        return;
      }

      //
      //Currently just Made-To-Fit-Client (check channel is not enough...but stream is)
      //
      IList<IEpgDecoder> epgDecoders = m_Configuration.PvrManager.GetEpgDecoders(m_Player.CurrentChannel, 
                                                                                 1/*Stream for this channel*/,
                                                                                 GetObjFlags.OrderByFreeDevice | 
                                                                                 GetObjFlags.Acquired |
                                                                                 GetObjFlags.AvoidConflict);
      
      if (epgDecoders.Count <= 0)
      {
        return; //no epg 
      }

      IEpgDecoder use;
      lock (this)
      {
        // The first decoder is taken, as the list is ordered by free device.
        use = epgDecoders[0];
        m_EpgDecoder = use;
        m_EpgDecoder.Acquire();
      }

      // A decoder that is already decoding keeps its current content and connection string.
      if (!use.IsDecoding)
      {
        use.Content = EpgContent.OverlaList;
        use.ConnectionString = m_DecoderConnectionString;
        use.Run(null);
      }
    }

    private void StopEpgUpdate()
    {
      IEpgDecoder   epgDecoder;
      lock (this)
      {
        if (m_EpgDecoder == null)
        {
          return;
        }
        // Swapped under the lock so a second call returns early instead of stopping the decoder
        // twice.
        epgDecoder = m_EpgDecoder;
        m_EpgDecoder = null;
      }
      try
      {
        if (epgDecoder.IsAcquired)
        {
          IAsyncResult res = epgDecoder.Stop(null);
          // Waits for the decoder to stop before releasing it.
          res.AsyncWaitHandle.WaitOne();
          if (epgDecoder.IsAcquired)
          {
            epgDecoder.Release();
          }
        }
      }
      catch (Exception ex)
      {
        //endless loop when TV-Server fails to activate device...
        PTrace.DERR("NOTE: better find the reason for this failure!");
        PTrace.DERR(ex);
      }
      //
      //Dispose
      //
      epgDecoder.Dispose();
      epgDecoder = null;
    }
  } 
}
