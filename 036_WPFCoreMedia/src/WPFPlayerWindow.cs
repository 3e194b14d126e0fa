/*
 * A window hosting a video view that resizes itself so the video area follows the chosen resize
 * behavior. It binds to the VideoView supplied by the subclass in OnInitialized, Loaded or
 * Activated, whichever first finds one. On binding it subscribes to the view's size-changed event
 * and updates the window size, and it lets the view go on Unloaded. User drags go through
 * OnResizing, and programmatic updates animate width and height over 50 ms. Both use
 * GetAdjustedWindowSize, which keeps the chrome around the video constant: the new window size
 * equals the window size minus the view size plus the target view size.
 */
using System;
using System.Linq;
using System.Windows;
using WELTETIX.Misc.Media;
using WELTETIX.QUASL;
using WELTETIX.WPFCore;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using WELTETIX.Misc.Util;
using WELTETIX.Misc.DirectShow;
using System.ComponentModel;

namespace WELTETIX.WPFCoreMedia
{
    /// <summary>
    /// Free and AdjustToVideo are aliases. AspectRatio_Free and KeepAspectRatio have no case in
    /// GetAdjustedWindowSize and yield an empty size. As a result, OnResizing keeps the user's size
    /// and UpdateWindowSize does not animate.
    /// </summary>
    public enum WPFPlayerWindowResizeBehavior
    {
	    AutoSizeWidth,
	    AspectRatio_4_3,
	    AspectRatio_16_9,
	    AspectRatio_Free,
	    KeepAspectRatio,
	    Free = AspectRatio_Free, AdjustToVideo = AutoSizeWidth
    }
    public class WPFPlayerWindow : WELTETIX.WPFCore.Window
    {
        private IVideoView m_VideoView = null;
	    private WPFPlayerWindowResizeBehavior m_ResizeBehavior = WPFPlayerWindowResizeBehavior.AutoSizeWidth;
	
	
	    public WPFPlayerWindow()
	    {
            Loaded += OnLoaded;
		    Unloaded += OnUnloaded;
	    }

	    protected override void OnInitialized(EventArgs e)
	    {
		    base.OnInitialized(e);
		    // The same guard appears in all three hooks, so binding happens only once. It also
		    // rebinds after OnUnloaded has cleared m_VideoView.
		    if(m_VideoView == null && VideoView != null)
		    {
			    m_VideoView = VideoView;
			    m_VideoView.FinalVideoSizeChanged += OnVideoViewFinalVideoSizeChanged;
                UpdateWindowSize();
            }
	    }

	    protected virtual void OnLoaded(Object sender, RoutedEventArgs e)
	    {
		    if(m_VideoView == null && VideoView != null)
		    {
			    m_VideoView = VideoView;
			    m_VideoView.FinalVideoSizeChanged += OnVideoViewFinalVideoSizeChanged;
                UpdateWindowSize();
            }
	    }
		
	    protected virtual void OnUnloaded(Object sender, RoutedEventArgs e)
	    {
		    if(m_VideoView != null)
		    {
			    m_VideoView.FinalVideoSizeChanged -= OnVideoViewFinalVideoSizeChanged;
			    m_VideoView = null;
            }
	    }

	    protected override void OnActivated(EventArgs e)
	    {
		    base.OnActivated(e);
		    if(m_VideoView == null && VideoView != null)
		    {
			    m_VideoView = VideoView;
			    m_VideoView.FinalVideoSizeChanged += OnVideoViewFinalVideoSizeChanged;
                UpdateWindowSize();
            }

            // Unless a subclass overrides MediaPlayer, this throws outside design mode.
            if (MediaPlayer != null)
		        MediaPlayer.OnActivate();
	    }

	    /// <summary>
	    /// Subclasses must override this. The base returns null only in the designer.
	    /// </summary>
	    protected virtual IMediaPlayer MediaPlayer
	    {
		    get
		    {
			    if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
				    return null;
			    else
				    throw new NotImplementedException("need to override this MediaPlayer!");
		    }
		
	    }

	    /// <summary>
	    /// While this stays null the window never binds, and UpdateWindowSize does nothing.
	    /// </summary>
	    protected virtual IVideoView VideoView { get { return null; } }

	    public virtual WPFPlayerWindowResizeBehavior ResizeBehavior
	    {
		    get
		    {
			    return m_ResizeBehavior;
		    }
		    set
		    {
			    if (m_ResizeBehavior != value)
			    {
				    m_ResizeBehavior = value;
				    UpdateWindowSize();
			    }
            }
	    }

	    // this was introduced to perform custom window resizing, because otherwise
	    // the video component would not draw and the controls would look too cramped



	    public override void OnApplyTemplate()
	    {
		    base.OnApplyTemplate();
		    UpdateWindowSize();
	    }

	    protected override Size OnResizing(Size size, Boolean bAdjustHeight)
	    {
		    // bAdjustHeight true means the width was dragged and the height is derived, and false
		    // means the reverse.
		    Size newSize = GetAdjustedWindowSize(size, bAdjustHeight, m_ResizeBehavior);
		    if (newSize.IsEmpty)
		    {
			    PTrace.DW("OnResizing({0},{1}) - adjust failed!", size, bAdjustHeight);
                return size;
		    }
		    return newSize;
	    }
	
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            if (WindowState == WindowState.Normal)
            {
                // Runs at ApplicationIdle, after pending layout work, so the actual sizes it reads
                // reflect the restored window.
                MethodNoParam delegat = () =>
                {
                    UpdateWindowSize();
                };
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, delegat);
            }
        }

	    protected void OnVideoViewFinalVideoSizeChanged(Object sender, EventArgs e)
	    {
            // A maximized window is left alone so it is not animated out of its maximized size.
            if (WindowState != WindowState.Maximized)
            {
                UpdateWindowSize();
            }
	    }
    	
	    protected void ExecuteCmdSetNativeVideoSize(Object sender, ExecutedRoutedEventArgs e)
	    {
		    e.Handled = true;
		    IVideoInformation info = MediaPlayer.CurrentVideoInformation;
    		
		    // For example, a video 576 high with a ratio of 16/9 gets a width of 1024. A window of
		    // 800x600 holding a view of 640x360 then aims for 1184x816.
		    Int32 destHeight = info.Size.Height;
		    Int32 destWidth = (Int32)(destHeight * info.AspectRatio.Ratio);
    		
		    Size destSize = new Size(this.ActualWidth - (m_VideoView as FrameworkElement).ActualWidth + destWidth, 
					    this.ActualHeight - (m_VideoView as FrameworkElement).ActualHeight + destHeight);
    		
		    DoubleAnimation animation = new DoubleAnimation(this.ActualWidth, destSize.Width, new Duration(TimeSpan.FromMilliseconds(50)));
		    BeginAnimation(FrameworkElement.WidthProperty, animation);
		    animation = new DoubleAnimation(this.ActualHeight, destSize.Height, new Duration(TimeSpan.FromMilliseconds(50)));
		    BeginAnimation(FrameworkElement.HeightProperty, animation);
    		
	    }

	    /// <summary>
	    /// The handler for this command is ExecuteCmdSetNativeVideoSize, which sizes the view to
	    /// the video's native height and aspect-ratio width.
	    /// </summary>
	    public static RoutedCommand CmdSetNativeVideoSize = new RoutedCommand();
        //
        // private methods
        //
	    private Size GetAdjustedWindowSize(Size size, Boolean bAdjustHeight, WPFPlayerWindowResizeBehavior resizeBehavior)
	    {
		    Size newSize = Size.Empty;
		    switch(resizeBehavior)
		    {
			    case WPFPlayerWindowResizeBehavior.AutoSizeWidth:
			        {
	                    // Only a WPFVideoView takes part. Any other view leaves the result empty.
	                    WPFVideoView videoView = m_VideoView as WPFVideoView;
	                    if (videoView != null)
	                    {
	                        System.Drawing.Size finalVideoSize;
	                        // The other dimension is passed as 0. For example, a window 800 wide
	                        // with a view 640 wide dragged to 900 requests a video width of
	                        // 640-(800-900)=740. Math.Max keeps the request at least 1.
	                        if (bAdjustHeight)
	                            finalVideoSize = videoView.GetFinalVideoSize((Int32)Math.Max(1, (videoView.ActualWidth - (this.ActualWidth - size.Width))), 0);
	                        else
	                            finalVideoSize = videoView.GetFinalVideoSize(0, (Int32)Math.Max(1, (videoView.ActualHeight - (this.ActualHeight - size.Height))));
	                        
	                        // The window moves by the gap between the current view and the final
	                        // video size, in both dimensions.
	                        if (!finalVideoSize.IsEmpty)
	                        {
	                            newSize = new Size(this.ActualWidth - (videoView.ActualWidth - finalVideoSize.Width),
	                                               this.ActualHeight - (videoView.ActualHeight - finalVideoSize.Height));
	                        }
	                        else
	                        {
	                            PTrace.DW("GetAdjustedWindowSize from {0} adjustHeight {1} -> {2}", size, bAdjustHeight, newSize);
	                        }
	                    }
	                }
                    break;

			    case WPFPlayerWindowResizeBehavior.AspectRatio_4_3:
				    newSize = GetWindowSizeForWindowAspectRatio(AspectRatio._4_3, size, bAdjustHeight);
				    break;
			    case WPFPlayerWindowResizeBehavior.AspectRatio_16_9:
				    newSize = GetWindowSizeForWindowAspectRatio(AspectRatio._16_9, size, bAdjustHeight);
				    break;
		    }
		    return newSize;
	    }
    	
	    private Size GetWindowSizeForWindowAspectRatio(WELTETIX.Misc.Util.Fraction aspectRatio, Size newSize, Boolean bAdjustHeight)
	    {
		    // Worked example at 16:9: a window of 800x600 with a view of 640x360, dragged to 960
		    // wide, gives a view width of 800 and a height of 450. The new size is therefore 960
		    // by 600+90=690.
		    WPFVideoView view = VideoView as WPFVideoView;
		
		    if(bAdjustHeight)
		    {
			    Double newWidth = Math.Max(0, view.ActualWidth - (this.ActualWidth - newSize.Width));
			    Double newHeight = newWidth / aspectRatio.Ratio;
			    Double height = view.ActualHeight - newHeight;
			    return new Size(newSize.Width, this.ActualHeight - height);
		    }
		
		    // The height is given, so the view width follows from it and the window width moves by
		    // the difference.
		    Double adjustedHeight = Math.Max(0, view.ActualHeight - (this.ActualHeight - newSize.Height));
		    Double newViewWidth = adjustedHeight * aspectRatio.Ratio;
		    Double width = view.ActualWidth - newViewWidth;
		    return new Size(this.ActualWidth - width, newSize.Height);
	    }

	    public void UpdateWindowSize()
	    {
		    if(m_VideoView != null)
		    {
			    UpdateMinWidth();
			    // Passing false means the height is taken as given and the width follows from it.
			    Size newSize = GetAdjustedWindowSize(new Size(ActualWidth, ActualHeight), false, m_ResizeBehavior);
                if (!newSize.IsEmpty)
                {
                    DoubleAnimation widthAnimation = new DoubleAnimation(newSize.Width, new Duration(TimeSpan.FromMilliseconds(50)));
                    // SnapshotAndReplace starts from the current animated value and replaces any
                    // resize still running.
                    BeginAnimation(FrameworkElement.WidthProperty, widthAnimation, HandoffBehavior.SnapshotAndReplace);
                    DoubleAnimation heightAnimation = new DoubleAnimation(newSize.Height, new Duration(TimeSpan.FromMilliseconds(50)));
                    BeginAnimation(FrameworkElement.HeightProperty, heightAnimation, HandoffBehavior.SnapshotAndReplace);
                }
            }
	    }
    	
	    private void UpdateMinWidth()
	    {
	    }
    }
}
