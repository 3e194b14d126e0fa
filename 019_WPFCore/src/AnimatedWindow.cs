/*
 * Animates a WPF window as it shows, hides and resizes, using storyboards on its Opacity and on a
 * Bounds rectangle dependency property. Each change of Bounds goes straight to the native window
 * through SetWindowPos, after conversion from device-independent units to device pixels, so
 * animating Bounds moves and resizes the real window frame. Each show, hide or close call builds
 * one storyboard. When that storyboard completes, a handler clears IsAnimating and copies the
 * final Bounds size into Width and Height. When LinkedUIElement is set, a templated
 * TransitionPresenter also runs a flip or fade transition whose content is the window content on
 * show and a VisualBrush of the linked element on hide.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace WELTETIX.WPFCore
{
	//
	// Provides basic window animation as provided by the TransitionPresenter.
	// Override AnimateIn to provide more specialized animation, such as wipes.
	//
	[TemplatePart(Name="PART_TransitionPresenter", Type=typeof(TransitionPresenter))]
	public class AnimatedWindow : System.Windows.Window
	{
		// flags for SetWindowPos
		const int SWP_NOSIZE			= 0x0001;
		const int SWP_NOMOVE			= 0x0002;
		const int SWP_NOZORDER			= 0x0004;
		/// <summary>
		/// SetBounds passes only NOZORDER and NOACTIVATE, so every Bounds change both moves and
		/// resizes the window without changing its z-order or activating it.
		/// </summary>
		const int SWP_NOACTIVATE		= 0x0010;

		// variables
		private IntPtr					m_HWnd = IntPtr.Zero;
		/// <summary>
		/// AnimateOut sets this, and the hide completion handler reads it to decide whether the
		/// hidden window is then closed.
		/// </summary>
		private bool					m_CloseOnAnimationEnd = false;
		/// <summary>
		/// OnApplyTemplate fills this in; it stays null if the template has no part of that name
		/// and type, and then the Setup transition methods do nothing.
		/// </summary>
		private TransitionPresenter 	m_TransitionPresenter;
		/// <summary>
		/// SetBounds caches this on the first lookup that succeeds; it is null until the window has
		/// an HWND.
		/// </summary>
		private HwndSource				m_HwndSource;                                  

		/// <summary>
		/// Window rectangle in device-independent units, where Rect.Empty means unset and SetBounds
		/// and SyncBounds ignore it. Its change callback is what moves the native window, which is
		/// why the animations target this property rather than Left, Top, Width and Height.
		/// </summary>
		public static readonly DependencyProperty BoundsProperty =
							DependencyProperty.Register("Bounds", typeof(Rect),
							typeof(AnimatedWindow),
							new FrameworkPropertyMetadata(Rect.Empty, new PropertyChangedCallback(OnBoundsChanged)));

		/// <summary>
		/// Picks the presenter transition used on show; it is read only when LinkedUIElement is
		/// non-null.
		/// </summary>
		public static readonly DependencyProperty ShowAnimationTypeProperty =
							DependencyProperty.Register("ShowAnimationType", typeof(AnimatedWindowAnimationType),
							typeof(AnimatedWindow),
							new UIPropertyMetadata(AnimatedWindowAnimationType.Flip));

		public static readonly DependencyProperty HideAnimationTypeProperty =
							DependencyProperty.Register("HideAnimationType", typeof(AnimatedWindowAnimationType),
							typeof(AnimatedWindow),
							new UIPropertyMetadata(AnimatedWindowAnimationType.Flip));

		/// <summary>
		/// When true, showing fades Opacity from 0 to 1 over ShowDuration; hiding checks
		/// IsHideOpacityAnimated and fades from the current opacity to 0.
		/// </summary>
		public static readonly DependencyProperty IsShowOpacityAnimatedProperty =
							DependencyProperty.Register("IsShowOpacityAnimated", typeof(bool),
							typeof(AnimatedWindow),
							new UIPropertyMetadata(true));

		public static readonly DependencyProperty IsHideOpacityAnimatedProperty =
							DependencyProperty.Register("IsHideOpacityAnimated", typeof(bool),
							typeof(AnimatedWindow),
							new UIPropertyMetadata(true));

		/// <summary>
		/// The opacity and bounds animations of a show both use this length, and the flip
		/// transition uses 90 percent of it.
		/// </summary>
		public static readonly DependencyProperty ShowDurationProperty =
							DependencyProperty.Register("ShowDuration", typeof(TimeSpan),
							typeof(AnimatedWindow),
							new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));

		public static readonly DependencyProperty HideDurationProperty =
							DependencyProperty.Register("HideDuration", typeof(TimeSpan),
							typeof(AnimatedWindow),
							new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));

		/// <summary>
		/// Length of the bounds animation that AnimateTo starts.
		/// </summary>
		public static readonly DependencyProperty AnimateToDurationProperty =
							DependencyProperty.Register("AnimateToDuration", typeof(TimeSpan),
							typeof(AnimatedWindow),
							new FrameworkPropertyMetadata(TimeSpan.FromMilliseconds(300)));

		/// <summary>
		/// When non-null, show and hide also set up the presenter transition, and on hide a
		/// VisualBrush of this element replaces the presenter content.
		/// </summary>
		public static readonly DependencyProperty LinkedUIElementProperty =
							DependencyProperty.Register("LinkedUIElement", typeof(UIElement),
							typeof(AnimatedWindow),
							new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Read-only outside the class: it is set true when a storyboard begins and false in each
		/// completion handler.
		/// </summary>
		private static readonly DependencyPropertyKey IsAnimatingPropertyKey =
							DependencyProperty.RegisterReadOnly("IsAnimating", typeof(bool), typeof(AnimatedWindow),
							new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty IsAnimatingProperty = IsAnimatingPropertyKey.DependencyProperty;

		static AnimatedWindow()
		{
			// Makes WPF look up a default style keyed by AnimatedWindow, not the plain Window
			// style, to supply the template.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedWindow), new FrameworkPropertyMetadata(typeof(AnimatedWindow)));
		}

		//
		// Accessors
		//
		public Rect Bounds
		{
			get { return (Rect)GetValue(BoundsProperty); }
			set { SetValue(BoundsProperty, value); }
		}

		public AnimatedWindowAnimationType ShowAnimationType
		{
			get { return (AnimatedWindowAnimationType)GetValue(ShowAnimationTypeProperty); }
			set { SetValue(ShowAnimationTypeProperty, value); }
		}

		public AnimatedWindowAnimationType HideAnimationType
		{
			get { return (AnimatedWindowAnimationType)GetValue(HideAnimationTypeProperty); }
			set { SetValue(HideAnimationTypeProperty, value); }
		}

		public bool IsShowOpacityAnimated
		{
			get { return (bool)GetValue(IsShowOpacityAnimatedProperty); }
			set { SetValue(IsShowOpacityAnimatedProperty, value); }
		}

		public bool IsHideOpacityAnimated
		{
			get { return (bool)GetValue(IsHideOpacityAnimatedProperty); }
			set { SetValue(IsHideOpacityAnimatedProperty, value); }
		}

		public TimeSpan ShowDuration
		{
			get { return (TimeSpan)GetValue(ShowDurationProperty); }
			set { SetValue(ShowDurationProperty, value); }
		}

		public TimeSpan HideDuration
		{
			get { return (TimeSpan)GetValue(HideDurationProperty); }
			set { SetValue(HideDurationProperty, value); }
		}

		public TimeSpan AnimateToDuration
		{
			get { return (TimeSpan)GetValue(AnimateToDurationProperty); }
			set { SetValue(AnimateToDurationProperty, value); }
		}

		public UIElement LinkedUIElement
		{
			get { return (UIElement)GetValue(LinkedUIElementProperty); }
			set { SetValue(LinkedUIElementProperty, value); }
		}

		public bool IsAnimating
		{
			get { return (bool)GetValue(IsAnimatingProperty); }
			private set { SetValue(IsAnimatingPropertyKey, value); }
		}


		/// <summary>
		/// Default constructor.
		/// </summary>
		public AnimatedWindow()
		{
			// The storyboards target the name "AnimatedWindow" and begin with this window as the
			// containing object, so the window needs its own name scope holding that name for
			// Begin to resolve the target.
			NameScope.SetNameScope(this, new NameScope());
			this.RegisterName("AnimatedWindow", this);
		}

		//
		// Public method
		//
		public void ShowAnimated()
		{
			// An empty target skips the bounds animation, so only the opacity fade and the
			// transition run.
			AnimateIn(Rect.Empty, Rect.Empty);
		}

		public void ShowAnimated(Rect from, Rect to)
		{
			AnimateIn(from, to);
		}

		public void HideAnimated()
		{
			AnimateOut(Rect.Empty, false);
		}

		public void HideAnimated(Rect to)
		{
			AnimateOut(to, false);
		}

		public void CloseAnimated()
		{
			// Same animation as HideAnimated, but the window is closed once it has been hidden.
			AnimateOut(Rect.Empty, true);
		}

		public void CloseAnimated(Rect to)
		{
			AnimateOut(to, true);
		}

		//
		// Animated window resizing
		//
		public virtual void AnimateTo(Rect to)
		{
			// An empty target leaves nothing to animate, so no storyboard starts and IsAnimating
			// is left unchanged.
			if (to == Rect.Empty)
			{
				return;
			}

			// storyboard
			Storyboard storyboard = new Storyboard();
			storyboard.Completed += new EventHandler(OnAnimateToCompleted);

			// animation
			RectAnimation boundsAnimation = new RectAnimation();
			// Starts from the window's current WPF placement rather than Bounds, so it works even
			// when Bounds is empty.
			boundsAnimation.From = new Rect(Left, Top, this.Width, this.Height);
			boundsAnimation.To = to;
			boundsAnimation.Duration = AnimateToDuration;
			// HoldEnd keeps Bounds at the target after the clock ends, and OnAnimateToCompleted
			// then copies its size into Width and Height.
			boundsAnimation.FillBehavior = FillBehavior.HoldEnd;
			Storyboard.SetTargetName(boundsAnimation, "AnimatedWindow");
			Storyboard.SetTargetProperty(boundsAnimation, new PropertyPath(AnimatedWindow.BoundsProperty));
			storyboard.Children.Add(boundsAnimation);

			// run storyboard
			this.IsAnimating = true;
			storyboard.Begin(this);
		}

		//
		// Properties changes
		//
		private static void OnBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((AnimatedWindow)d).OnBoundsChanged(e);
		}

		private void OnBoundsChanged(DependencyPropertyChangedEventArgs e)
		{
			// Every animated frame passes through here, so each tick of a bounds animation is one
			// SetWindowPos call.
			SetBounds((Rect)e.NewValue);
		}

		//
		// Initialization
		//
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// SetBounds drops any Bounds set before the HWND existed, so they are applied here now
			// that the native window has been created.
			SetBounds(this.Bounds);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The as cast yields null if the template part is missing or has another type.
			m_TransitionPresenter = this.GetTemplateChild("PART_TransitionPresenter") as TransitionPresenter;
		}

		protected virtual void OnAnimateToCompleted(Object sender, EventArgs e)
		{
			this.IsAnimating = false;
			SyncBounds();
		}

		protected virtual void OnShowAnimationCompleted(Object sender, EventArgs e)
		{
			// window is now opened
			this.IsAnimating = false;
			SyncBounds();
		}

		protected virtual void OnHideAnimationCompleted(Object sender, EventArgs e)
		{
			IsAnimating = false;
			SyncBounds();
			// The window is hidden only after the fade and bounds animations have finished.
			Hide();

			// close window if close flag is on
			if (m_CloseOnAnimationEnd)
			{
				// Close is posted at Background priority rather than called here, so it runs after
				// this completion handler has returned.
				Dispatcher.BeginInvoke(DispatcherPriority.Background, new MethodNoParam(delegate()
				{
					Close();
				}));
			}
		}

		//
		// Animated window show and hide
		//
		// The animation is triggered when 'ShowAnimated' or 'HideAnimated' is called
		// After the animation is completed, OnShowAnimationCompleted or OnHideAnimationCompleted is called
		//
		protected virtual void AnimateIn(System.Windows.Rect from, System.Windows.Rect to)
		{
			// storyboard
			Storyboard storyboard = new Storyboard();
			storyboard.Completed += new EventHandler(OnShowAnimationCompleted);

			AnimatedWindowAnimationType animationType = this.ShowAnimationType;

			// opacity fade-in animation
			if (this.IsShowOpacityAnimated)
			{
				DoubleAnimation opacityAnimation = new DoubleAnimation();
				// Starts from fully transparent whatever the current Opacity is.
				opacityAnimation.From = 0.0;
				opacityAnimation.To = 1.0;
				opacityAnimation.Duration = this.ShowDuration;
				opacityAnimation.FillBehavior = FillBehavior.HoldEnd;
				Storyboard.SetTargetName(opacityAnimation, "AnimatedWindow");
				Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(AnimatedWindow.OpacityProperty));
				storyboard.Children.Add(opacityAnimation);
			}

			// Animate window bounds
			//
			if (to != Rect.Empty)
			{
				// Falls back first to the current Bounds and then to the WPF placement, so the
				// animation always has a start. For example, ShowAnimated(Rect.Empty, new Rect(0,
				// 0, 400, 300)) with Bounds empty starts from (Left, Top, Width, Height).
				if (from == Rect.Empty)
				{
					from = Bounds;
				}

				if (from == Rect.Empty)
				{
					from = new System.Windows.Rect(Left, Top, this.Width, this.Height);
				}

				RectAnimation boundsAnimation = new RectAnimation();
				boundsAnimation.From = from;
				boundsAnimation.To = to;
				boundsAnimation.Duration = ShowDuration;
				boundsAnimation.FillBehavior = FillBehavior.HoldEnd;
				Storyboard.SetTargetName(boundsAnimation, "AnimatedWindow");
				Storyboard.SetTargetProperty(boundsAnimation, new PropertyPath(AnimatedWindow.BoundsProperty));
				storyboard.Children.Add(boundsAnimation);
			}

			// Set default window size
			this.Bounds = from;

			// show window 
			Show();

			// animation transition
			if (this.LinkedUIElement != null)
			{
				SetupShowTransition(m_TransitionPresenter);
			}

			// Needs the template to supply PART_TransitionPresenter, because the presenter is used
			// here without a null test.
			m_TransitionPresenter.Content = this.Content;

			// run storyboard
			IsAnimating = true;
			// IsAnimating stays true until OnShowAnimationCompleted runs.
			storyboard.Begin(this);
		}

		private void AnimateOut(System.Windows.Rect to, bool bClose)
		{
			// close window at end of animation ?
			m_CloseOnAnimationEnd = bClose;

			// storyboard
			Storyboard storyboard = new Storyboard();
			storyboard.Completed += new EventHandler(OnHideAnimationCompleted);

			// Animate window bounds
			//
			if (to != Rect.Empty)
			{
				RectAnimation boundsAnimation = new RectAnimation();
				boundsAnimation.From = new Rect(Left, Top, this.Width, this.Height);
				boundsAnimation.To = to;
				boundsAnimation.Duration = HideDuration;
				boundsAnimation.FillBehavior = FillBehavior.HoldEnd;
				Storyboard.SetTargetName(boundsAnimation, "AnimatedWindow");
				Storyboard.SetTargetProperty(boundsAnimation, new PropertyPath(AnimatedWindow.BoundsProperty));
				storyboard.Children.Add(boundsAnimation);
			}

			// opacity fade-out animation
			if (IsHideOpacityAnimated)
			{
				DoubleAnimation opacityAnimation = new DoubleAnimation();
				// No From value is set, so the fade starts from whatever Opacity currently is.
				opacityAnimation.To = 0.0;
				opacityAnimation.Duration = HideDuration;
				opacityAnimation.FillBehavior = FillBehavior.HoldEnd;
				Storyboard.SetTargetName(opacityAnimation, "AnimatedWindow");
				Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(AnimatedWindow.OpacityProperty));
				storyboard.Children.Add(opacityAnimation);
			}

			// animation transition
			if (LinkedUIElement != null)
			{
				SetupHideTransition(m_TransitionPresenter);

				// cloned visual brush
				Rectangle visualBrushRectangle = new Rectangle();
				// A VisualBrush paints the current look of LinkedUIElement, so the presenter
				// changes its content to that element's appearance.
				visualBrushRectangle.Fill = new VisualBrush(LinkedUIElement);

				// set transition content
				m_TransitionPresenter.Content = visualBrushRectangle;
			}

			// There may not be any animations.
			// Don't call storyboard.Begin if there is no
			// animation to do (this causes the OnHideAnimationCompleted to never be called, which 
			// is the place where the window is closed). 
			if (storyboard.Children.Count == 0)
			{
				// With no animations, the hide and the optional close happen at once and
				// IsAnimating is never set.
				Hide();
				if (bClose)
				{
					Close();
				}
			}
			else
			{
				// run storyboard
				IsAnimating = true;
				storyboard.Begin(this);
			}
		}

		/// <summary>
		/// Does nothing when the template has no presenter; enum values without a case leave the
		/// presenter's current Transition as it is.
		/// </summary>
		protected virtual void SetupShowTransition(TransitionPresenter transitionPresenter)
		{
			if (transitionPresenter == null)
			{
				return;
			}
			// transition type
			//
			switch (this.ShowAnimationType)
			{
				default:
					break;
				
				case AnimatedWindowAnimationType.None:
					transitionPresenter.Transition = null;
					break;

				case AnimatedWindowAnimationType.Fade:
				{
					TransitionFade transitionFade = new TransitionFade();
					transitionFade.Duration = this.ShowDuration;
					transitionPresenter.Transition = transitionFade;
					break;
				}

				case AnimatedWindowAnimationType.Flip:
				{
					TransitionRotate3D transitionRotate3d = new TransitionRotate3D();
					transitionRotate3d.Direction = RotateDirection.Left;
					transitionRotate3d.Angle = 0.0;
					transitionRotate3d.Contained = true;
					// The flip runs for 90 percent of ShowDuration, for example 270 ms with the
					// 300 ms default.
					transitionRotate3d.Duration = TimeSpan.FromMilliseconds(ShowDuration.TotalMilliseconds * 0.9);
					transitionPresenter.Transition = transitionRotate3d;
					break;
				}
			 }
		}

		/// <summary>
		/// Mirrors SetupShowTransition for hiding, except that the flip runs for the full
		/// HideDuration.
		/// </summary>
		void SetupHideTransition(TransitionPresenter transitionPresenter)
		{
			if (transitionPresenter == null)
			{
				return;
			}

			// transition type
			//
			switch (this.HideAnimationType)
			{
				default:
					break;

				case AnimatedWindowAnimationType.None:
					transitionPresenter.Transition = null;
					break;

				case AnimatedWindowAnimationType.Fade:
				{
					TransitionFade transitionFade = new TransitionFade();
					transitionFade.Duration = this.HideDuration;
					transitionPresenter.Transition = transitionFade;
					break;
				}

				case AnimatedWindowAnimationType.Flip:
				{
					TransitionRotate3D transitionRotate3d = new TransitionRotate3D();
					transitionRotate3d.Direction = RotateDirection.Left;
					transitionRotate3d.Angle = 0.0;
					transitionRotate3d.Contained = true;
					transitionRotate3d.Duration = this.HideDuration;
					transitionPresenter.Transition = transitionRotate3d;
					break;
				}
			}
		}

		/// <summary>
		/// Copies the final animated size into Width and Height so WPF's own size properties match
		/// the native size set through SetWindowPos; Left and Top are not touched, and an empty
		/// Bounds leaves the size unchanged.
		/// </summary>
		void SyncBounds()
		{
			System.Windows.Rect bounds = this.Bounds;
			if (bounds.IsEmpty)
			{
				return;
			}
			this.Width = bounds.Width;
			this.Height = bounds.Height;
		}

		/// <summary>
		/// Win32 call that SetBounds uses to move and size the HWND directly instead of through
		/// WPF's Left, Top, Width and Height.
		/// </summary>
		[DllImport("user32")]
		private static extern int SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, int wFlags);

		private void SetBounds(Rect bounds)
		{
			if (bounds.IsEmpty)
			{
				return;
			}
			// Before the window has an HWND, FromVisual yields null and the call does nothing; the
			// lookup is tried again on later calls until it succeeds.
			if (m_HwndSource == null)
			{
				m_HwndSource = PresentationSource.FromVisual(this) as HwndSource;
			}
			if (m_HwndSource != null)
			{
				// Get transformation matrix
                Matrix transformToDevice = m_HwndSource.CompositionTarget.TransformToDevice;

                // Transform window position and size
                System.Windows.Point topLeft = bounds.Location;
                // Size is transformed as a point so the DPI scale applies to width and height; for
                // example, at 150 percent scaling (100, 100, 400, 300) becomes (150, 150, 600,
                // 450).
                System.Windows.Point size = new System.Windows.Point(bounds.Width, bounds.Height);
				topLeft = transformToDevice.Transform(topLeft);
				// The int casts below truncate, so 100.6 device pixels becomes 100.
				size = transformToDevice.Transform(size);
				
				// Move and resize window HWnd
				SetWindowPos(m_HwndSource.Handle, IntPtr.Zero, (int)topLeft.X, (int)topLeft.Y, (int)size.X, (int)size.Y, (SWP_NOACTIVATE | SWP_NOZORDER));
			}
		}
	}
}
