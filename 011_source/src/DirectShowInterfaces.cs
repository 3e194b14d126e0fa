// WELTETIX.Misc.DirectShow: the DirectShow (quartz, VMR, EVR) COM interfaces the other folders call, in vtable
// order; pointers nobody here follows are declared as IntPtr.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WELTETIX.Misc.DirectShow
{
    /// <summary>
    /// PreserveSig makes each method return its HRESULT as an int instead of throwing, so callers
    /// compare with 0; moving any declaration shifts every later vtable slot.
    /// </summary>
    [ComImport, Guid("56A86899-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaFilter
    {
        [PreserveSig] int GetClassID(out Guid pClassID);
        [PreserveSig] int Stop();
        [PreserveSig] int Pause();
        [PreserveSig] int Run(long tStart);
        [PreserveSig] int GetState(int dwMilliSecsTimeout, out FilterStates filtState);
        [PreserveSig] int SetSyncSource(IntPtr pClock);
        [PreserveSig] int GetSyncSource(out IntPtr pClock);
    }

    /// <summary>
    /// The seven IMediaFilter methods are repeated first because a ComImport interface gets vtable
    /// slots only for the members it declares itself.
    /// </summary>
    [ComImport, Guid("56A86895-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig] int GetClassID(out Guid pClassID);
        [PreserveSig] int Stop();
        [PreserveSig] int Pause();
        [PreserveSig] int Run(long tStart);
        [PreserveSig] int GetState(int dwMilliSecsTimeout, out FilterStates filtState);
        [PreserveSig] int SetSyncSource(IntPtr pClock);
        [PreserveSig] int GetSyncSource(out IntPtr pClock);
        /// <summary>
        /// Pin enumerators, pins and filter info stay raw pointers, so the caller handles their
        /// reference counts and never gets a runtime wrapper.
        /// </summary>
        [PreserveSig] int EnumPins(out IntPtr ppEnum);
        [PreserveSig] int FindPin([MarshalAs(UnmanagedType.LPWStr)] string Id, out IntPtr ppPin);
        [PreserveSig] int QueryFilterInfo(IntPtr pInfo);
        /// <summary>
        /// The graph is marshalled as an interface and the name as a UTF-16 pointer; passing null
        /// for the graph is how a filter leaves one.
        /// </summary>
        [PreserveSig] int JoinFilterGraph([MarshalAs(UnmanagedType.Interface)] IFilterGraph pGraph, [MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int QueryVendorInfo([MarshalAs(UnmanagedType.LPWStr)] out string pVendorInfo);
    }

    /// <summary>
    /// ConnectDirect marshals the media type with LPStruct, so the struct goes as a pointer and a
    /// null AMMediaType passes a null pointer.
    /// </summary>
    [ComImport, Guid("56A8689F-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph
    {
        [PreserveSig] int AddFilter([MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter, [MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int RemoveFilter([MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter);
        [PreserveSig] int EnumFilters(out IntPtr ppEnum);
        [PreserveSig] int FindFilterByName([MarshalAs(UnmanagedType.LPWStr)] string pName, [MarshalAs(UnmanagedType.Interface)] out IBaseFilter ppFilter);
        [PreserveSig] int ConnectDirect(IntPtr ppinOut, IntPtr ppinIn, [MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] int Reconnect(IntPtr ppin);
        [PreserveSig] int Disconnect(IntPtr ppin);
        [PreserveSig] int SetDefaultSyncSource();
    }

    /// <summary>
    /// Every IFilterGraph method is declared again with new, because the base interface's slots
    /// would otherwise be missing from this vtable and Connect would land on AddFilter's slot.
    /// </summary>
    [ComImport, Guid("56A868A9-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder : IFilterGraph
    {
        [PreserveSig] new int AddFilter([MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter, [MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] new int RemoveFilter([MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter);
        [PreserveSig] new int EnumFilters(out IntPtr ppEnum);
        [PreserveSig] new int FindFilterByName([MarshalAs(UnmanagedType.LPWStr)] string pName, [MarshalAs(UnmanagedType.Interface)] out IBaseFilter ppFilter);
        [PreserveSig] new int ConnectDirect(IntPtr ppinOut, IntPtr ppinIn, [MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);
        [PreserveSig] new int Reconnect(IntPtr ppin);
        [PreserveSig] new int Disconnect(IntPtr ppin);
        [PreserveSig] new int SetDefaultSyncSource();
        /// <summary>
        /// Connect and Render take raw pin pointers, matching the IntPtr pins IBaseFilter.FindPin
        /// hands out.
        /// </summary>
        [PreserveSig] int Connect(IntPtr ppinOut, IntPtr ppinIn);
        [PreserveSig] int Render(IntPtr ppinOut);
        [PreserveSig] int RenderFile([MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFile, [MarshalAs(UnmanagedType.LPWStr)] string lpcwstrPlayList);
        [PreserveSig] int AddSourceFilter([MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName, [MarshalAs(UnmanagedType.Interface)] out IBaseFilter ppFilter);
        [PreserveSig] int SetLogFile(IntPtr hFile);
        [PreserveSig] int Abort();
        [PreserveSig] int ShouldOperationContinue();
    }

    /// <summary>
    /// InterfaceIsDual reserves the four IDispatch slots after IUnknown, so Run is the eighth
    /// vtable entry; strings here are BSTRs, unlike the LPWStr ones in IGraphBuilder.
    /// </summary>
    [ComImport, Guid("56A868B1-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Pause();
        [PreserveSig] int Stop();
        /// <summary>
        /// The state comes back as a plain int rather than FilterStates, and the call may return a
        /// non-zero success code while a transition is still in progress.
        /// </summary>
        [PreserveSig] int GetState(int msTimeout, out int pfs);
        [PreserveSig] int RenderFile([MarshalAs(UnmanagedType.BStr)] string strFilename);
        /// <summary>
        /// The added filter arrives as an IDispatch object, not as IBaseFilter; the collection
        /// getters likewise return automation objects.
        /// </summary>
        [PreserveSig] int AddSourceFilter([MarshalAs(UnmanagedType.BStr)] string strFilename, [MarshalAs(UnmanagedType.IDispatch)] out object ppUnk);
        [PreserveSig] int get_FilterCollection([MarshalAs(UnmanagedType.IDispatch)] out object ppUnk);
        [PreserveSig] int get_RegFilterCollection([MarshalAs(UnmanagedType.IDispatch)] out object ppUnk);
        [PreserveSig] int StopWhenReady();
    }

    /// <summary>
    /// All positions and durations are 64-bit values in the unit chosen with SetTimeFormat; the
    /// time format is identified by GUID, passed by ref so it marshals as a pointer.
    /// </summary>
    [ComImport, Guid("36B73880-C2C8-11CF-8B46-00805F6CEF60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSeeking
    {
        [PreserveSig] int GetCapabilities(out int pCapabilities);
        [PreserveSig] int CheckCapabilities(ref int pCapabilities);
        [PreserveSig] int IsFormatSupported([In] ref Guid pFormat);
        [PreserveSig] int QueryPreferredFormat(out Guid pFormat);
        [PreserveSig] int GetTimeFormat(out Guid pFormat);
        [PreserveSig] int IsUsingTimeFormat([In] ref Guid pFormat);
        [PreserveSig] int SetTimeFormat([In] ref Guid pFormat);
        [PreserveSig] int GetDuration(out long pDuration);
        [PreserveSig] int GetStopPosition(out long pStop);
        [PreserveSig] int GetCurrentPosition(out long pCurrent);
        [PreserveSig] int ConvertTimeFormat(out long pTarget, [In] ref Guid pTargetFormat, long Source, [In] ref Guid pSourceFormat);
        /// <summary>
        /// Current and stop positions go by ref so the graph can write back the values it actually
        /// set when the flags ask for that.
        /// </summary>
        [PreserveSig] int SetPositions(ref long pCurrent, uint dwCurrentFlags, ref ulong pStop, uint dwStopFlags);
        [PreserveSig] int GetPositions(out long pCurrent, out long pStop);
        [PreserveSig] int GetAvailable(out long pEarliest, out long pLatest);
        [PreserveSig] int SetRate(double dRate);
        [PreserveSig] int GetRate(out double pdRate);
        [PreserveSig] int GetPreroll(out long pllPreroll);
    }

    /// <summary>
    /// GraphNotify uses three of these calls: GetEventHandle once, then GetEvent with a zero
    /// timeout and FreeEventParams for each event it takes; the parameters are IntPtr so they keep
    /// pointer width on 64-bit.
    /// </summary>
    [ComImport, Guid("56A868C0-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMediaEventEx
    {
        [PreserveSig] int GetEventHandle(out IntPtr hEvent);
        [PreserveSig] int GetEvent(out int lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);
        [PreserveSig] int WaitForCompletion(int msTimeout, out int pEvCode);
        [PreserveSig] int CancelDefaultHandling(int lEvCode);
        [PreserveSig] int RestoreDefaultHandling(int lEvCode);
        [PreserveSig] int FreeEventParams(int lEvCode, IntPtr lParam1, IntPtr lParam2);
        /// <summary>
        /// A window notification is an alternative to waiting on the event handle.
        /// </summary>
        [PreserveSig] int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
        [PreserveSig] int SetNotifyFlags(int lNoNotifyFlags);
        [PreserveSig] int GetNotifyFlags(out int lplNoNotifyFlags);
    }

    /// <summary>
    /// Volume and balance are plain ints; the put_ and get_ pairs are COM property accessors
    /// written as methods so each returns its HRESULT.
    /// </summary>
    [ComImport, Guid("56A868B3-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicAudio
    {
        [PreserveSig] int put_Volume(int lVolume);
        [PreserveSig] int get_Volume(out int plVolume);
        [PreserveSig] int put_Balance(int lBalance);
        [PreserveSig] int get_Balance(out int plBalance);
    }

    /// <summary>
    /// Each put_ and get_ pair shares one line to keep the vtable order visible: the setter's slot
    /// always comes right before its getter's.
    /// </summary>
    [ComImport, Guid("56A868B5-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBasicVideo
    {
        /// <summary>
        /// AvgTimePerFrame is passed by ref as a double, so the caller supplies the variable to be
        /// filled.
        /// </summary>
        [PreserveSig] int AvgTimePerFrame(ref double pAvgTimePerFrame);
        [PreserveSig] int BitRate(out int pBitRate);
        [PreserveSig] int BitErrorRate(out int pBitErrorRate);
        [PreserveSig] int VideoWidth(out int pVideoWidth);
        [PreserveSig] int VideoHeight(out int pVideoHeight);
        [PreserveSig] int put_SourceLeft(int v); [PreserveSig] int get_SourceLeft(out int v);
        [PreserveSig] int put_SourceWidth(int v); [PreserveSig] int get_SourceWidth(out int v);
        [PreserveSig] int put_SourceTop(int v); [PreserveSig] int get_SourceTop(out int v);
        [PreserveSig] int put_SourceHeight(int v); [PreserveSig] int get_SourceHeight(out int v);
        [PreserveSig] int put_DestinationLeft(int v); [PreserveSig] int get_DestinationLeft(out int v);
        [PreserveSig] int put_DestinationWidth(int v); [PreserveSig] int get_DestinationWidth(out int v);
        [PreserveSig] int put_DestinationTop(int v); [PreserveSig] int get_DestinationTop(out int v);
        [PreserveSig] int put_DestinationHeight(int v); [PreserveSig] int get_DestinationHeight(out int v);
        [PreserveSig] int SetSourcePosition(int left, int top, int width, int height);
        [PreserveSig] int GetSourcePosition(out int left, out int top, out int width, out int height);
        [PreserveSig] int SetDefaultSourcePosition();
        [PreserveSig] int SetDestinationPosition(int left, int top, int width, int height);
        [PreserveSig] int GetDestinationPosition(out int left, out int top, out int width, out int height);
        [PreserveSig] int SetDefaultDestinationPosition();
        [PreserveSig] int GetVideoSize(out int pWidth, out int pHeight);
    }

    /// <summary>
    /// Unlike the other pairs, BorderColor and FullScreenMode list the getter first; these lines
    /// must not be swapped, since that would swap their vtable slots.
    /// </summary>
    [ComImport, Guid("56A868B4-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVideoWindow
    {
        [PreserveSig] int put_Caption([MarshalAs(UnmanagedType.BStr)] string caption);
        [PreserveSig] int get_Caption([MarshalAs(UnmanagedType.BStr)] out string caption);
        [PreserveSig] int put_WindowStyle(int windowStyle);
        [PreserveSig] int get_WindowStyle(out int windowStyle);
        [PreserveSig] int put_WindowStyleEx(int windowStyleEx);
        [PreserveSig] int get_WindowStyleEx(out int windowStyleEx);
        [PreserveSig] int put_AutoShow(int autoShow);
        [PreserveSig] int get_AutoShow(out int autoShow);
        [PreserveSig] int put_WindowState(int windowState);
        [PreserveSig] int get_WindowState(out int windowState);
        [PreserveSig] int put_BackgroundPalette(int backgroundPalette);
        [PreserveSig] int get_BackgroundPalette(out int backgroundPalette);
        [PreserveSig] int put_Visible(int visible);
        [PreserveSig] int get_Visible(out int visible);
        [PreserveSig] int put_Left(int left);
        [PreserveSig] int get_Left(out int left);
        [PreserveSig] int put_Width(int width);
        [PreserveSig] int get_Width(out int width);
        [PreserveSig] int put_Top(int top);
        [PreserveSig] int get_Top(out int top);
        [PreserveSig] int put_Height(int height);
        [PreserveSig] int get_Height(out int height);
        /// <summary>
        /// Owner and MessageDrain are window handles passed as IntPtr so they keep pointer width on
        /// either platform.
        /// </summary>
        [PreserveSig] int put_Owner(IntPtr owner);
        [PreserveSig] int get_Owner(out IntPtr owner);
        [PreserveSig] int put_MessageDrain(IntPtr drain);
        [PreserveSig] int get_MessageDrain(out IntPtr drain);
        [PreserveSig] int get_BorderColor(out int color);
        [PreserveSig] int put_BorderColor(int color);
        [PreserveSig] int get_FullScreenMode(out int fullScreenMode);
        [PreserveSig] int put_FullScreenMode(int fullScreenMode);
        [PreserveSig] int SetWindowForeground(int focus);
        [PreserveSig] int NotifyOwnerMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
        [PreserveSig] int SetWindowPosition(int left, int top, int width, int height);
        [PreserveSig] int GetWindowPosition(out int left, out int top, out int width, out int height);
    }

    /// <summary>
    /// Info takes every output by ref, so a caller passes initialised variables and reads back the
    /// stream's media type, flags, locale, group, name and objects for the given index.
    /// </summary>
    [ComImport, Guid("C1960960-17F5-11D1-ABE1-00A0C905F375"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMStreamSelect
    {
        [PreserveSig] int Count(out uint pcStreams);
        [PreserveSig] int Info(int lIndex, ref AMMediaType ppmt, ref int pdwFlags, ref int plcid, ref int pdwGroup,
            [MarshalAs(UnmanagedType.LPWStr)] ref string ppszName, [MarshalAs(UnmanagedType.IUnknown)] ref object ppObject, [MarshalAs(UnmanagedType.IUnknown)] ref object ppUnk);
        [PreserveSig] int Enable(int lIndex, uint dwFlags);
    }

    /// <summary>
    /// A call written with ref binds to this extension method, because the interface's own Count
    /// takes out; the value passed in is ignored and overwritten.
    /// </summary>
    public static class AMStreamSelectExtensions
    {
        // The form of Count that takes the count by ref (010 MediaDetect).
        public static int Count(this IAMStreamSelect streams, ref uint pcStreams) { return streams.Count(out pcStreams); }
    }

    /// <summary>
    /// Notify queues an event in the graph, from where it comes out of IMediaEventEx.GetEvent like
    /// the graph's own events.
    /// </summary>
    [ComImport, Guid("56A868A2-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEventSink
    {
        [PreserveSig] int Notify(int eventCode, int param1, int param2);
    }

    /// <summary>
    /// The renderer variants have separate interface IDs and their own mode enums, so code must
    /// query the one that matches the renderer it created.
    /// </summary>
    [ComImport, Guid("EDE80B5C-BAD6-4623-B537-65586C9F8DFD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRAspectRatioControl
    {
        [PreserveSig] int GetAspectRatioMode(out VMRAspectRatioMode lpdwARMode);
        [PreserveSig] int SetAspectRatioMode(VMRAspectRatioMode dwARMode);
    }

    [ComImport, Guid("00D96C29-BBDE-4EFC-9901-BB5036392146"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRAspectRatioControl9
    {
        [PreserveSig] int GetAspectRatioMode(out VMR9AspectRatioMode lpdwARMode);
        [PreserveSig] int SetAspectRatioMode(VMR9AspectRatioMode dwARMode);
    }

    /// <summary>
    /// The compositor is passed as a raw pointer, so the runtime does no COM reference handling for
    /// it.
    /// </summary>
    [ComImport, Guid("5A804648-4F66-4867-9C43-4F5C822CF1B8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRFilterConfig9
    {
        [PreserveSig] int SetImageCompositor(IntPtr lpVMRImgCompositor);
        [PreserveSig] int SetNumberOfStreams(int dwMaxStreams);
        [PreserveSig] int GetNumberOfStreams(out int pdwMaxStreams);
        [PreserveSig] int SetRenderingPrefs(int dwRenderFlags);
        [PreserveSig] int GetRenderingPrefs(out int pdwRenderFlags);
        [PreserveSig] int SetRenderingMode(VMR9Mode Mode);
        [PreserveSig] int GetRenderingMode(out VMR9Mode pMode);
    }

    /// <summary>
    /// Sizes come back as separate ints, with the aspect ratio as its own width and height pair
    /// next to the pixel size.
    /// </summary>
    [ComImport, Guid("8F537D09-F85E-4414-B23B-502E54C79927"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVMRWindowlessControl9
    {
        [PreserveSig] int GetNativeVideoSize(out int lpWidth, out int lpHeight, out int lpARWidth, out int lpARHeight);
        [PreserveSig] int GetMinIdealVideoSize(out int lpWidth, out int lpHeight);
        [PreserveSig] int GetMaxIdealVideoSize(out int lpWidth, out int lpHeight);
        [PreserveSig] int SetVideoPosition([In] DsRect lpSRCRect, [In] DsRect lpDSTRect);
        [PreserveSig] int GetVideoPosition([Out] DsRect lpSRCRect, [Out] DsRect lpDSTRect);
        [PreserveSig] int GetAspectRatioMode(out VMR9AspectRatioMode lpAspectRatioMode);
        [PreserveSig] int SetAspectRatioMode(VMR9AspectRatioMode AspectRatioMode);
        [PreserveSig] int SetVideoClippingWindow(IntPtr hwnd);
        [PreserveSig] int RepaintVideo(IntPtr hwnd, IntPtr hdc);
        [PreserveSig] int DisplayModeChanged();
        /// <summary>
        /// The image comes back as a raw pointer the caller must copy and free; no managed wrapper
        /// owns it.
        /// </summary>
        [PreserveSig] int GetCurrentImage(out IntPtr lpDib);
        [PreserveSig] int SetBorderColor(int Clr);
        [PreserveSig] int GetBorderColor(out int lpClr);
    }

    /// <summary>
    /// With LPStruct each Guid is passed as a pointer, as a REFGUID parameter requires; the
    /// returned object is the interface named by riid.
    /// </summary>
    [ComImport, Guid("FA993888-4383-415A-A930-DD472A8CF6F7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFGetService
    {
        [PreserveSig] int GetService([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidService, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }

    /// <summary>
    /// System.Drawing.Size is two ints, so passing it by ref fills a native SIZE; the source
    /// rectangle is given as a NormalizedRect, the destination in pixels as a DsRect.
    /// </summary>
    [ComImport, Guid("A490B1E4-AB84-4D31-A1B2-181E03B1077A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMFVideoDisplayControl
    {
        [PreserveSig] int GetNativeVideoSize(ref Size pszVideo, ref Size pszARVideo);
        [PreserveSig] int GetIdealVideoSize(ref Size pszMin, ref Size pszMax);
        [PreserveSig] int SetVideoPosition([In] NormalizedRect pnrcSource, [In] DsRect prcDest);
        [PreserveSig] int GetVideoPosition([Out] NormalizedRect pnrcSource, [Out] DsRect prcDest);
        [PreserveSig] int SetAspectRatioMode(MFVideoAspectRatioMode dwAspectRatioMode);
        [PreserveSig] int GetAspectRatioMode(out MFVideoAspectRatioMode pdwAspectRatioMode);
        [PreserveSig] int SetVideoWindow(IntPtr hwndVideo);
        [PreserveSig] int GetVideoWindow(out IntPtr phwndVideo);
        [PreserveSig] int RepaintVideo();
        /// <summary>
        /// The caller supplies the header buffer in pBih and receives the pixel block as a raw
        /// pointer with its byte count and timestamp; freeing it is left to the caller.
        /// </summary>
        [PreserveSig] int GetCurrentImage(IntPtr pBih, out IntPtr pDib, out int pcbDib, out long pTimeStamp);
        [PreserveSig] int SetBorderColor(int Clr);
        [PreserveSig] int GetBorderColor(out int pClr);
    }
}
