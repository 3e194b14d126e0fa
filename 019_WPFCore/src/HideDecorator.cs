/*
 * Decorator that hides and reveals its child by shrinking its own size along the chosen axes and
 * sliding the child inside its clipped bounds. Setting IsHidden animates the protected
 * AnimationProgress between 1 (shown) and 0 (hidden), optionally fading Opacity along with it.
 * Each progress change re-measures the decorator, whose measure and arrange passes scale the
 * reported size by the progress while the Calculate helpers pick how far the child is shifted for
 * each hide mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WELTETIX.WPFCore
{
    public class HideDecorator : Decorator
    {
        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register("IsHidden", typeof(Boolean), typeof(HideDecorator), new UIPropertyMetadata(false, OnIsHiddenChanged));
        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register("AnimationDuration", typeof(TimeSpan), typeof(HideDecorator), new UIPropertyMetadata(TimeSpan.FromMilliseconds(300)));
        public static readonly DependencyProperty HorizontalHideModeProperty = DependencyProperty.Register("HorizontalHideMode", typeof(HorizontalHideMode), typeof(HideDecorator), new UIPropertyMetadata(HorizontalHideMode.LeftToRight));
        public static readonly DependencyProperty VerticalHideModeProperty = DependencyProperty.Register("VerticalHideMode", typeof(VerticalHideMode), typeof(HideDecorator), new UIPropertyMetadata(VerticalHideMode.None));
        public static readonly DependencyProperty IsAnimateOpacityProperty = DependencyProperty.Register("IsAnimateOpacity", typeof(Boolean), typeof(HideDecorator), new UIPropertyMetadata(true));
        /// <summary>
        /// Affects measure, so each animation frame triggers a new layout pass; values are coerced
        /// into the range 0 to 1.
        /// </summary>
        protected static readonly DependencyProperty AnimationProgressProperty = DependencyProperty.Register("AnimationProgress", typeof(Double), typeof(HideDecorator), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null, OnCoerceAnimationProgress));

        static HideDecorator()
        {
            // Clipping is on by default so the parts of the child outside the shrunken decorator
            // are not drawn.
            UIElement.ClipToBoundsProperty.OverrideMetadata(typeof(HideDecorator), new FrameworkPropertyMetadata(true));
        }

        public Boolean IsHidden
        {
            get { return (Boolean)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        public TimeSpan AnimationDuration
        {
            get { return (TimeSpan)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public HorizontalHideMode HorizontalHideMode
        {
            get { return (HorizontalHideMode)GetValue(HorizontalHideModeProperty); }
            set { SetValue(HorizontalHideModeProperty, value); }
        }

        public VerticalHideMode VerticalHideMode
        {
            get { return (VerticalHideMode)GetValue(VerticalHideModeProperty); }
            set { SetValue(VerticalHideModeProperty, value); }
        }

        public Boolean IsAnimateOpacity
        {
            get { return (Boolean)GetValue(IsAnimateOpacityProperty); }
            set { SetValue(IsAnimateOpacityProperty, value); }
        }

        protected Double AnimationProgress
        {
            get { return (Double)GetValue(AnimationProgressProperty); }
            set { SetValue(AnimationProgressProperty, value); }
        }

        static void OnIsHiddenChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            HideDecorator hd = (HideDecorator)sender;
            hd.Animate((Boolean)e.NewValue);
        }

        static Object OnCoerceAnimationProgress(DependencyObject d, Object value)
        {
            Double val = (Double)value;
            // For example, 1.3 is coerced to 1.0 and -0.2 to 0.0.
            if (val < 0) return 0.0;
            if (val > 1) return 1.0;
            return value;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Child != null)
            {
                // The child is measured at full available size and only the size reported upward
                // is scaled: a 200 wide child at progress 0.25 with a horizontal hide mode reports
                // 50.
                Child.Measure(availableSize);

                Double t = AnimationProgress;

                Double aw = CalculateWidth(Child.DesiredSize.Width, t, HorizontalHideMode);
                Double ah = CalculateHeight(Child.DesiredSize.Height, t, VerticalHideMode);
                return new Size(aw, ah);
            }
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Child != null)
            {
                Double t = AnimationProgress;

                HorizontalHideMode hm = HorizontalHideMode;
                VerticalHideMode vm = VerticalHideMode;

                // On an axis with a hide mode the child keeps its desired size so it does not
                // reflow while shrinking; on an axis with mode None it fills the final size.
                Double width = (hm != HorizontalHideMode.None) ? Child.DesiredSize.Width : finalSize.Width;
                Double height = (vm != VerticalHideMode.None) ? Child.DesiredSize.Height : finalSize.Height;

                Double left = CalculateLeft(width, t, hm);
                Double top = CalculateTop(height, t, vm);

                Child.Arrange(new Rect(left, top, width, height));

                // The returned size is based on the child's render size after arranging, not its
                // desired size.
                width = Child.RenderSize.Width;
                height = Child.RenderSize.Height;

                Double aw = CalculateWidth(width, t, hm);
                Double ah = CalculateHeight(height, t, vm);

                return new Size(aw, ah);
            }
            return new Size();
        }

        static Double CalculateLeft(Double width, Double percent, HorizontalHideMode mode)
        {
            // RightToLeft shifts the child left so its right end stays visible: width 200 at
            // progress 0.25 gives -150, leaving the right 50 in view. CenterToEdges shifts by half
            // that, -75, keeping the middle. Other modes return 0, so the left edge stays in
            // place.
            if (mode == HorizontalHideMode.RightToLeft) return (percent - 1) * width;
            if (mode == HorizontalHideMode.CenterToEdges) return (percent - 1) * width * 0.5;
            return 0;
        }

        static Double CalculateTop(Double height, Double percent, VerticalHideMode mode)
        {
            // Same scheme vertically: BottomToTop keeps the bottom edge visible, CenterToEdges the
            // middle.
            if (mode == VerticalHideMode.BottomToTop) return (percent - 1) * height;
            if (mode == VerticalHideMode.CenterToEdges) return (percent - 1) * height * 0.5;
            return 0;
        }

        static Double CalculateWidth(Double originalWidth, Double percent, HorizontalHideMode mode)
        {
            // Mode None leaves that axis at full size whatever the progress.
            if (mode == HorizontalHideMode.None) return originalWidth;
            return originalWidth * percent;
        }

        static Double CalculateHeight(Double originalHeight, Double percent, VerticalHideMode mode)
        {
            if (mode == VerticalHideMode.None) return originalHeight;
            return originalHeight * percent;
        }

        void Animate(Boolean isHidden)
        {
            Double hp = AnimationProgress;
            // hp is the share of the full distance still to travel: hiding from progress 0.4 takes
            // 0.4 of AnimationDuration and showing from 0.4 takes 0.6, so with 300 ms that is 120
            // or 180 ms.
            if (!isHidden) hp = 1.0 - hp;

            if (IsLoaded)
            {
                DoubleAnimation a = new DoubleAnimation();
                a.To = isHidden ? (Double?)0 : (Double?)1;
                a.Duration = TimeSpan.FromMilliseconds(AnimationDuration.TotalMilliseconds * hp);
                // HoldEnd keeps the end value after the animation completes, overriding any local
                // value.
                a.FillBehavior = FillBehavior.HoldEnd;

                BeginAnimation(AnimationProgressProperty, a);
                // Opacity animates toward the same end value, 0 or 1, over the same duration,
                // starting from its current opacity.
                if (IsAnimateOpacity) BeginAnimation(OpacityProperty, a);
            }
            else
            {
                // Before the element is loaded no animation runs: removing any running animations
                // lets the directly set progress take effect at once.
                BeginAnimation(AnimationProgressProperty, null);
                BeginAnimation(OpacityProperty, null);
                AnimationProgress = isHidden ? 0 : 1;
            }
        }
    }
}
