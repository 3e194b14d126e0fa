/*
 * Describes a flick to react to by its direction and, optionally, an action command code.
 * MultiTouchManager calls Matches while walking the InputBindings of a FlickBinding to decide
 * whether the binding's command runs.
 */
using System.Windows.Input;

namespace WELTETIX.WPFCore.MultiTouch
{
    public class FlickGesture : InputGesture
    {
        public FlickGesture()
        {

        }

        public FlickGesture(FlickDirection flickDirection)
        {
            Direction = flickDirection;
        }


        public FlickGesture(FlickDirection flickDirection, FlickActionCommandCode commandCode)
        {
            Direction = flickDirection;
            FlickActionCommandCode = commandCode;;
        }

        public FlickDirection Direction { get; set; }
        public FlickActionCommandCode FlickActionCommandCode { get; set; }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            var flickEventArgs = inputEventArgs as FlickEventArgs;
            if (flickEventArgs == null)
                return false;
            bool matches = (flickEventArgs.FlickData.Direction == Direction);
            // A command code of zero acts as a wildcard: only the direction is compared, so a
            // gesture built with just a direction matches every command code.
            if (matches && (short)FlickActionCommandCode != 0)
                matches = (flickEventArgs.FlickData.ActionCommandCode == FlickActionCommandCode);

            return matches;
        }

    }

}
