/*
 * Base selector for a Transition between two contents; returns null by default.
 */
using System.Windows;

namespace WELTETIX.WPFCore
{
    public class TransitionSelector : DependencyObject
    {
        public virtual Transition SelectTransition(object oldContent, object newContent)
        {
            return null;
        }
    }
}
