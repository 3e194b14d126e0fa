/*
 * A slide transition that moves the topmost content from StartPoint to EndPoint while the other
 * content slides away by the reversed starting offset. Points are in units of the presenter's
 * size, so (1,0) means one full width to the right. BeginTransition builds and animates two
 * TranslateTransforms and calls EndTransition when the moving content's Y animation completes.
 * OnTransitionEnded then clears both render transforms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace WELTETIX.WPFCore
{
	public class TransitionTranslate : Transition
	{
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(TransitionTranslate),
			new UIPropertyMetadata(Duration.Automatic));
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point), typeof(TransitionTranslate),
			new UIPropertyMetadata(new Point()));
		public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register("EndPoint", typeof(Point), typeof(TransitionTranslate),
			new UIPropertyMetadata(new Point()));

		/// <summary>
		/// Defaults ClipToBounds to true for this type only.
		/// </summary>
		static TransitionTranslate()
		{
			ClipToBoundsProperty.OverrideMetadata(typeof(TransitionTranslate), new FrameworkPropertyMetadata(true));
		}

		public TransitionTranslate() { }

		public TransitionTranslate(TimeSpan duration, Point startPoint)
		{
			Duration = new Duration(duration);
			StartPoint = startPoint;
		}

		/// <summary>
		/// Factory offsets: LeftToRight starts the moving content one width to the left at (-1,0),
		/// and the other factories follow the same pattern from the right, the top and the bottom.
		/// </summary>
		public static TransitionTranslate CreateLeftToRight(TimeSpan duration)
		{
			return new TransitionTranslate(duration, new Point(-1, 0));
		}
		public static TransitionTranslate CreateRightToLeft(TimeSpan duration)
		{
			return new TransitionTranslate(duration, new Point(1, 0));
		}
		public static TransitionTranslate CreateTopToBottom(TimeSpan duration)
		{
			return new TransitionTranslate(duration, new Point(0, -1));
		}
		public static TransitionTranslate CreateBottomToTop(TimeSpan duration)
		{
			return new TransitionTranslate(duration, new Point(0, 1));
		}

		/// <summary>
        /// 動畫滑動整個內容表單
		/// </summary>
		public Duration Duration
		{
			get { return (Duration)GetValue(DurationProperty); }
			set { SetValue(DurationProperty, value); }
		}
		/// <summary>
        /// 動畫滑動起始點
		/// </summary>
		public Point StartPoint
		{
			get { return (Point)GetValue(StartPointProperty); }
			set { SetValue(StartPointProperty, value); }
		}
        /// <summary>
        /// 動畫滑動移動終止點
        /// </summary>
		public Point EndPoint
		{
			get { return (Point)GetValue(EndPointProperty); }
			set { SetValue(EndPointProperty, value); }
		}
        /// <summary>
        /// 內容切換的動畫效果
        /// </summary>
        /// <param name="transitionElement">切換動畫容器Transition</param>
        /// <param name="oldContent">前一個內容表單</param>
        /// <param name="newContent">後一個內容表單</param>
		protected internal override void BeginTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
		{
			// Offsets are scaled by the presenter's current size. Example: StartPoint (-1,0) on a
			// 400-wide presenter starts this transform at x = -400.
			TranslateTransform transformFrom = new TranslateTransform(StartPoint.X * transitionElement.ActualWidth, StartPoint.Y * transitionElement.ActualHeight);
			// IsNewContentTopmost decides which content slides in from StartPoint; the other
			// content gets the outgoing transform below.
			if (IsNewContentTopmost)
			{
				newContent.RenderTransform = transformFrom;
			}
			else
			{
				oldContent.RenderTransform = transformFrom;
			}
			
			
			// One animation object first drives X towards EndPoint.X, then is retargeted to
			// EndPoint.Y and started on Y. The completion handler is attached before the Y start,
			// and ending the transition depends on it.
			DoubleAnimation animationFrom = new DoubleAnimation(EndPoint.X * transitionElement.ActualWidth, this.Duration);
			transformFrom.BeginAnimation(TranslateTransform.XProperty, animationFrom);
			animationFrom.To = EndPoint.Y * transitionElement.ActualHeight;
			animationFrom.Completed += delegate
			{
				EndTransition(transitionElement, oldContent, newContent);
			};
			transformFrom.BeginAnimation(TranslateTransform.YProperty, animationFrom);
			
			
			
			TranslateTransform transformTo = new TranslateTransform(0, 0);
			if (IsNewContentTopmost)
			{
				oldContent.RenderTransform = transformTo;
			}
			else
			{
				newContent.RenderTransform = transformTo;
			}
			// The other content slides from 0 to the negated start offset. With StartPoint (-1,0)
			// and width 400, it moves to x = 400 while the moving content goes from -400 to
			// EndPoint, which is (0,0) by default. Both use the same Duration.
			DoubleAnimation animationTo = new DoubleAnimation(-StartPoint.X * transitionElement.ActualWidth, this.Duration);
			transformTo.BeginAnimation(TranslateTransform.XProperty, animationTo);
			animationTo.To = -StartPoint.Y * transitionElement.ActualHeight;
			transformTo.BeginAnimation(TranslateTransform.YProperty, animationTo);
		}
		
		/// <summary>
        /// 在轉換動畫結束以後清除動畫屬性
		/// </summary>
		/// <param name="transitionElement"></param>
		/// <param name="oldContent"></param>
		/// <param name="newContent"></param>
		protected override void OnTransitionEnded(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
		{
			// Removes the local transforms set in BeginTransition so neither presenter stays
			// offset after the slide.
			newContent.ClearValue(FrameworkElement.RenderTransformProperty);
			oldContent.ClearValue(FrameworkElement.RenderTransformProperty);
		}
	}
}
