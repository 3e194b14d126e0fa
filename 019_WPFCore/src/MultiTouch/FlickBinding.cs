/*
 * An InputBinding that only accepts FlickGesture instances, so MultiTouchManager's flick dispatch
 * can pair a command with a flick direction.
 */
using System;
using System.Windows.Input;

namespace WELTETIX.WPFCore.MultiTouch
{
    public class FlickBinding : InputBinding
    {
        public FlickBinding() { }

        public FlickBinding(ICommand command, FlickGesture gesture) : base(command, gesture) { }

        public override InputGesture Gesture
        {
            set
            {
                // A null value also fails this type test and throws.
                if (!(value is FlickGesture))
                    throw new ArgumentException("InputGesture must be of type FlickGesture");
                base.Gesture = value;
            }
            get { return base.Gesture as FlickGesture; }
        }
    }
}
