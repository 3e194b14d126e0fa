/*
 * Fades the outgoing content to transparent over the configured Duration, then ends the transition
 * once the animation finishes. The static constructor registers Duration and overrides the
 * IsNewContentTopmost default to false for this type. BeginTransition starts the fade, whose
 * Completed handler calls EndTransition, and OnTransitionEnded then removes the opacity animation.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace WELTETIX.WPFCore {
    public class TransitionFade : Transition {
        static TransitionFade() {
            // Registered here because DurationProperty is a static readonly field assigned in the
            // static constructor. A DoubleAnimation whose duration is Automatic runs for one
            // second.
            DurationProperty = DependencyProperty.Register("Duration", typeof(Duration), typeof(TransitionFade),
                new UIPropertyMetadata(Duration.Automatic));

            IsNewContentTopmostProperty.OverrideMetadata(typeof(TransitionFade),
                new FrameworkPropertyMetadata(false));
        }

        public TransitionFade() { }

        /// <summary>
        /// For example, TimeSpan.FromMilliseconds(300) gives a 300 ms fade.
        /// </summary>
        public TransitionFade(System.TimeSpan duration) {
            Duration = new Duration(duration);
        }

        #region Duration Property

        public Duration Duration {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Duration"/> dependency property.
        /// </summary>
        public readonly static DependencyProperty DurationProperty;

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Only the target value 0.0 is given, so the fade starts from the old content's current
        /// opacity. Content at 0.5 fades from 0.5 to 0.
        /// </summary>
        protected internal
        override void BeginTransition(TransitionPresenter transitionElement,
            System.Windows.Controls.ContentPresenter oldContent,
            System.Windows.Controls.ContentPresenter newContent) {
            // get our fading-out animation
            DoubleAnimation fadeOut =
                new DoubleAnimation(0.0, Duration);

            // set up a handler to wrap up the transition once it completes
            fadeOut.Completed += delegate {
                // The transition ends only through this handler, so an animation that never
                // completes leaves it unfinished.
                EndTransition(transitionElement, oldContent, newContent);
            };

            // use the fading-out animation
            oldContent.BeginAnimation(UIElement.OpacityProperty,
                fadeOut);
        }

        /// <summary>
        /// Once the animation completes it holds opacity at 0 by default. Clearing it restores the
        /// base opacity, so a reused presenter does not stay invisible.
        /// </summary>
        protected override void OnTransitionEnded(TransitionPresenter transitionElement,
            System.Windows.Controls.ContentPresenter oldContent,
            System.Windows.Controls.ContentPresenter newContent) {
            // be sure to remove our animation for opacity
            oldContent.BeginAnimation(UIElement.OpacityProperty, null);
        }

        #endregion
    }
}
