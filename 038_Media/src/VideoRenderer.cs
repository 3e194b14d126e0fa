using System;
using System.Drawing;
using System.Runtime.InteropServices;

using WELTETIX.Misc.DirectShow;
using WELTETIX.Misc.Util;

namespace WELTETIX.Misc.Media
{
  public abstract class VideoRenderer : IVideoRenderer, IDisposable
  {
    protected IBaseFilter m_VideoRenderer = null;

    // Factory

    public static bool IsAvailable(VideoRendererMode mode)
    {
      // Known modes are answered by the static probes; any other mode falls back to Create, which
      // returns null for it, so the answer is false.
      switch (mode)
      { // the creation could produce memory leaks on each call
        case VideoRendererMode.VMR7:
          return VMR7.Available;
        case VideoRendererMode.VMR9:
          return VMR9.Available;
        case VideoRendererMode.VMR9_Windowless:
          return VMR9Windowless.Available;
        case VideoRendererMode.EVR:
          return EVR.Available;
      }
      return (Create(mode) != null);
    }

    public static VideoRenderer Create(VideoRendererMode mode)
    {
      // Mode is set only here, after construction, so a renderer built directly with new keeps the
      // default Mode.
      VideoRenderer vr = null;

      switch (mode)
      {
        case VideoRendererMode.VMR7:
          vr = new VMR7();
          break;
        case VideoRendererMode.VMR9:
          vr = new VMR9();
          break;
        case VideoRendererMode.VMR9_Windowless:
          vr = new VMR9Windowless();
          break;
        case VideoRendererMode.EVR:
          vr = new EVR();
          break;
        // Unknown modes yield null instead of throwing, and callers must check for it.
        default:
          return null;
      }

      vr.Mode = mode;

      return vr;
    }

    // IDispose

    public void Dispose()
    {
      // The null check and reset make repeated Dispose calls harmless.
      if (m_VideoRenderer != null)
      {
        // The window is detached while the COM interfaces are still usable, because the overrides
        // query m_VideoRenderer or interfaces taken from it.
        SetVideoWindow(IntPtr.Zero);

        Marshal.ReleaseComObject(m_VideoRenderer);
        m_VideoRenderer = null;
      }
    }

    // IVideoRenderer

    public VideoRendererMode Mode
    {
      get;
      internal set;
    }

    public IBaseFilter Filter
    {
      get { return m_VideoRenderer; }
    }

    public virtual void GetVideoInfo(out Size videoSize, out Fraction videoAspectRatio)
    {
      videoSize = Size.Empty;
      videoAspectRatio = AspectRatio.Unknown;
    }

    public virtual void RepaintVideo(IntPtr hWnd, IntPtr hDC)
    { // Default implementation does nothing.
      // Only few renderer needs it for sure ...
    }

    public virtual void SetVideoPosition(Rectangle srcRect, Rectangle dstRect)
    { // Default implementation does nothing.
      // Only few renderer needs it for sure ...
    }

    public virtual void SetVideoWindow(IntPtr hWnd)
    { // Default implementation does nothing.
      // Only few renderer needs it for sure ...
    }
  }

  /// <summary>
  /// Keep DShow base filter
  /// </summary>
  public class VMR7 : VideoRenderer
  {
    /// <summary>
    /// Any exception from creating the COM object, such as an unregistered class, means not
    /// available; a successful construction always yields true.
    /// </summary>
    public static bool Available
    {
      get
      {
        try
        {
          return (new VideoMixingRenderer() != null);
        }
        catch (Exception)
        {
          return false;
        }
      }
    }

    public VMR7()
    {
      m_VideoRenderer = new VideoMixingRenderer() as IBaseFilter;

      var arc = m_VideoRenderer as IVMRAspectRatioControl;
      // With aspect mode None the video stretches to the destination; callers handle aspect ratio
      // themselves.
      if (arc != null)
        arc.SetAspectRatioMode(VMRAspectRatioMode.None);
    }

    public override void GetVideoInfo(out Size videoSize, out Fraction videoAspectRatio)
    {
      base.GetVideoInfo(out videoSize, out videoAspectRatio);

      // There is no interface supported in VMR7
    }

    public override void SetVideoWindow(IntPtr hWnd)
    {
      var vw = m_VideoRenderer as IVideoWindow;
      if (vw != null)
      {
        // The message drain forwards the video window's mouse and keyboard messages to hWnd.
        vw.put_Owner(hWnd);
        vw.put_MessageDrain(hWnd);
        vw.put_WindowStyle((int)(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings));
        // ~0 is -1, the OATRUE value that IVideoWindow expects for true.
        vw.put_Visible(~0);
      }
    }

  }

  /// <summary>
  /// Keep DShow base filter
  /// </summary>
  public class VMR9 : VideoRenderer
  {
    public static bool Available
    {
      get
      {
        try
        {
          return (new VideoMixingRenderer9() != null);
        }
        catch (Exception)
        {
          return false;
        }
      }
    }

    #region ctor

    public VMR9()
    {
      m_VideoRenderer = new VideoMixingRenderer9() as IBaseFilter;

      var arc = m_VideoRenderer as IVMRAspectRatioControl9;
      if (arc != null)
        arc.SetAspectRatioMode(VMR9AspectRatioMode.None);
    }

    #endregion

    #region IVideoRenderer

    public override void GetVideoInfo(out Size videoSize, out Fraction videoAspectRatio)
    {
      base.GetVideoInfo(out videoSize, out videoAspectRatio);

      // There is no interface supported in VMR9
    }

    public override void SetVideoWindow(IntPtr hWnd)
    {
      var vw = m_VideoRenderer as IVideoWindow;
      if (vw != null)
      {
        vw.put_Owner(hWnd);
        vw.put_MessageDrain(hWnd);
        vw.put_WindowStyle((int)(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings));
        vw.put_Visible(~0);
      }
    }

    #endregion
  }

  /// <summary>
  /// Keep all DShow stuff. IVideoWindow interface is not supported by vmr windowless mode
  /// </summary>
  public class VMR9Windowless : VideoRenderer
  {
    private IVMRWindowlessControl9 m_WC;

    public static bool Available
    {
      // Windowless mode uses the same COM class as VMR9, so the same probe applies.
      get { return VMR9.Available; }
    }

    #region ctor

    public VMR9Windowless()
    {
      m_VideoRenderer = new VideoMixingRenderer9() as IBaseFilter;

      // Windowless mode is set before the windowless control is queried, because that interface is
      // used only in this mode.
      var frc = m_VideoRenderer as IVMRFilterConfig9;
      if (frc != null)
        frc.SetRenderingMode(VMR9Mode.Windowless);

      // If this cast fails, every override below does nothing and GetVideoInfo returns the base
      // defaults.
      m_WC = m_VideoRenderer as IVMRWindowlessControl9;
      if (m_WC != null)
      {
        m_WC.SetAspectRatioMode(VMR9AspectRatioMode.None);
        m_WC.SetBorderColor(ColorTranslator.ToWin32(Color.Black));
      }
    }

    #endregion

    #region IVideoRenderer

    public override void GetVideoInfo(out Size videoSize, out Fraction videoAspectRatio)
    {
      base.GetVideoInfo(out videoSize, out videoAspectRatio);

      if (m_WC == null)
        return;

      // this method is very expensive in performance. Does not reuse this value!

      int width, height, ar_width, ar_height;
      m_WC.GetNativeVideoSize(out width, out height, out ar_width, out ar_height);
      // Zero sizes leave the defaults in place: Size.Empty and AspectRatio.Unknown. A 720x576
      // stream with a 16:9 aspect gives size 720x576 and Fraction(16, 9).
      if (width > 0 && height > 0)
        videoSize = new Size(width, height);
      if (ar_width > 0 && ar_height > 0)
        videoAspectRatio = new Fraction(ar_width, ar_height);
    }

    public override void RepaintVideo(IntPtr hWnd, IntPtr hDC)
    {
      if (m_WC == null)
        return;

      int hr = m_WC.RepaintVideo(hWnd, hDC);
      // Any nonzero HRESULT is only traced; callers never see an exception.
      if (hr != 0)
        System.Diagnostics.Trace.WriteLine(string.Format("IVMRWindowlessControl9.RepaintVideo() FAILED with 0x{0:X}", hr));
    }

    public override void SetVideoPosition(Rectangle srcRect, Rectangle dstRect)
    {
      if (m_WC == null)
        return;

      // If the src rectangle is set to an empty rectangle, m_WC uses the native movie size
      DsRect src = srcRect.IsEmpty ? null : new DsRect(srcRect);

      // If the dest rectangle is set to an empty rectangle, mcVideo uses the size of the destination surface
      DsRect dst = dstRect.IsEmpty ? null : new DsRect(dstRect);

      m_WC.SetVideoPosition(src, dst);
    }

    public override void SetVideoWindow(IntPtr hWnd)
    { // Note: VMR9Windowless uses this method instead SetVideoPosition to set the
      // destination rect by setting it to the whole client area
      if (m_WC == null)
        return;

      m_WC.SetVideoClippingWindow(hWnd);
    }

    #endregion
  }

  /// <summary>
  /// Keep DShow base filter and DShow interface IMFVideoDisplayControl
  /// </summary>
  public class EVR : VideoRenderer
  {
    private IMFVideoDisplayControl m_VDC;

    public static bool Available
    {
      get
      {
        try
        {
          return ((new EnhancedVideoRenderer()) as IMFGetService) != null;
        }
        catch (Exception)
        {
          return false;
        }
      }
    }

    #region ctor

    public EVR()
    {
      m_VideoRenderer = new EnhancedVideoRenderer() as IBaseFilter;

      var gs = m_VideoRenderer as IMFGetService;
      if (gs != null)
      {
        object o;
        // The display control exists only as a service of the render service, not as an interface
        // on the filter.
        gs.GetService(MFServices.MR_VIDEO_RENDER_SERVICE, typeof(IMFVideoDisplayControl).GUID, out o);
        m_VDC = o as IMFVideoDisplayControl;
        if (m_VDC != null)
        {
          m_VDC.SetAspectRatioMode(MFVideoAspectRatioMode.None);  // Maintaining the aspect ratio is not required for HbbTV support.
          m_VDC.SetBorderColor(ColorTranslator.ToWin32(Color.Black));
        }
      }
    }

    #endregion

    #region IVideoRenderer

    public override void GetVideoInfo(out Size videoSize, out Fraction videoAspectRatio)
    {
      base.GetVideoInfo(out videoSize, out videoAspectRatio);

      if (m_VDC == null)
        return;

      Size sizeImage = Size.Empty;
      Size sizeAspect = Size.Empty;
      m_VDC.GetNativeVideoSize(ref sizeImage, ref sizeAspect);
      if (sizeImage.Width > 0 && sizeImage.Height > 0)
        videoSize = new Size(sizeImage.Width, sizeImage.Height);
      if (sizeAspect.Width > 0 && sizeAspect.Height > 0)
        videoAspectRatio = new Fraction(sizeAspect.Width, sizeAspect.Height);
    }

    public override void RepaintVideo(IntPtr hWnd, IntPtr hDC)
    {
      if (m_VDC == null)
        return;

      // EVR repaints its own window, so hWnd and hDC are ignored.
      m_VDC.RepaintVideo();
    }

    public override void SetVideoPosition(Rectangle srcRect, Rectangle dstRect)
    {
      if (m_VDC == null)
        return;

      Size sizeImage = Size.Empty;
      Size sizeAspect = Size.Empty;
      // The native size is queried on every call because the source rect must be normalized
      // against it.
      m_VDC.GetNativeVideoSize(ref sizeImage, ref sizeAspect);

      // If the src rectangle is set to an empty rectangle, m_WC uses the native movie size
      NormalizedRect src = srcRect.IsEmpty ? null : new NormalizedRect((float)srcRect.Left / sizeImage.Width, (float)srcRect.Top / sizeImage.Height, (float)srcRect.Right / sizeImage.Width, (float)srcRect.Bottom / sizeImage.Height);

      // If the dest rectangle is set to an empty rectangle, mcVideo uses the size of the destination surface
      DsRect dst = dstRect.IsEmpty ? null : new DsRect(dstRect);

      m_VDC.SetVideoPosition(src, dst);
    }

    public override void SetVideoWindow(IntPtr hWnd)
    {
      if (m_VDC == null)
        return;

      m_VDC.SetVideoWindow(hWnd);
    }

    #endregion
  }
}
