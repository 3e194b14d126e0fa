/*
 * Animates content changes. TransitionPresenter keeps two ContentPresenters in a Grid, swaps their
 * roles on each Content change and hands both to the chosen Transition. A Transition animates them
 * as it likes and reports back through EndTransition, which runs its OnTransitionEnded cleanup and
 * then lets the presenter drop the old content. Only one transition is active at a time: a new
 * content change finishes the running one at once before starting. TransitionRotate3D scales the
 * old content to nothing and then the new content up to full size along one axis.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WELTETIX.WPFCore
{
    /// <summary>Animates the change from the old to the new content of a TransitionPresenter. The base class switches at once.</summary>
    public class Transition : DependencyObject
    {
        /// <summary>
        /// Applied to the presenter's inner Grid while the transition runs, and reset to false when
        /// it completes.
        /// </summary>
        public static readonly DependencyProperty ClipToBoundsProperty =
            DependencyProperty.Register("ClipToBounds", typeof(bool), typeof(Transition), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Sets the z-order in the Grid: true adds the new content last, so it draws over the old.
        /// </summary>
        public static readonly DependencyProperty IsNewContentTopmostProperty =
            DependencyProperty.Register("IsNewContentTopmost", typeof(bool), typeof(Transition), new FrameworkPropertyMetadata(true));

        public bool ClipToBounds
        {
            get { return (bool)GetValue(ClipToBoundsProperty); }
            set { SetValue(ClipToBoundsProperty, value); }
        }

        public bool IsNewContentTopmost
        {
            get { return (bool)GetValue(IsNewContentTopmostProperty); }
            set { SetValue(IsNewContentTopmostProperty, value); }
        }

        /// <summary>
        /// The default ends at once, so a plain Transition behaves like a cut that still goes
        /// through the presenter's completion path.
        /// </summary>
        protected internal virtual void BeginTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            EndTransition(transitionElement, oldContent, newContent);
        }

        /// <summary>Called by a transition when its animation is over; hands back to the presenter.</summary>
        protected void EndTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            // Cleanup runs before the presenter removes the old content, so overrides still see
            // both presenters in the Grid.
            OnTransitionEnded(transitionElement, oldContent, newContent);
            transitionElement.OnTransitionCompleted(this);
        }

        /// <summary>
        /// Hook for undoing what BeginTransition set on the presenters, such as render transforms.
        /// </summary>
        protected virtual void OnTransitionEnded(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
        }
    }

    /// <summary>Shows its Content; when the content changes, the old and the new content are shown together while the Transition runs.</summary>
    [System.Windows.Markup.ContentProperty("Content")]
    public class TransitionPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(TransitionPresenter), new UIPropertyMetadata(null, OnContentChanged));
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionPresenter), new UIPropertyMetadata(null));
        public static readonly DependencyProperty TransitionSelectorProperty =
            DependencyProperty.Register("TransitionSelector", typeof(TransitionSelector), typeof(TransitionPresenter), new UIPropertyMetadata(null));

        /// <summary>
        /// The single visual and logical child; both ContentPresenters live inside it.
        /// </summary>
        private readonly Grid m_Children = new Grid();
        private ContentPresenter m_Current = new ContentPresenter();
        /// <summary>
        /// m_Current shows Content; m_Previous holds the outgoing content only while a transition
        /// runs, and otherwise it is empty and out of the Grid.
        /// </summary>
        private ContentPresenter m_Previous = new ContentPresenter();
        /// <summary>
        /// The running transition or null; only its own completion is accepted.
        /// </summary>
        private Transition m_ActiveTransition;

        public TransitionPresenter()
        {
            m_Children.Children.Add(m_Current);
            AddVisualChild(m_Children);
            AddLogicalChild(m_Children);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        public TransitionSelector TransitionSelector
        {
            get { return (TransitionSelector)GetValue(TransitionSelectorProperty); }
            set { SetValue(TransitionSelectorProperty, value); }
        }

        public bool IsTransitioning { get { return m_ActiveTransition != null; } }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TransitionPresenter)d).BeginTransition(e.OldValue, e.NewValue);
        }

        private void BeginTransition(object oldContent, object newContent)
        {
            // A running transition is completed first, which takes the old presenter out of the
            // Grid and empties it before it is reused below.
            if (m_ActiveTransition != null) OnTransitionCompleted(m_ActiveTransition);
            // A selector's choice wins; when it returns null or there is no selector, the
            // Transition property is used.
            Transition transition = TransitionSelector != null ? TransitionSelector.SelectTransition(oldContent, newContent) : null;
            if (transition == null) transition = Transition;

            // The presenters trade roles instead of being recreated: the empty one takes the new
            // content, and the one holding the old content becomes m_Previous.
            ContentPresenter swap = m_Previous;
            m_Previous = m_Current;
            m_Current = swap;
            m_Current.Content = newContent;

            // No animation runs when there is no transition, the element is not loaded yet, or
            // either side is null; the new content simply replaces the old.
            if (transition == null || !IsLoaded || oldContent == null || newContent == null)
            {
                m_Previous.Content = null;
                m_Children.Children.Clear();
                m_Children.Children.Add(m_Current);
                return;
            }
            m_Children.Children.Clear();
            if (transition.IsNewContentTopmost)
            {
                m_Children.Children.Add(m_Previous);
                m_Children.Children.Add(m_Current);
            }
            else
            {
                m_Children.Children.Add(m_Current);
                m_Children.Children.Add(m_Previous);
            }
            m_Children.ClipToBounds = transition.ClipToBounds;
            m_ActiveTransition = transition;
            // The transition must eventually call EndTransition, or the old content stays in the
            // Grid and IsTransitioning stays true.
            transition.BeginTransition(this, m_Previous, m_Current);
        }

        internal void OnTransitionCompleted(Transition transition)
        {
            // A completion from a transition that has been superseded is ignored.
            if (transition != m_ActiveTransition) return;
            m_ActiveTransition = null;
            m_Children.Children.Remove(m_Previous);
            m_Previous.Content = null;
            m_Children.ClipToBounds = false;
        }

        /// <summary>
        /// There is always one visual child, the Grid; GetVisualChild rejects any other index.
        /// </summary>
        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0) throw new ArgumentOutOfRangeException("index");
            return m_Children;
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { yield return m_Children; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The Grid sizes to the larger of the two presenters while both are shown.
            m_Children.Measure(availableSize);
            return m_Children.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The Grid takes the whole final size, so old and new content overlap in the same
            // rectangle.
            m_Children.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }

    public enum RotateDirection { Up, Down, Left, Right }

    /// <summary>Turns the old content away about the middle axis and the new content in, like a card flipped in the given direction.</summary>
    public class TransitionRotate3D : Transition
    {
        static TransitionRotate3D()
        {
            // Clipping defaults to true for this transition, unlike the base class.
            ClipToBoundsProperty.OverrideMetadata(typeof(TransitionRotate3D), new FrameworkPropertyMetadata(true));
        }

        public TransitionRotate3D()
        {
            // Defaults are 500 ms in all and turning left; Angle and Contained start at 0 and
            // false.
            Duration = TimeSpan.FromMilliseconds(500);
            Direction = RotateDirection.Left;
        }

        public Duration Duration { get; set; }
        public RotateDirection Direction { get; set; }
        /// <summary>Start angle of the new content (0 = edge on).</summary>
        public double Angle { get; set; }
        /// <summary>Keep the turning content inside the presenter's bounds.</summary>
        public bool Contained { get; set; }

        protected internal override void BeginTransition(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            // Sets the presenter element's own clipping, separate from ClipToBounds, which clips
            // the inner Grid; nothing here resets it when the transition ends.
            transitionElement.ClipToBounds = Contained;
            // Left and Right scale along X, Up and Down along Y; the two directions on one axis
            // animate the same way.
            bool horizontal = Direction == RotateDirection.Left || Direction == RotateDirection.Right;
            // Each phase takes half the duration. A Duration without a TimeSpan, such as
            // Automatic, falls back to 500 ms, that is 250 ms per half.
            TimeSpan half = TimeSpan.FromTicks((Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromMilliseconds(500)).Ticks / 2);
            // The new content starts at |sin(Angle)| of its size on the turning axis: 0 degrees
            // gives 0 (edge on, invisible), 30 gives 0.5 and 90 gives 1.
            double start = Math.Abs(Math.Sin(Angle * Math.PI / 180.0));

            var outScale = new ScaleTransform(1, 1);
            var inScale = new ScaleTransform(horizontal ? start : 1, horizontal ? 1 : start);
            // Scaling about the centre makes content shrink toward its middle axis rather than
            // toward an edge.
            oldContent.RenderTransformOrigin = newContent.RenderTransformOrigin = new Point(0.5, 0.5);
            oldContent.RenderTransform = outScale;
            newContent.RenderTransform = inScale;
            DependencyProperty axis = horizontal ? ScaleTransform.ScaleXProperty : ScaleTransform.ScaleYProperty;

            // Animates the old content from its current scale to 0 over the first half.
            var turnOut = new DoubleAnimation(0.0, new Duration(half));
            // Begins at the halfway point; until then the new content rests at the start scale,
            // then it grows to 1.
            var turnIn = new DoubleAnimation(1.0, new Duration(half)) { BeginTime = half };
            // The ending hangs on the later of the two animations, so both phases have finished.
            turnIn.Completed += delegate { EndTransition(transitionElement, oldContent, newContent); };
            outScale.BeginAnimation(axis, turnOut);
            inScale.BeginAnimation(axis, turnIn);
        }

        protected override void OnTransitionEnded(TransitionPresenter transitionElement, ContentPresenter oldContent, ContentPresenter newContent)
        {
            // Removing the transforms also drops their held animation values, so the presenters
            // are unscaled when reused for the next content change.
            oldContent.ClearValue(UIElement.RenderTransformProperty);
            newContent.ClearValue(UIElement.RenderTransformProperty);
        }
    }
}
