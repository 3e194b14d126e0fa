/*
 * View model for the TV transport bar that extends TransportControlModel with previous, next and
 * last channel switching, JPEG snapshots, instant recording and timeshift play, pause and stop.
 * The constructor binds the static routed commands to can-execute and execute lambdas and
 * subscribes to the global task manager. Changes to the MediaPlayer property and to its Source,
 * IsTimeshift and WorkState properties refresh the recording task id, the channel tooltip texts
 * and the timeshift flags. IsRecording is derived from the stored task id, which is recomputed on
 * the Dispatcher after every task state change. SwitchChannel remembers the channel being left as
 * LastChannel, at most once per ten-second window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using WELTETIX.WPFCore;
using WELTETIX.WPFCoreMedia;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Windows;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Record;
using WELTETIX.TV.Tasks;
using WELTETIX.TV.Helper;
using QUASL = WELTETIX.QUASL;

namespace TvApp
{
	public class AppTransportControlModel : TransportControlModel
	{
		#region Commands

		/// <summary>
		/// Static commands are shared by all instances; each instance attaches its own handlers in
		/// the constructor.
		/// </summary>
		public static RoutedCommand CmdSetPreviousChannel	= new RoutedCommand();
		public static RoutedCommand CmdSetNextChannel		= new RoutedCommand();
		public static RoutedCommand CmdSetLastChannel		= new RoutedCommand();
		public static RoutedCommand CmdSnapshot					= new RoutedCommand();
		public static RoutedCommand CmdRecord						= new RoutedCommand();
		public static RoutedCommand CmdStopRecord				= new RoutedCommand();

		#endregion

		#region Construction

		public AppTransportControlModel()
		{
			// Starting at the current time lets the first SwitchChannel pass its throttle check
			// and record LastChannel immediately.
			m_LastChannelNextUpdateTime = DateTime.Now;
			// IsRecording stays false until UpdateRecordingTaskId finds a matching task.
			m_RecordingTaskId = TaskManager.InvalidTaskId;

			RegisterCommand( CmdSetPreviousChannel	, param => CanSetPreviousChannel, param => SetPreviousChannel()	);
			RegisterCommand( CmdSetNextChannel		, param => CanSetNextChannel	, param => SetNextChannel()		);
			RegisterCommand( CmdSetLastChannel		, param => CanSetLastChannel	, param => SetLastChannel()		);
			RegisterCommand( CmdSnapshot				, param => CanSnapshot			, param => Snapshot()					);
			RegisterCommand( CmdRecord					, param => CanRecord			, param => Record()						);
			RegisterCommand( CmdStopRecord			, param => CanStopRecord		, param => StopRecord()				);
			// Every task state change in the global manager triggers a recalculation of the
			// recording task id for this model.
			TaskManager.Global.TaskStateChanged += OnTaskStateChanged;
		}
		#endregion

		#region ChannelMediaPlayerContext

		/// <summary>
		/// Gets/sets the ChannelMediaPlayerContext that this view model represents
		/// </summary>
		public ChannelMediaPlayerContext ChannelMediaPlayerContext
		{
			get { return m_ChannelMediaPlayerContext; }
			set
			{
				if( m_ChannelMediaPlayerContext != value )
				{
					m_ChannelMediaPlayerContext = value;
					OnPropertyChanged( "ChannelMediaPlayerContext" );
				}
			}
		}

		#endregion
		#region LastChannel

		public IChannelBase LastChannel
		{
			get { return m_LastChannel; }
			// Assigned by SwitchChannel and SetLastChannel; the internal setter keeps outside code
			// from changing it.
			internal set
			{
				if( m_LastChannel != value )
				{
					m_LastChannel = value;
					OnPropertyChanged( "LastChannel" );
				}
			}
		}

		#endregion

		#region IsRecording

		public bool IsRecording
		{
			// Change notification for this value comes from the RecordingTaskId setter, because
			// the value is derived from it.
			get { return (m_RecordingTaskId != TaskManager.InvalidTaskId); }
		}

		#endregion

		#region IsTimeshift

		public bool IsTimeshift
		{
			get { return m_IsTimeshift; }
			set
			{
				if( m_IsTimeshift != value )
				{
					m_IsTimeshift = value;
					OnPropertyChanged( "IsTimeshift" );
				}
			}
		}

		#endregion

		#region IsTimeshiftPaused

		public bool IsTimeshiftPaused
		{
			get { return m_IsTimeshiftPaused; }
			set
			{
				if( m_IsTimeshiftPaused != value )
				{
					m_IsTimeshiftPaused = value;
					OnPropertyChanged( "IsTimeshiftPaused" );
				}
			}
		}

		#endregion

		#region PreviousChannelText

		public string PreviousChannelText
		{
			get { return m_PreviousChannelText; }
			set
			{
				if( m_PreviousChannelText != value )
				{
					m_PreviousChannelText = value;
					OnPropertyChanged( "PreviousChannelText" );
				}
			}
		}

		#endregion
		#region NextChannelText

		public string NextChannelText
		{
			get { return m_NextChannelText; }
			set
			{
				if( m_NextChannelText != value )
				{
					m_NextChannelText = value;
					OnPropertyChanged( "NextChannelText" );
				}
			}
		}

		#endregion
		#region LastChannelText

		public string LastChannelText
		{
			get { return m_LastChannelText; }
			set
			{
				if( m_LastChannelText != value )
				{
					m_LastChannelText = value;
					OnPropertyChanged( "LastChannelText" );
				}
			}
		}

		#endregion

		#region SetPreviousChannel

		public bool CanSetPreviousChannel
		{
			// Needs a media player and a non-empty channel list, and switching is blocked while
			// the current channel is recording.
			get { return CanSwitchChannel() && !IsRecording; }
		}

		public void SetPreviousChannel()
		{
			IChannelList list = CurrentChannelList;
			if( list == null ) return;

			// A source that is not a channel, or is not in the list, gives -1, which is clamped to
			// 0 so the search starts from the first entry.
			int index = GetCurrentVirtualChannelIndex( list, MediaPlayer.Source );
			if( index < 0 ) index = 0;

			index = list.FindPrevAvailableChannelIndex( index );
			SwitchChannel( list[index] );
		}

		#endregion
		#region SetNextChannel

		public bool CanSetNextChannel
		{
			get { return CanSwitchChannel() && !IsRecording; }
		}

		public void SetNextChannel()
		{
			IChannelList list = CurrentChannelList;
			if( list == null ) return;

			int index = GetCurrentVirtualChannelIndex( list, MediaPlayer.Source );
			// Unlike the previous-channel case, an index past the end of the list is also reset to
			// 0.
			if( index < 0 || index >= list.Count ) index = 0;

			index = list.FindNextAvailableChannelIndex( index );
			SwitchChannel( list[index] );
		}

		#endregion
		#region SetLastChannel

		public bool CanSetLastChannel
		{
			get
			{
				// Also disabled when the remembered channel reports Available of zero or less.
				bool can = (LastChannel != null) && CanSwitchChannel() && !IsRecording;
				if( can )
				{
					IChannelBase lastChannel = LastChannel;
					if( lastChannel != null )
					{
						if( lastChannel.Available <= 0 )
						{
							can = false;
						}
					}
				}
				return can;
			}
		}

		public void SetLastChannel()
		{
			IChannelList list = CurrentChannelList;
			if( list == null ) return;

			// The remembered channel is looked up by virtual channel id in the current list, and
			// index 0 is the fallback when it is not there.
			int index = GetCurrentVirtualChannelIndex( list, LastChannel );
			if( index < 0 || index >= list.Count ) index = 0;

			// The channel being left is stored first, so running the command again returns to it.
			LastChannel = MediaPlayer.CurrentSource as IChannelBase;
			SwitchChannel( list[index] );
		}

		#endregion

		#region Snapshot

		public bool CanSnapshot
		{
			get
			{
				// Snapshot itself casts the player to PvrMediaPlayer and the source to
				// IChannelBase.
				return	(MediaPlayer != null) &&
						(MediaPlayer.Source != null);
			}
		}

		public void Snapshot()
		{
			// The name is the channel display name followed by a timestamp that uses hyphens
			// instead of colons, so it can be a Windows file name, and ends in .jpg.
			string filename = string.Format( "{0} {1}.jpg", (MediaPlayer.Source as IChannelBase).DisplayName, DateTime.Now.ToString( "yyyy-MM-dd HH-mm-ss" ) );
			filename = FileHelper.ValidateFilename( filename, "_" );

			Bitmap bitmap = (MediaPlayer as PvrMediaPlayer).Snapshot();
			if( bitmap != null )
			{
				string folderPath = App.Current.SettingsBag.PhotoRecordingFolderPath;
				// The target folder from the settings is created on demand; CreateDirectory also
				// creates any missing parent folders.
				if( !Directory.Exists( folderPath ) )
				{
					Directory.CreateDirectory( folderPath );
				}
				bitmap.Save( Path.Combine( folderPath, filename ), ImageFormat.Jpeg );
			}
		}

		#endregion
		#region Record

		public bool CanRecord
		{
			// Always enabled, because Record itself branches on IsRecording.
			get { return true; }
		}

		public void Record()
		{
			// While the current channel is recording, the command shows the running task in a
			// modal dialog owned by the context's window instead of starting another recording.
			if( IsRecording )
			{
				ITask task = TaskManager.Global.GetTask( m_RecordingTaskId );
				RecordingTaskWindow win = new RecordingTaskWindow( task as IRecordingTask ) { Owner = m_ChannelMediaPlayerContext.AttachedWindow };
				win.ShowDialog();
			}
			else
			{
				// Timeshift is ended before an instant recording. If the user declines, nothing
				// happens; otherwise a paused player is resumed so live playback continues.
				if( (MediaPlayer != null) && MediaPlayer.IsTimeshift )
				{
					MessageBoxResult result = WELTETIX.WPFCore.MessageBox.Show(
						"Tv.StopTimeshift", ControlHelper.GetWindowForFocusedElement(),
						WELTETIX.Translation.Translator.Global.Localize( "TV.StopTimeshift" ),
						WELTETIX.Translation.Translator.Global.Localize( "App.Caption" ),
						MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes );
					if( result != MessageBoxResult.Yes )
					{
						return;
					}
					MediaPlayer.IsTimeshift = false;

					if( MediaPlayer.WorkState != WELTETIX.Misc.Media.WorkState.Running )
					{
						MediaPlayer.Run();
					}
				}

				IRecordingTask recordingTask = RecordHelper.CreateInstantRecordingTask();
				IChannelBase channel = MediaPlayer.CurrentSource as IChannelBase;
				if( channel != null )
				{
					recordingTask.Settings.Source = channel;

					IEditInfo editInfo = TaskManager.Global.Add( recordingTask, EditOptions.CheckOnly );
					if( editInfo.Result != EditResult.Okay )
					{
						foreach( IRecordingTask conflict in editInfo.Conflicts )
						{
							// A conflict that starts before this recording ends and ends at or
							// after that time cuts the recording short. For example, an end of
							// 22:00 and a conflict from 21:30 to 23:00 move the end to 21:30. Any
							// other conflict shape is only traced.
							if( conflict.RealStartTime < recordingTask.RealEndTime && conflict.RealEndTime >= recordingTask.RealEndTime )
							{
								recordingTask.RealEndTime = conflict.RealStartTime;
							}
							else
							{
								QUASL.PTrace.DERR( "This should not happen!" );
							}
						}
						// The trimmed task is added again with default options, and this result is
						// not inspected.
						editInfo = TaskManager.Global.Add( recordingTask, EditOptions.Default );
					}
				}
			}
		}

		#endregion
		#region StopRecord

		public bool CanStopRecord
		{
			get { return IsRecording; }
		}

		public void StopRecord()
		{
			if( IsRecording )
			{
				// IsRecording is not cleared here; it changes when UpdateRecordingTaskId next
				// runs.
				TaskManager.Global.Stop( this.RecordingTaskId );
			}
		}

		#endregion

		/// <summary>
		/// Null when no ChannelMediaPlayerContext is set, which disables channel switching.
		/// </summary>
		protected IChannelList CurrentChannelList
		{
			get
			{
				ChannelMediaPlayerContext channelContext = ChannelMediaPlayerContext;
				if( channelContext != null )
					return channelContext.CurrentChannelList;
				return null;
			}
		}

		protected override void OnPropertyChanged( string propertyName )
		{
			base.OnPropertyChanged( propertyName );
			// Replacing the whole player means the new player's source must be checked for
			// recordings and neighbouring channels.
			if( propertyName == "MediaPlayer" )
			{
				UpdateRecordingTaskId();
				UpdateChannelTexts();
			}
		}

		protected override void OnMediaPlayerPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			base.OnMediaPlayerPropertyChanged( sender, e );
			IMediaPlayer mediaPlayer = sender as IMediaPlayer;
			// InvalidateRequerySuggested makes WPF query CanExecute again, so command buttons
			// follow the new timeshift state.
			switch( e.PropertyName )
			{
				case "Source":
					UpdateRecordingTaskId();
					UpdateChannelTexts();
					break;

				case "IsTimeshift":
					IsTimeshift = (mediaPlayer != null) && mediaPlayer.IsTimeshift;
					// Paused only counts while timeshift is active; a paused live player leaves
					// this flag false.
					IsTimeshiftPaused = (mediaPlayer != null) && mediaPlayer.IsTimeshift && (mediaPlayer.WorkState == WELTETIX.Misc.Media.WorkState.Paused);
					CommandManager.InvalidateRequerySuggested();
					break;

				case "WorkState":
					IsTimeshiftPaused = (mediaPlayer != null) && mediaPlayer.IsTimeshift && (mediaPlayer.WorkState == WELTETIX.Misc.Media.WorkState.Paused);
					CommandManager.InvalidateRequerySuggested();
					break;
			}
		}

		ChannelMediaPlayerContext	m_ChannelMediaPlayerContext;
		IChannelBase				m_LastChannel;
		/// <summary>
		/// SwitchChannel updates LastChannel and the device channel only once this time has passed.
		/// </summary>
		DateTime					m_LastChannelNextUpdateTime;

		/// <summary>
		/// Private; its setter raises "IsRecording" because that property is computed from this id.
		/// </summary>
		long RecordingTaskId
		{
			get { return m_RecordingTaskId; }
			set
			{
				if( m_RecordingTaskId != value )
				{
					m_RecordingTaskId = value;
					OnPropertyChanged( "IsRecording" );
				}
			}
		}
		long				m_RecordingTaskId;
		bool				m_IsTimeshift;
		bool				m_IsTimeshiftPaused;
		string				m_PreviousChannelText;
		string				m_NextChannelText;
		string				m_LastChannelText;

		/// <summary>
		/// In timeshift this toggles between paused and running. On live TV it pauses and turns
		/// timeshift on, so the first press starts timeshift.
		/// </summary>
		public override void TogglePlayPause()
		{
			if( MediaPlayer.IsTimeshift )
			{
				if( MediaPlayer.WorkState == WELTETIX.Misc.Media.WorkState.Running )
				{
					MediaPlayer.Pause();
				}
				else
				{
					MediaPlayer.Run();
				}
			}
			else
			{
				MediaPlayer.Pause();
				MediaPlayer.IsTimeshift = true;
			}
		}

		/// <summary>
		/// Leaves timeshift and resumes playback if the player is not running.
		/// </summary>
		public override void Stop()
		{
			MediaPlayer.IsTimeshift = false;
			if( MediaPlayer.WorkState != WELTETIX.Misc.Media.WorkState.Running )
			{
				MediaPlayer.Run();
			}
		}

		bool CanSwitchChannel()
		{
			if( MediaPlayer == null ) return false;
			// Checking index 0 amounts to requiring a non-empty current channel list.
			return CanSelectChannelIndex( 0 );
		}

		bool CanSelectChannelIndex( int index )
		{
			IChannelList list = CurrentChannelList;
			return (list != null) && (list.Count > index) && (index >= 0);
		}

		/// <summary>
		/// Gives -1 when the source has no non-negative virtual channel id or the id is not in the
		/// list.
		/// </summary>
		int GetCurrentVirtualChannelIndex( IChannelList list, object currentSource )
		{
			int id = ChannelHelper.GetVirtualChannelId( currentSource as IChannelBase );
			return (id >= 0) ? list.IndexOf( id ) : -1;
		}

		void SwitchChannel( IChannelBase channel )
		{
			// Throttle: LastChannel and the device-channel update are handled only if ten seconds
			// have passed since the previous switch. When zapping from A to B and then to C within
			// ten seconds, LastChannel stays A.
			if( (m_LastChannelNextUpdateTime) <= DateTime.Now )
			{
				IChannelBase currChannel = MediaPlayer.Source as IChannelBase;
				// Switching to the same virtual channel leaves LastChannel unchanged.
				if( !currChannel.IsSameVirtualChannel( channel ) )
				{
					LastChannel = currChannel;
				}

				IDeviceChannel deviceChannel = MediaPlayer.CurrentSource as IDeviceChannel;
				if( deviceChannel != null )
				{
					// The device channel being left is marked ValidSignal, gets the PVR player's
					// current quality and strength, and is passed to the channel manager; an Id of
					// zero or less is only traced.
					if( deviceChannel.Id > 0 )
					{
						deviceChannel.State = DeviceChannelState.ValidSignal;
						PvrMediaPlayer pvrMediaPlayer = MediaPlayer as PvrMediaPlayer;
						if( pvrMediaPlayer != null )
						{
							deviceChannel.SignalQuality = pvrMediaPlayer.SignalQuality;
							deviceChannel.SignalStrength = pvrMediaPlayer.SignalStrength;
						}
						App.Current.TvContext.ChannelManager.DeviceChannelUpdate( deviceChannel );
					}
					else
					{
						QUASL.PTrace.DW( "Invalid device channel detected Id={0}!!!", deviceChannel.Id );
					}
				}
			}

			// The window restarts on every switch, including throttled ones, so steady zapping
			// keeps postponing the next update.
			m_LastChannelNextUpdateTime = DateTime.Now.AddSeconds( 10 );
			MediaPlayer.Source = channel;
			// A paused or stopped player is started, so a channel switch always resumes playback.
			if( MediaPlayer.WorkState != WELTETIX.Misc.Media.WorkState.Running )
			{
				MediaPlayer.Run();
			}
		}

		void UpdateChannelTexts()
		{
			WELTETIX.Translation.ITranslator translator = WELTETIX.Translation.Translator.Global;
			string prevText = translator.Localize( "ToolTip.Channel.Prev" );
			string nextText = translator.Localize( "ToolTip.Channel.Next" );
			string lastText = translator.Localize( "ToolTip.Channel.Last" );

			if( MediaPlayer != null )
			{
				// Neighbour names are appended only when the current source has a positive virtual
				// id found in the list, for example the localized Prev text, then " - ", then the
				// channel name.
				int id = (MediaPlayer.Source as IChannelBase).GetVirtualChannelId();
				if( id > 0 )
				{
					IChannelList list = ChannelMediaPlayerContext.CurrentChannelList;
					int index = list.IndexOf( id );
					if( index >= 0 )
					{
						int prevIndex = list.FindPrevAvailableChannelIndex( index );
						if( prevIndex >= 0 )
						{
							prevText = prevText + " - " + list[prevIndex].DisplayName;
						}

						int nextIndex = list.FindNextAvailableChannelIndex( index );
						if( nextIndex >= 0 )
						{
							nextText = nextText + " - " + list[nextIndex].DisplayName;
						}
					}
				}
			}

			// The last-channel tooltip names the channel only while it reports Available above
			// zero.
			if( LastChannel != null )
			{
				IChannelBase LastChannel2 = LastChannel;
				if( LastChannel2 != null )
				{
					if( LastChannel2.Available > 0 )
					{
						lastText = lastText + " - " + LastChannel.DisplayName;
					}
				}
			}

			PreviousChannelText = prevText;
			NextChannelText = nextText;
			LastChannelText = lastText;
		}

		void OnTaskStateChanged( ITask task )
		{
			// The recalculation is queued asynchronously on the Dispatcher's thread instead of
			// running inside the event handler.
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new WELTETIX.WPFCore.MethodNoParam( UpdateRecordingTaskId ) );
		}

		void UpdateRecordingTaskId()
		{
			long taskId = TaskManager.InvalidTaskId;
			if( MediaPlayer != null )
			{
				// See if there are any Active or Waiting Recording Tasks that have the current Device Channel as their Record Source
				DateTime now = DateTime.Now;
				// Active tasks from now onward are searched first; the first one on the same
				// virtual channel wins, and a Failed state counts as no recording.
				IList<ITask> tasks = TaskManager.Global.GetTasks( typeof( IRecordingTask ), TaskState.Active, now, DateTime.MaxValue );
				foreach( IRecordingTask recordingTask in tasks )
				{
					if( ChannelHelper.IsSameVirtualChannel( recordingTask.Settings.Source as IChannelBase, MediaPlayer.Source as IChannelBase ) )
					{
						taskId = (recordingTask.State == TaskState.Failed) ? TaskManager.InvalidTaskId : recordingTask.Id;
						break;
					}
				}
				// Waiting tasks are searched only when no active task matched.
				if( taskId == TaskManager.InvalidTaskId )
				{
					tasks = TaskManager.Global.GetTasks( typeof( IRecordingTask ), TaskState.Waiting, now, DateTime.MaxValue );
					foreach( IRecordingTask recordingTask in tasks )
					{
						if( ChannelHelper.IsSameVirtualChannel( recordingTask.Settings.Source as IChannelBase, MediaPlayer.Source as IChannelBase ) )
						{
							taskId = (recordingTask.State == TaskState.Failed) ? TaskManager.InvalidTaskId : recordingTask.Id;
							break;
						}
					}
				}
			}

			RecordingTaskId = taskId;
		}

	}
}
