/*
 * Plays a media source through a DirectShow filter graph into a WPF video view, and exposes
 * playback, seeking, volume and stream selection through the PlayerBase contract. A graph is built
 * only once both VideoView and Source are set. Changing either of them, or the TBone flag, tears
 * the graph down and rebuilds it through DestroyGraph and then BuildGraph, which add the view's
 * renderer filter, render the source, hand the video window to the view and attach event
 * notification. In TBone mode a TBone media player renders into the filter graph and also supplies
 * stream selection, so the stream lists are filled only in that mode. Graph events pass through
 * OnGraphNotify, which updates the player and then re-raises GraphNotify, while three helper
 * classes wrap DirectShow media types as video, audio and text information compared by stream
 * index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WELTETIX.Misc.DirectShow;
using WELTETIX.Misc.Media;
using System.Runtime.InteropServices;
using System.Drawing;
using WELTETIX.Misc.Util;
using System.Windows.Threading;
using System.Globalization;
using WELTETIX.Misc.DirectShow.TBone;
using WELTETIX.QUASL;

namespace WELTETIX.WPFCoreMedia
{
	/// <summary>
	/// The WPF DirectShow video player
	/// </summary>
	/// <remarks>
	/// This player is low level implemented and controls DirectShow video decoders 
	/// based on filter graph layer. This player can render all video stream formats 
	/// what the DirectShow or LAV Filters for DirectShow supports.
	///</remarks>
	public class PlayerDShow : PlayerBase, IMediaPlayerDShow
	{
        private object m_Source;
        /// <summary>
        /// Converter applied in UpdateAudioProperties just before IBasicAudio.put_Volume;
        /// VolumeControl interprets its constructor arguments.
        /// </summary>
        private VolumeControl m_VolumeControl = new VolumeControl(0, -100, 6);
        private bool m_UseTBone;
        /// <summary>
        /// Read only when BuildGraph runs; setting ShowGraphInROT does not rebuild the graph, so a
        /// new value takes effect with the next graph.
        /// </summary>
        private bool m_ShowGraphInROT;

        /// <summary>
        /// Created anew by every BuildGraph in both modes and released by DestroyGraph; in both
        /// modes it supplies seeking, audio volume and event notification.
        /// </summary>
        private FilterGraph m_FilterGraph = null;
        /// <summary>
        /// Created on the first build and reused for every later graph, so OnGraphNotify is
        /// subscribed only once; it is attached to and detached from each graph separately.
        /// </summary>
        private GraphNotify m_GraphNotify;
        /// <summary>
        /// Exists only while a graph built with ShowGraphInROT set is alive; DestroyGraph disposes
        /// it.
        /// </summary>
        private DsROTEntry m_DsROTEntry;
        /// <summary>
        /// Non-null only in TBone mode; it is the only source of IAMStreamSelect and is preferred
        /// for IMediaControl, IBasicVideo and the video window.
        /// </summary>
        private WELTETIX.Misc.DirectShow.TBone.IMediaPlayer m_MediaGraph;

        public PlayerDShow()
		{
            // Advertises the full capability set from the start; CurrentCapabilities is what
            // tracks whether a usable graph exists, being cleared in DestroyGraph and set again in
            // BuildGraph.
            GeneralCapabilities =
                PlayerCapabilities.CanPause |
                PlayerCapabilities.CanGetPosition |
                PlayerCapabilities.CanPreview |
                PlayerCapabilities.CanSeek |
                PlayerCapabilities.CanSetVideoInformation |
                PlayerCapabilities.CanSetAudioInformation |
                PlayerCapabilities.CanSetTextInformation |
                PlayerCapabilities.HasVideoInformation |
                PlayerCapabilities.HasAudioInformation |
                PlayerCapabilities.HasTextInformation;
		}

        /// <summary>
        /// Use directshow default graphmanager or TBone graphmanager
        /// </summary>
        public bool UseTBoneForPlayback
        {
            get { return m_UseTBone; }
            set 
            {
                // Only a real change rebuilds; the rebuild happens at once if VideoView and Source
                // are both set, otherwise it waits until they are.
                if (m_UseTBone != value)
                {
                    m_UseTBone = value;
                    OnPropertyChanged("UseTBoneForPlayback"); 
                    CheckForGraphBuilding(); 
                } 
            }
        }

        /// <summary>
        /// Visible/invisible mode of the GraphEdit filter graph in the DirectShow graph manager
        /// </summary>
        public bool ShowGraphInROT
        {
            get { return m_ShowGraphInROT; }
            set { m_ShowGraphInROT = value; }
        }

		/// <summary>
		/// @see IPlayer
		/// </summary>
		public override object Source
		{
			get { return m_Source; }
			set
			{
				// Operator != on object compares references, so a different string instance
				// holding the same path still counts as a change and rebuilds the graph, while
				// reassigning the same instance does nothing.
				if( m_Source != value ) 
				{
					m_Source = value;
                    OnPropertyChanged("Source");
                    CheckForGraphBuilding();
				}
			} 
		}

		/// <summary>
		/// Reads the same field as Source, since no separate current value is tracked; Run raises a
		/// change notification for it after starting.
		/// </summary>
		public override object CurrentSource { get { return m_Source; } }
        public override IList<IVideoInformation> VideoInformations
        {
            get 
            {
                IList<IVideoInformation> streams = new List<IVideoInformation>();
                // Stream selection exists only in TBone mode, so with the default graph manager
                // this list comes back empty.
                IAMStreamSelect stream = IAMStreamSelect;
                if (stream != null)
                {
                    uint count;
                    // The indices cover streams of every kind; video streams are picked out by
                    // media type and keep their index i, which the CurrentVideoInformation setter
                    // later passes to Enable.
                    stream.Count(out count);
                    for (int i = 0; i < count; i++)
                    {

                        AMMediaType aMMediaType = new AMMediaType();
                        int tmpFlag=0,tmpLCid=0,tmpGroup=0;
                        string tmpName="";
                        Object tmpObj1=null,tmpObj2=null;
                        // Info fills aMMediaType with data that has to be released, so each
                        // iteration frees it whether or not the stream was video.
                        stream.Info(i, ref aMMediaType, ref tmpFlag, ref tmpLCid, ref tmpGroup, ref tmpName, ref tmpObj1, ref tmpObj2);
                        if (AMMediaTypeHelper.IsVideoFormat(aMMediaType))
                        {
                            DsVideoInformation video = new DsVideoInformation();
                            video.FromMediaType(aMMediaType);
                            video.StreamIndex = i;
                            streams.Add(video);
                        }

                        DirectShowHelper.FreeAMMediaType(aMMediaType);
                    }
                }

                return streams; 
            }
        }
        public override IVideoInformation CurrentVideoInformation
        {
            get
            {
                // The values start at zero so that, without IBasicVideo, the result reports an
                // Unknown aspect ratio, zero size and bitrate, and an empty frame rate.
                int width=0;
                int height=0;
                int bitrate=0;
                double avgTimePerFrame=0;
                IBasicVideo basicVideo= IBasicVideo;
                if (basicVideo != null)
                {
                    basicVideo.GetVideoSize(out width, out height);
                    basicVideo.BitRate(out bitrate);
                    basicVideo.AvgTimePerFrame(ref avgTimePerFrame);
                }
                DsVideoInformation currentVideo = new DsVideoInformation();
                currentVideo.AspectRatio = DsVideoInformation.XY2AspectRatio(width, height);
                currentVideo.Bitrate = bitrate;
                currentVideo.Size = new Size(width, height);
                // AvgTimePerFrame is in seconds here; for example, 0.04 s gives Fraction(1000,
                // 40), which is 25 fps. The int cast truncates, so 0.0333667 s becomes 1000/33.
                currentVideo.Framerate = (avgTimePerFrame != 0) ? new WELTETIX.Misc.Util.Fraction(1000, (int)(avgTimePerFrame*1000)) : Fraction.Empty;

                // If an enabled video stream is found, its media type overwrites the IBasicVideo
                // values above; only the first enabled video stream is used.
                IAMStreamSelect stream = IAMStreamSelect;
                if (stream != null)
                {
                    uint count;
                    stream.Count(out count);
                    for (int i = 0; i < count; i++)
                    {

                        AMMediaType aMMediaType = new AMMediaType();
                        int tmpFlag = 0, tmpLCid = 0, tmpGroup = 0;
                        string tmpName = "";
                        Object tmpObj1 = null, tmpObj2 = null;
                        stream.Info(i, ref aMMediaType, ref tmpFlag, ref tmpLCid, ref tmpGroup, ref tmpName, ref tmpObj1, ref tmpObj2);
                        if ((tmpFlag & (int)AMStreamSelectInfoFlags.Enabled) != 0 && AMMediaTypeHelper.IsVideoFormat(aMMediaType))
                        {
                            currentVideo.FromMediaType(aMMediaType);
                            currentVideo.StreamIndex = i;
                            // Freed here because the break skips the free at the bottom of the
                            // loop.
                            DirectShowHelper.FreeAMMediaType(aMMediaType);
                            break;
                        }

                        DirectShowHelper.FreeAMMediaType(aMMediaType);
                    }
                }

                return currentVideo;
            }
            set
            {
                // Expects a DsVideoInformation taken from VideoInformations, whose StreamIndex is
                // passed to Enable with the EnableOnly flag.
                DsVideoInformation av = value as DsVideoInformation;
                IAMStreamSelect stream = IAMStreamSelect;
                if (stream != null)
                {
                    stream.Enable(av.StreamIndex, (uint)AMStreamSelectEnableFlags.EnableOnly);
                }
            }
        }

        public override IList<IAudioInformation> AudioInformations
        {
            get 
            {
                IList<IAudioInformation> streams = new List<IAudioInformation>();
                IAMStreamSelect stream = IAMStreamSelect;
                if (stream != null)
                {
                    uint count;
                    stream.Count(out count);
                    for (int i = 0; i < count; i++)
                    {

                        AMMediaType aMMediaType = new AMMediaType();
                        int tmpFlag = 0, tmpLCid = 0, tmpGroup = 0;
                        string tmpName = "";
                        Object tmpObj1 = null, tmpObj2 = null;
                        stream.Info(i, ref aMMediaType, ref tmpFlag, ref tmpLCid, ref tmpGroup, ref tmpName, ref tmpObj1, ref tmpObj2);
                        if (AMMediaTypeHelper.IsAudioFormat(aMMediaType))
                        {
                            DsAudioInformation audio = new DsAudioInformation();
                            audio.FromMediaType(aMMediaType);
                            audio.StreamIndex = i;
                            try
                            {
                                // Name yields a full culture tag such as "en-US", whereas
                                // CurrentAudioInformation uses the two-letter "en"; because Equals
                                // compares only StreamIndex, the two still match. An LCID that
                                // CultureInfo rejects throws, and the empty catch leaves Language
                                // unset.
                                audio.Language = new CultureInfo(tmpLCid).Name;
                            }
                            catch
                            {
                            }
                            streams.Add(audio);
                        }

                        DirectShowHelper.FreeAMMediaType(aMMediaType);
                    }
                }

                return streams; 
            }
        }
        public override IAudioInformation CurrentAudioInformation
        {
            get
            {
                // Returned even when there is no stream selector or no enabled audio stream, so
                // callers get an empty object rather than null, unlike CurrentTextInformation.
                DsAudioInformation currentAudio = new DsAudioInformation();
                IAMStreamSelect stream = IAMStreamSelect;
                if (stream != null)
                {
                    uint count;
                    stream.Count(out count);
                    for (int i = 0; i < count; i++)
                    {

                        AMMediaType aMMediaType = new AMMediaType();
                        int tmpFlag = 0, tmpLCid=0, tmpGroup=0;
                        string tmpName="";
                        Object tmpObj1=null, tmpObj2=null;
                        stream.Info(i, ref aMMediaType, ref tmpFlag, ref tmpLCid, ref tmpGroup, ref tmpName, ref tmpObj1, ref tmpObj2);
                        if ((tmpFlag & (int)AMStreamSelectInfoFlags.Enabled) != 0 && AMMediaTypeHelper.IsAudioFormat(aMMediaType))
                        {
                            currentAudio.FromMediaType(aMMediaType);
                            currentAudio.StreamIndex = i;
                            try
                            {
                                currentAudio.Language = new CultureInfo(tmpLCid).TwoLetterISOLanguageName;
                            }
                            catch
                            {
                            }
                            // Freed here because the break skips the free at the end of the loop
                            // body.
                            DirectShowHelper.FreeAMMediaType(aMMediaType);
                            break;
                        }

                        DirectShowHelper.FreeAMMediaType(aMMediaType);
                    }
                }

                return currentAudio;
            }
            set
            {
                DsAudioInformation av = value as DsAudioInformation;
                IAMStreamSelect stream = IAMStreamSelect;
                if (stream != null)
                {
                    // set for current language (enable)
                    if (av != null)
                        stream.Enable(av.StreamIndex, (uint)AMStreamSelectEnableFlags.EnableOnly);
                }
                // Raised even when no stream selector exists or value is not a DsAudioInformation.
                OnPropertyChanged("CurrentAudioInformation");
            }
        }
        public override IList<ITextInformation> TextInformations
        {
            get 
            {
                IList<ITextInformation> streams = new List<ITextInformation>();
                IAMStreamSelect stream = IAMStreamSelect;
                if (stream != null)
                {
                    uint count;
                    stream.Count(out count);
                    for (int i = 0; i < count; i++)
                    {

                        AMMediaType aMMediaType = new AMMediaType();
                        int tmpFlag = 0, tmpLCid = 0, tmpGroup = 0;
                        string tmpName = "";
                        Object tmpObj1 = null, tmpObj2 = null;
                        stream.Info(i, ref aMMediaType, ref tmpFlag, ref tmpLCid, ref tmpGroup, ref tmpName, ref tmpObj1, ref tmpObj2);
                        // Text streams carry no format details, so only the index and the language
                        // are recorded.
                        if (AMMediaTypeHelper.IsTextFormat(aMMediaType))
                        {
                            DsTextInformation text = new DsTextInformation();
                            text.StreamIndex = i;
                            try
                            {
                                text.Language = new CultureInfo(tmpLCid).TwoLetterISOLanguageName;
                            }
                            catch
                            {
                            }
                            streams.Add(text);
                        }

                        DirectShowHelper.FreeAMMediaType(aMMediaType);
                    }
                }

                return streams; 
            }
        }
        public override ITextInformation CurrentTextInformation
        {
            get 
            {
                // Returns the first enabled text stream, or null when none is enabled or no
                // selector exists; null therefore means no subtitles, which matches the setter's
                // meaning of null.
                IAMStreamSelect stream = IAMStreamSelect;
                if (stream != null)
                {
                    uint count;
                    stream.Count(out count);
                    for (int i = 0; i < count; i++)
                    {

                        AMMediaType aMMediaType = new AMMediaType();
                        int tmpFlag = 0, tmpLCid = 0, tmpGroup = 0;
                        string tmpName = "";
                        Object tmpObj1 = null, tmpObj2 = null;
                        stream.Info(i, ref aMMediaType, ref tmpFlag, ref tmpLCid, ref tmpGroup, ref tmpName, ref tmpObj1, ref tmpObj2);
                        if ((tmpFlag & (int)AMStreamSelectInfoFlags.Enabled) != 0 && AMMediaTypeHelper.IsTextFormat(aMMediaType))
                        {
                            DsTextInformation currentText = new DsTextInformation();
                            currentText.StreamIndex = i;
                            try
                            {
                                currentText.Language = new CultureInfo(tmpLCid).TwoLetterISOLanguageName;
                            }
                            catch
                            {
                            }
                            // Freed before returning because the early return skips the free after
                            // the if.
                            DirectShowHelper.FreeAMMediaType(aMMediaType);
                            return currentText;
                        }

                        DirectShowHelper.FreeAMMediaType(aMMediaType);
                    }
                }

                return null; 
            }
            set
            {
                IAMStreamSelect stream = IAMStreamSelect;
                // Without a selector the setter returns before raising CurrentTextInformation,
                // unlike the audio setter.
                if (stream == null) return;
                if (value == null) // clear value, disable all texts
                {
                    uint count;
                    stream.Count(out count);
                    for (int i = 0; i < count; i++)
                    {

                        AMMediaType aMMediaType = new AMMediaType();
                        int tmpFlag = 0, tmpLCid = 0, tmpGroup = 0;
                        string tmpName = "";
                        Object tmpObj1 = null, tmpObj2 = null;
                        stream.Info(i, ref aMMediaType, ref tmpFlag, ref tmpLCid, ref tmpGroup, ref tmpName, ref tmpObj1, ref tmpObj2);
                        if ((tmpFlag & (int)AMStreamSelectInfoFlags.Enabled) != 0 && AMMediaTypeHelper.IsTextFormat(aMMediaType))
                        {
                            // Each text stream that is currently enabled is passed to Enable with
                            // the DisableAll flag; non-text streams and disabled streams are left
                            // alone.
                            stream.Enable(i, (uint)AMStreamSelectEnableFlags.DisableAll);
                        }

                        DirectShowHelper.FreeAMMediaType(aMMediaType);
                    }
                }
                else
                {
                    // Expects a DsTextInformation taken from TextInformations, whose StreamIndex
                    // names the stream to enable.
                    DsTextInformation ti = value as DsTextInformation;
                    // set for current language (enable)
                    stream.Enable(ti.StreamIndex, (uint)AMStreamSelectEnableFlags.EnableOnly);
                }
                OnPropertyChanged("CurrentTextInformation");
            }
        }

		public override void Run()
		{
			// The base call runs first; the graph command and the state refresh follow only if a
			// graph exposing IMediaControl exists.
			base.Run();
            IMediaControl control = IMediaControl;
            if (control != null)
            {
                control.Run();
                // Reads the graph's actual state back into WorkState instead of assuming Running.
                UpdatePlayState();
                // The source and stream details are announced again once the graph is running.
                OnPropertyChanged("CurrentSource");
                OnPropertyChanged("CurrentVideoInformation");
                OnPropertyChanged("CurrentAudioInformation");
            }

		}

		public override void Pause()
		{
			base.Pause();
            IMediaControl control = IMediaControl;
            if (control != null)
            {
                control.Pause();
                UpdatePlayState();
            }
		}

		public override void Stop()
		{
			base.Stop();
            IMediaControl control = IMediaControl;
            if (control != null)
            {
                control.Stop();
                UpdatePlayState();
            }
		}

        protected override void OnReallocatePlayer()
        {
            // Captures the state and position so the rebuilt graph can resume where the old one
            // was; a stopped player is simply rebuilt.
            WorkState oldState = WorkState;
            long oldPosition = 0;
            if (oldState != Misc.Media.WorkState.Stop)
            {
                oldPosition = CurrentPosition;
                Stop();
            }

            // Rebuilds only when VideoView and Source are both set; otherwise the old graph stays,
            // now stopped.
            CheckForGraphBuilding();

            if (oldState != Misc.Media.WorkState.Stop)
            {
                // Restored through the CurrentPosition setter, which seeks absolutely, before
                // playback or pause resumes.
                CurrentPosition = oldPosition;
                if (oldState == Misc.Media.WorkState.Pause)
                {
                    Pause();
                }
                else if (oldState == Misc.Media.WorkState.Start)
                {
                    Run();
                }
            }

        }

		public override void SetPosition(long offset, SeekType type)
		{
            // Positions are in IMediaSeeking's current time format, which under the default
            // media-time format is 100-nanosecond units; without a graph the call does nothing.
            IMediaSeeking pos = IMediaSeeking;
            if (pos != null)
            {
                long pCurrent = 0;
                ulong pStop = 0;
                switch (type)
                {
                    case Misc.Media.SeekType.Begin:
                        {
                            pCurrent = 0;
                        } break;
                    case Misc.Media.SeekType.End:
                        {
                            long duration = 0;
                            // S_OK is 0; if the duration cannot be read, no seek is made at all.
                            if (pos.GetDuration(out duration) != 0)
                                return;
                            pCurrent = duration;
                        } break;
                    case Misc.Media.SeekType.Absolute:
                        {
                            pCurrent = offset;
                        } break;
                    case Misc.Media.SeekType.Relative:
                        {
                            long cur = 0;
                            // For example, cur 50,000,000 (5 s) plus offset -70,000,000 gives
                            // -20,000,000, which is clamped to 0; if the position cannot be read,
                            // pCurrent stays 0 and the seek goes to the start.
                            if (pos.GetCurrentPosition(out cur) == 0)
                                pCurrent = Math.Max(0, cur + offset);
                        } break;
                }
                // Only the current position is set, as an absolute value; NoPositioning leaves the
                // stop position unchanged, so pStop is not used.
                pos.SetPositions(ref pCurrent, (uint)AMSeekingSeekingFlags.AbsolutePos, ref pStop, (uint)AMSeekingSeekingFlags.NoPositioning);
            }
		}

        public override long MinPosition { get { return 0; } }
        /// <summary>
        /// Duration from IMediaSeeking; it is 0 without a graph or on failure, in which case
        /// MinPosition and MaxPosition coincide.
        /// </summary>
        public override long MaxPosition
        {
            get 
            {
                IMediaSeeking pos = IMediaSeeking;
                if (pos != null)
                {
                    long duration = 0;
                    if (pos.GetDuration(out duration) == 0)
                    {
                        return duration;
                    }
                }
                return 0; 
            }
        }

        public override long CurrentPosition
        {
            get 
            {
                // Returns 0 without a graph or when the position cannot be read.
                IMediaSeeking pos = IMediaSeeking;
                if (pos != null)
                {
                    long cur = 0;
                    if (pos.GetCurrentPosition(out cur) == 0)
                    {
                        return cur;
                    }
                }
                return 0; 
            }
            set { SetPosition(value, SeekType.Absolute); }
        }

        /// <summary>
        /// Raised after OnGraphNotify has handled each graph event, with the same arguments.
        /// </summary>
        public event GraphNotifyEventHandler GraphNotify;

        protected override void Dispose(bool isDisposing)
        {
            // Runs regardless of isDisposing, so the graph's COM objects are released on every
            // dispose path before the base class runs.
            DestroyGraph();
            base.Dispose(isDisposing);
        }

        protected override void OnPropertyWillChange(string propertyName)
        {
            // Runs before VideoView is replaced, so DestroyGraph clears PlayerVideoWindow on the
            // old view and not on the new one.
            if( propertyName == "VideoView" )
                DestroyGraph();
            
            base.OnPropertyWillChange(propertyName);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Paired with OnPropertyWillChange: once the new view is set, a graph is built for it
            // if a Source exists; every other name goes only to the base.
            if (propertyName == "VideoView")
                CheckForGraphBuilding(); 
            
            base.OnPropertyChanged(propertyName);
        }

        private void OnGraphNotify(object sender, EventCode code, int param1, int param2)
        {
            PTrace.D1("OnGraphNotify code {0} param1 {1}  param2 {2}", code.ToString(), param1, param2);
            switch (code)
            {
                case EventCode.EndOfStream:
                {
                    // first pause, update playstate and rewind
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new EventHandlerT(() =>
                    {
                        Pause();
                        CurrentPosition = 0;
                    }));

                }
                break;
                case EventCode.VideoSizeChanged:
                {
                    // A size change alters what CurrentVideoInformation reports, so listeners are
                    // told to read it again.
                    OnPropertyChanged("CurrentVideoInformation");
                }
                break;
                case EventCode.OSDIconNotify:
                {
                    WPFVideoView videoView = VideoView as WPFVideoView;
                    // A view that is not a WPFVideoView is treated as EVR, so the refresh still
                    // happens.
                    VideoRendererMode mode = (videoView != null) ? videoView.VideoRendererMode : VideoRendererMode.EVR;
                    if (mode == VideoRendererMode.EVR)
                        OnPropertyChanged("CurrentVideoInformation");
                }
                break;
            }
            // Subscribers are notified for every code, including the ones handled above.
            if (GraphNotify != null)
            {
                GraphNotify(sender, code, param1, param2);
            }
        }

        protected IMediaControl IMediaControl 
        { 
            get 
            {
                // In TBone mode there is no fallback: if the TBone player does not implement
                // IMediaControl this returns null, and BuildGraph then clears the capabilities.
                if (m_MediaGraph != null)
                    return m_MediaGraph as IMediaControl;
                if (m_FilterGraph != null)
                    return m_FilterGraph as IMediaControl;
                
                return null;
            } 
        }
        protected IBasicVideo IBasicVideo 
        { 
            get 
            {
                // Unlike IMediaControl, this falls back to the filter graph when the TBone player
                // lacks IBasicVideo.
                return (m_MediaGraph as IBasicVideo) ?? (m_FilterGraph as IBasicVideo);
            } 
        }
        protected IMediaSeeking IMediaSeeking
        {
            get
            {
                // Always taken from the filter graph, in both modes.
                return m_FilterGraph as IMediaSeeking;
            }
        }
        protected IBasicAudio IBasicAudio
        {
            get
            {
                return m_FilterGraph as IBasicAudio;
            }
        }
        protected IAMStreamSelect IAMStreamSelect
        {
            get
            {
                // Null outside TBone mode, which leaves every stream list empty and makes
                // CurrentTextInformation null.
                if (m_MediaGraph != null)
                {
                    return m_MediaGraph.GetStreamSelection();
                }
                return null;
            }
        }

        protected override void UpdateAudioProperties()
        {
            base.UpdateAudioProperties();

            IBasicAudio ba = IBasicAudio;
            if (ba != null)
            {
                // Maps to a 0 to -100 scale: for example, Volume 0.5 gives -50, Volume 1 gives 0
                // and mute gives -100. Multiplied by 100 below, -50 becomes -5000, which
                // VolumeControl converts before put_Volume, whose unit is hundredths of a decibel.
                int value = (IsMuted ? -100 : (int)(Volume * 100) - 100);

                int newValue = m_VolumeControl.Convert(value * 100);
                ba.put_Volume(newValue);
            }
        }

        private void CheckForGraphBuilding()
        {
            // Both inputs are needed; with either one missing, any existing graph is left as it
            // is.
            if (VideoView == null || Source == null)
                return;

            BuildGraph();
        }

        private void BuildGraph()
        {
            // Any previous graph is stopped and released first, so each build starts from nothing.
            DestroyGraph();

            WPFVideoView videoView = VideoView as WPFVideoView;
            if (videoView == null)
                throw new ArgumentException("VideoView instance must inherite from WELTETIX.WPFCoreMedia.WPFVideoView");

            // The view's renderer filter is put into the graph before rendering, so rendering the
            // file connects the video to this renderer.
            IBaseFilter baseFilter = videoView.VideoRenderer.Filter;

            if (m_GraphNotify == null)
            {
                m_GraphNotify = new GraphNotify();
                m_GraphNotify.Notify += new GraphNotifyEventHandler(OnGraphNotify);
            }

            m_FilterGraph = new FilterGraph();

            IGraphBuilder graph = m_FilterGraph as IGraphBuilder;

            if (ShowGraphInROT)
            {
                // Registers this graph's IGraphBuilder; DestroyGraph disposes the entry before the
                // graph is released.
                m_DsROTEntry = new DsROTEntry(graph);
            }

            IVideoWindow playerVideoWindow = null;

            if (m_UseTBone)
            {
                graph.AddFilter(baseFilter, "Video Renderer");
                m_MediaGraph = new WELTETIX.Misc.DirectShow.TBone.MediaPlayer() as WELTETIX.Misc.DirectShow.TBone.IMediaPlayer;
                // The TBone player renders the source into the same filter graph, so seeking,
                // volume and events still go through m_FilterGraph.
                m_MediaGraph.RenderFileInGraph(graph, Source as string);
                playerVideoWindow = m_MediaGraph as IVideoWindow;
            }
            else
            {
                graph.AddFilter(baseFilter, "VideoRenderer");
                graph.RenderFile(Source as string, null);
                playerVideoWindow = m_FilterGraph as IVideoWindow;
            }

            // The view receives the window of whichever object rendered the source, or null if
            // that object lacks IVideoWindow.
            videoView.PlayerVideoWindow = playerVideoWindow;

            // Attached to the filter graph's event interface in both modes; DestroyGraph detaches
            // it before the release.
            m_GraphNotify.Attach(m_FilterGraph as IMediaEventEx);

            if (IMediaControl == null)
            {
                // Without a media control the player cannot be driven, so it advertises no
                // capabilities.
                CurrentCapabilities = PlayerCapabilities.None;
            }
            else
            {
                CurrentCapabilities =
                        PlayerCapabilities.CanPause |
                        PlayerCapabilities.CanGetPosition |
                        PlayerCapabilities.CanPreview |
                        PlayerCapabilities.CanSeek |
                        PlayerCapabilities.CanSetVideoInformation |
                        PlayerCapabilities.CanSetAudioInformation |
                        PlayerCapabilities.CanSetTextInformation |
                        PlayerCapabilities.HasVideoInformation |
                        PlayerCapabilities.HasAudioInformation |
                        PlayerCapabilities.HasTextInformation;
            }

            // An empty name is the INotifyPropertyChanged convention for all properties changing;
            // it does not match "VideoView" in the override, so it cannot start another build.
            OnPropertyChanged("");
        }

        private void DestroyGraph()
        {
            // Stops through the base class and the graph before any graph object is released.
            Stop();
            CurrentCapabilities = PlayerCapabilities.None;

            if (m_GraphNotify != null && m_FilterGraph != null)
            {
                // Detached before the graph is released so no further notifications arrive from
                // it.
                m_GraphNotify.Detach(m_FilterGraph as IMediaEventEx);
            }

            WPFVideoView videoView = VideoView as WPFVideoView;
            if (videoView != null)
            {
                // The view drops its window reference before the graph that owns the window is
                // released.
                videoView.PlayerVideoWindow = null;
            }

            if (m_DsROTEntry != null)
            {
                m_DsROTEntry.Dispose();
                m_DsROTEntry = null;
            }

            if (m_MediaGraph != null)
            {
                // The TBone player is released before the filter graph it rendered into; each
                // field is nulled, so a repeated call only stops and clears capabilities.
                Marshal.ReleaseComObject(m_MediaGraph);
                m_MediaGraph = null;
            }

            if (m_FilterGraph != null)
            {
                Marshal.ReleaseComObject(m_FilterGraph);
                m_FilterGraph = null;
            }
        }

        private void UpdatePlayState()
        {
            // None stays when there is no graph or the state is not one of the three listed.
            WorkState workState = WorkState.None;
            IMediaControl control = IMediaControl;
            
            int state;
            if (control != null)
            {
                // A timeout of 0 asks for the state without waiting, so during a transition the
                // reported state may still be changing.
                control.GetState(0, out state);
                switch ((FilterStates)state)
                {
                    case FilterStates.Stopped:
                        workState = Misc.Media.WorkState.Stop;
                        break;
                    case FilterStates.Running:
                        workState = Misc.Media.WorkState.Start;
                        break;
                    case FilterStates.Paused:
                        workState = Misc.Media.WorkState.Pause;
                        break;
                }
            }

            WorkState = workState;
        }
	}

    // helper classes
    class DsVideoInformation : VideoInformation
    {
        /// <summary>
        /// Without a format block only Format is set from the subtype; size, bitrate and rates keep
        /// their earlier values, which lets CurrentVideoInformation keep the IBasicVideo figures.
        /// </summary>
        public void FromMediaType(WELTETIX.Misc.DirectShow.AMMediaType mt)
        {
            if (mt.formattype != MediaFormatType.None)
            {
                VideoInfoHeader2 vh2 = AMMediaTypeHelper.GetVideoInfoHeader2(mt);
                // The picture aspect fields win when both are nonzero; otherwise the pixel
                // dimensions are matched against 4:3 and 16:9.
                AspectRatio = (vh2.dwPictAspectRatioX != 0 && vh2.dwPictAspectRatioY != 0) ? new Fraction((int)vh2.dwPictAspectRatioX, (int)vh2.dwPictAspectRatioY) : XY2AspectRatio(vh2.bmiHeader.biWidth, vh2.bmiHeader.biHeight);
                Bitrate = (int)vh2.dwBitRate;
                // AvgTimePerFrame is in 100-nanosecond units; for example, 400,000 gives
                // Fraction(10,000,000, 400,000), which is 25 fps, and 0 gives Fraction.Empty.
                Framerate = (vh2.AvgTimePerFrame != 0) ? new Fraction((int)10000000, (int)vh2.AvgTimePerFrame) : Fraction.Empty;
                // Math.Abs is used because a bitmap header's height is negative for top-down
                // images.
                Size = new System.Drawing.Size(vh2.bmiHeader.biWidth, Math.Abs(vh2.bmiHeader.biHeight));
            }
            // Subtypes not listed here leave Format unchanged.
            if (mt.subtype == MediaSubType.MPEG2_VIDEO)
            {
                Format = PreviewFormat.MPEG2;
            }
            else if (mt.subtype == MediaSubType.H264_Video)
            {
                Format = PreviewFormat.H264;
            }
            else if (mt.subtype == MediaSubType.MPEG4_Video)
            {
                Format = PreviewFormat.MPEG4;
            }
            else if (mt.subtype == MediaSubType.DivX5)
            {
                Format = PreviewFormat.DivX;
            }
        }
        /// <summary>
        /// Index into the stream selector's list, used by the setters to enable the stream; it is
        /// the only field that Equals and GetHashCode consult.
        /// </summary>
        public int StreamIndex { get; set; }

        public override bool Equals(object obj)
        {
            DsVideoInformation other = obj as DsVideoInformation;
            if( other == null) return false;
            // A list entry and the current-stream object therefore compare equal when they name
            // the same index, whatever their other fields hold.
            return other.StreamIndex == StreamIndex;
        }

        public override int GetHashCode()
        {
            return StreamIndex;
        }

        /// <summary>
        /// Zero in either dimension gives Unknown; otherwise the reduced fraction must equal the
        /// 4:3 or 16:9 constant, and any other ratio, such as 5:4, also yields Unknown.
        /// </summary>
        public static Fraction XY2AspectRatio(int x, int y)
        {
            if (x == 0 || y == 0)
                return Misc.Media.AspectRatio.Unknown;

            Fraction aspectRatio = new Fraction(x, y).Reduce();
            if (aspectRatio == Misc.Media.AspectRatio._4_3)
                return Misc.Media.AspectRatio._4_3;
            else if (aspectRatio == Misc.Media.AspectRatio._16_9)
                return Misc.Media.AspectRatio._16_9;
            else 
                return Misc.Media.AspectRatio.Unknown;
        }
    }

    class DsAudioInformation : AudioInformation
    {
        /// <summary>
        /// As for video, without a format block only Format is set from the subtype.
        /// </summary>
        public void FromMediaType( WELTETIX.Misc.DirectShow.AMMediaType mt)
        {
            if (mt.formattype != MediaFormatType.None)
            {
                WaveFormatEx wt = AMMediaTypeHelper.GetWaveFormatEx(mt);
                // nAvgBytesPerSec counts bytes, so multiplying by 8 gives bits per second; for
                // example, 24,000 gives 192,000.
                Bitrate = (int)wt.nAvgBytesPerSec * 8;
                Channels = (int)wt.nChannels;
                SampleRate = (int)wt.nSamplesPerSec;
            }
            // Subtypes not listed here leave Format unchanged.
            if (mt.subtype == MediaSubType.MPEG2_AUDIO)
            {
                Format = Misc.Media.AudioFormat.MPG;
            }
            else if (mt.subtype == MediaSubType.DOLBY_AC3)
            {
                Format = Misc.Media.AudioFormat.AC3;
            }
            else if (mt.subtype == MediaSubType.DOLBY_EAC3)
            {
                Format = Misc.Media.AudioFormat.EAC3;
            }
            else if (mt.subtype == MediaSubType.PCM)
            {
                Format = Misc.Media.AudioFormat.PCM;
            }

        }
        /// <summary>
        /// Index into the stream selector's list; the only field used for equality and hashing.
        /// </summary>
        public int StreamIndex { get; set; }

        public override bool Equals(object obj)
        {
            DsAudioInformation other = obj as DsAudioInformation;
            if (other == null) return false;
            return other.StreamIndex == StreamIndex;
        }

        public override int GetHashCode()
        {
            return StreamIndex;
        }
    }

    class DsTextInformation : TextInformation
    {
        /// <summary>
        /// Text streams carry only the selector index and a language, and equality uses the index
        /// alone.
        /// </summary>
        public int StreamIndex { get; set; }

        public override bool Equals(object obj)
        {
            DsTextInformation other = obj as DsTextInformation;
            if (other == null) return false;
            return other.StreamIndex == StreamIndex;
        }

        public override int GetHashCode()
        {
            return StreamIndex;
        }
    }
}
