/*
 * Declares the playback contract that the WPF layer uses. It covers a source, lists of video,
 * audio and text tracks (each with a current choice), volume and mute, and run, pause and stop
 * with a work state. It also covers a seekable position range and an attached video view.
 * IMediaPlayerDShow adds a graph notification event.
 */
using System;
using System.Collections.Generic;
using WELTETIX.Misc.Media;
using System.ComponentModel;
using WELTETIX.Misc.DirectShow;
using WELTETIX.Misc.Util;

namespace WELTETIX.WPFCoreMedia
{
    public interface IMediaPlayer : INotifyPropertyChanged, IDisposable
	{
		void Initialize(ISettings settings);
		
		/// <summary>
		/// WPFPlayerWindow calls this each time its window is activated, as long as the window's
		/// MediaPlayer is not null.
		/// </summary>
		void OnActivate();

		object Source { get; set; }
		object CurrentSource { get; }

		IList<WELTETIX.Misc.Media.IVideoInformation> VideoInformations { get; }
		IVideoInformation CurrentVideoInformation {get; set;}

		IList<WELTETIX.Misc.Media.IAudioInformation> AudioInformations { get; }
		WELTETIX.Misc.Media.IAudioInformation CurrentAudioInformation { get; set; }


        /// <summary>
        /// MediaPlayerAudioController writes both of these when it makes a player the active one.
        /// </summary>
        Double Volume { get; set; }
        Boolean IsMuted { get; set; } 
		
		IList<WELTETIX.Misc.Media.ITextInformation> TextInformations { get; }
		WELTETIX.Misc.Media.ITextInformation CurrentTextInformation {get; set;}


	    PlayerCapabilities CurrentCapabilities { get; }
	    PlayerCapabilities GeneralCapabilities { get; }
	
	    void Run();
	    void Pause();
	    void Stop();
	    WorkState WorkState { get; }
	
	    void ReallocatePlayer(Int32 secondsInterval);
	    void CancelReallocatePlayer(Boolean dispose);
	    Boolean IsTimeshift { get; set; }

	    Int64 CurrentPosition { get; set; }
	    Int64 MinPosition { get; }
	    Int64 MaxPosition { get; }
	    void SetPosition(Int64 offset, SeekType type);
	

	    IVideoView VideoView { get; set; }
	}

	public interface IMediaPlayerDShow : IMediaPlayer, INotifyPropertyChanged, IDisposable
    {
        event GraphNotifyEventHandler GraphNotify;
    }
}
