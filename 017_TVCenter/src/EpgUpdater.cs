/*
 * Runs EPG acquisition over the DVB transport streams, one at a time, writing into a database in
 * the application data folder. Run groups device channels by transport stream, renames the
 * previous database to a backup and queues one group per stream. StartEpgDecoder, always invoked
 * through the dispatcher, takes the next group and starts a decoder for it. Each time a decoder
 * goes idle or loses its acquisition, the next one is started, and IsRunning turns false once the
 * queue is empty. Progress and CurrentChannel are read under the same lock and announced through
 * PropertyChanged for binding.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Util;
using WELTETIX.QUASL;
using WELTETIX.WPFCore;
using WELTETIX.TV.Configuration;
using WELTETIX.TV.Channels;
using WELTETIX.TV.PvrManager;
using WELTETIX.TV.Helper;

namespace TvApp
{
  #region EpgUpdater (binding helper)
  public class EpgUpdater : DispatcherObject, INotifyPropertyChanged
  {
    #region Constructor, destructor
    /// <summary>
    /// Constructor
    /// </summary>
    public EpgUpdater()
    {
      // Requires App.Current.TvContext to exist when the updater is constructed; the subscription
      // lets a decoder that loses its acquisition hand over to the next transport stream.
      var manager = App.Current.TvContext.Configuration.PvrManager;
      manager.AcquisitionStateChanged += OnAcquisitionStateChanged;
    }
    #endregion


    #region Public properties

    public bool CanRun
    {
      get 
      { 
        return App.Current.TvContext.Configuration.ChannelChecker.IsEpgDecoderAvailable( );
      }
    }

    public void Run( )
    {
      // Already running, nothing to do.
      if ( IsRunning )
      {
        return;
      }

      // Get list of channels to decode. Only DVB channels are relevant, and we
      // only need one instance of each transport stream. We arbitrarily use
      // the first device channel in the transport stream.
      Dictionary<long, List<IDeviceChannel>> tuneDict = GetChannels4Decode( );
      // Without any DVB device channels nothing is queued, and IsRunning stays false.
      if ( tuneDict.Count == 0 )
      {
        return;
      }

      lock ( this )
      {
        // Clears the target database before the new acquisition starts; see RemoveDatabase for the
        // rename to ".bak".
        RemoveDatabase( Path.Combine( WELTETIX.WPFCore.Application.AppDataPath, "PvrEpg.mdb" ) );

        // Convert dictionary to a queue for easy access.
        m_ChannelsToDecode = new Queue<List<IDeviceChannel>>( tuneDict.Values );
        m_MaxChannelsToDecode = m_ChannelsToDecode.Count;

        // If we have anything to do, start the acquisition process.
        if ( m_ChannelsToDecode.Count > 0 )
        {
          // The first decoder starts later on the dispatcher thread, so Run returns before any
          // decoding begins.
          Dispatcher.BeginInvoke( DispatcherPriority.Normal, new MethodNoParam( StartEpgDecoder ) );
        }
      }

      IsRunning = true;
    }
    
    public void Stop( )
    {
      // Not running, nothing to do.
      if ( !IsRunning )
      {
        return;
      }

      IEpgDecoder epgDecoder = null;
      // The current decoder is copied inside the lock, but the wait happens outside it, so the
      // event handlers, which lock the same object, are not held up by the wait.
      lock ( this )
      {
        // Cancel pending decodings.
        m_ChannelsToDecode.Clear( );

        epgDecoder = m_EpgDecoder;
      }

      // Wait for current decoder to stop.
      if ( epgDecoder != null && epgDecoder.State == WorkState.Running )
      {
        // Blocks the calling thread until the decoder's asynchronous stop completes.
        epgDecoder.Stop( null ).AsyncWaitHandle.WaitOne( );
      }
    }

    public bool IsRunning
    {
      get
      {
        bool isRunning;
        lock ( this )
        {
          isRunning = m_IsRunning;
        }
        return isRunning;
      }
      // The change notification is raised after the lock is released.
      private set
      {
        lock ( this )
        {
          m_IsRunning = value;
        }
        OnPropertyChanged( "IsRunning" );
      }
    }

    public double Progress
    {
      get
      {
        double progress;
        lock ( this )
        {
          if ( m_MaxChannelsToDecode == 0 )
          {
            return 0;
          }
          double channelProgress = (m_EpgDecoder != null) ? (m_EpgDecoder.Progress / 100.0) : 1.0;
          // Finished streams plus the fraction of the current one, divided by the total. Example:
          // 4 streams, 2 still queued and the current decoder at 50 → (4 − 2 − 1 + 0.5) / 4 =
          // 0.375. With no decoder, the current stream counts as complete.
          progress = (m_MaxChannelsToDecode - m_ChannelsToDecode.Count - 1 + channelProgress) / m_MaxChannelsToDecode;
          WELTETIX.QUASL.PTrace.D1( "Progress = {0}", progress.ToString( "f2" ) );
        }
        return progress;
      }
    }

    public IDeviceChannel CurrentChannel
    {
      get
      {
        IDeviceChannel ch;
        lock ( this )
        {
          ch = (m_EpgDecoder != null) ? m_EpgDecoder.CurrentChannel as IDeviceChannel : null;
        }
        return ch;
      }
    }

    #endregion


    #region Private helpers
    /// <summary>
    /// Builds a map from each DVB transport stream to its device channels, keeping at most one
    /// channel per device in each list.
    /// </summary>
    private Dictionary<long, List<IDeviceChannel>> GetChannels4Decode( )
    {
      IConfiguration config = App.Current.TvContext.Configuration;

      // Avoid any DVB transport stream duplicates for EPG decoding.
      Dictionary<long, List<IDeviceChannel>> tuneDict = new Dictionary<long, List<IDeviceChannel>>( );

      List<IChannelBase> channels = new List<IChannelBase>( );
      config.ChannelManager.ChannelsGet( channels, typeof( Channel ), null );
      foreach ( IChannel channel in channels )
      {
        IList<IChannelBase> deviceChannels = config.ChannelMapper.Channel2DeviceChannels( channel );
        foreach ( IDeviceChannel deviceChannel in deviceChannels )
        {
          if ( TunerHelper.IsDvb( deviceChannel.TunerType ) )
          {
            // Packs the original network id into the upper 32 bits and the transport stream id
            // into the lower 32 bits. Example: network 1, stream 5 → 4294967301. If the stream id
            // is a signed type, the UInt32 cast stops its sign from spreading into the upper half.
            long mergedTSID = (((long)deviceChannel.OriginalNetworkId) << 32) | ((UInt32)deviceChannel.TransportStreamId);
            if ( !tuneDict.ContainsKey( mergedTSID ) )
            {
              tuneDict[mergedTSID] = new List<IDeviceChannel>( );
            }
            List<IDeviceChannel> entry = tuneDict[mergedTSID];
            bool found = false;
            foreach ( IDeviceChannel ch in entry )
            {
              // A second channel on the same device and stream would tune the same multiplex, so
              // only the first one found is kept.
              if ( deviceChannel.Device == ch.Device )
              {
                found = true;
                break;
              }
            }
            if ( !found )
            {
              entry.Add( deviceChannel );
            }
          }
        }
      }
      return tuneDict;
    }

    /// <summary>
    /// Keeps one backup: any older ".bak" is deleted, then the database is renamed to it. Failures
    /// are traced and not rethrown, so Run goes ahead anyway.
    /// </summary>
    private void RemoveDatabase( String database )
    {
      try
      {
        if ( !File.Exists( database ) )
        {
          return;
        }

        String backup = database + ".bak";
        if ( File.Exists( backup ) )
        {
          File.Delete( backup );
        }

        File.Move( database, backup );
      }
      catch ( Exception ex )
      {
        PTrace.DW( "Unable to delete old EPG database {0}, Ex={1}", database, ex.Message );
      }
    }

    private void StartEpgDecoder()
    {
      // Remove existing decoder if running.
      IEpgDecoder oldDecoder = null;
      // Handlers are detached under the lock, while Dispose runs after the lock is released.
      lock ( this )
      {
        if ( m_EpgDecoder != null )
        {
          m_EpgDecoder.StateChanged -= OnEpgDecoderStateChanged;
          m_EpgDecoder.DataReceived -= OnEpgDecoderDataReceived;
          oldDecoder = m_EpgDecoder;
          m_EpgDecoder = null;
        }
      }
      if ( oldDecoder != null )
      {
        oldDecoder.Dispose( );
      }

      // Check if we have anything to do.
      if ( m_ChannelsToDecode.Count == 0 )
      {
        IsRunning = false;
      }
      else
      {
        // Create an EPG decoder that will use a database in the TVCenterSE program data folder.
        List<IDeviceChannel> deviceChannels = m_ChannelsToDecode.Dequeue( );
        IPvrManager pvrManager = App.Current.TvContext.Configuration.PvrManager;
        // The PVR manager stays locked while the decoder is requested and configured, and it is
        // unlocked in finally even if one of those steps throws.
        pvrManager.Lock( );
        try
        {
          IList<IEpgDecoder> epgDecoders = pvrManager.GetEpgDecoders( deviceChannels, 1, GetObjFlags.GetOne | GetObjFlags.RejectNonTv );
          if ( epgDecoders.Count > 0 )
          {
            PTrace.D1( "Start EPG decoding for '{0}'.", deviceChannels[0].DisplayName );
            oldDecoder = epgDecoders[0];
            oldDecoder.Acquire( );
            // The connection string points to the same file that Run renamed away.
            oldDecoder.Content = EpgContent.Booked | EpgContent.Running;
            oldDecoder.ConnectionString = Path.Combine( WELTETIX.WPFCore.Application.AppDataPath, "PvrEpg.mdb" );
            oldDecoder.StateChanged += OnEpgDecoderStateChanged;
            oldDecoder.DataReceived += OnEpgDecoderDataReceived;
            lock ( this )
            {
              m_EpgDecoder = oldDecoder;
              m_EpgDecoder.Run( null );
            }
          }
          else
          {
            PTrace.DW( "Skip EPG decoding for '{0}'!", deviceChannels[0].DisplayName );
            // When no decoder is available for this stream, the method schedules itself again to
            // move on to the next queued group.
            Dispatcher.BeginInvoke( DispatcherPriority.Normal, new MethodNoParam( StartEpgDecoder ) );
          }
        }
        catch ( Exception ex )
        {
          PTrace.DERR( ex.ToString( ) );
        }
        finally
        {
          pvrManager.Unlock( );
        }
      }
      OnPropertyChanged( "CurrentChannel" );
      OnPropertyChanged( "Progress" );
    }
    #endregion


    #region Event handlers
    private void OnAcquisitionStateChanged( IPvrMgrObj obj, AcquisitionReason reason )
    {
      // Trigger next decoding if we stopped in the middle of things.
      lock ( this )
      {
        // Reacts only to the decoder currently in use and only when it is no longer acquired;
        // events from other PVR objects are ignored.
        if ( Object.ReferenceEquals( m_EpgDecoder, obj ) && !obj.IsAcquired )
        {
          Dispatcher.BeginInvoke( DispatcherPriority.Normal, new MethodNoParam( StartEpgDecoder ) );
        }
      }
    }

    private void OnEpgDecoderStateChanged( IPvrMgrObj sender )
    {
      lock ( this )
      {
        PTrace.D1( "'{0}' {1}", m_EpgDecoder.CurrentChannel.DisplayName, m_EpgDecoder.State );
        // Idle means this stream's decoding has finished, so the next group is started on the
        // dispatcher.
        if ( m_EpgDecoder.State == WorkState.Idle )
        {
          PTrace.D1( "Done EPG decoding for '{0}', {1} channels left.", m_EpgDecoder.CurrentChannel.DisplayName, m_ChannelsToDecode.Count );
          Dispatcher.BeginInvoke( DispatcherPriority.Normal, new MethodNoParam( StartEpgDecoder ) );
        }
      }
    }

    private void OnEpgDecoderDataReceived( IEpgDecoder sender )
    {
      OnPropertyChanged( "Progress" );
    }
    #endregion 


    #region Notifications
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged( string name )
    {
      if ( PropertyChanged != null )
      {
        PropertyChanged( this, new PropertyChangedEventArgs( name ) );
      }
    }
    #endregion


    #region Data
    private Queue<List<IDeviceChannel>> m_ChannelsToDecode;
    private Int32 m_MaxChannelsToDecode;
    private IEpgDecoder m_EpgDecoder;
    private Boolean m_IsRunning;
    #endregion
  }
  #endregion
}
