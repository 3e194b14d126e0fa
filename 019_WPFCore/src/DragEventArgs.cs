/*
 * Mutable event data that a handler fills in to decide whether a mouse button press may start a
 * drag; it wraps the originating MouseButtonEventArgs and exposes flags for the handler to set.
 */
using System;
using System.Windows.Input;

namespace WELTETIX.WPFCore
{
    public class CanDragEventArgs : EventArgs
    {
        private MouseButtonEventArgs _MouseButtonEventArgs;
        private object _RelatedSource;
        private Boolean _CanDrag;
        private Boolean _Handled;
        private Boolean _WantNoDragEvent;

        /// <summary>
        /// Only the mouse arguments are set here; RelatedSource starts null and CanDrag, Handled
        /// and WantNoDragEvent start false until a handler changes them.
        /// </summary>
        public CanDragEventArgs(MouseButtonEventArgs mouseButtonEventArgs)
        {
            _MouseButtonEventArgs = mouseButtonEventArgs;
        }

        public MouseButtonEventArgs MouseButtonEventArgs
        {
            get { return _MouseButtonEventArgs; }
            set { _MouseButtonEventArgs = value; }
        }
        public object RelatedSource
        {
            get { return _RelatedSource; }
            set { _RelatedSource = value; }
        }

        public bool CanDrag
        {
            get { return _CanDrag; }
            set { _CanDrag = value; }
        }
        public bool Handled
        {
            get { return _Handled; }
            set { _Handled = value; }
        }
        public bool WantNoDragEvent
        {
            get { return _WantNoDragEvent; }
            set { _WantNoDragEvent = value; }
        }
    }
}
