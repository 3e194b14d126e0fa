/*
 * Popup that shows a drag visual floating on screen during a drag. The constructor takes the
 * visual, its opacity and an anchor position from DraggingEventArgs; Attach and Detach open and
 * close the popup, and the TopLeft setter moves the popup's native window relative to that anchor.
 * When opened, the window is made transparent to mouse input so it does not cover what lies under
 * the cursor.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace WELTETIX.WPFCore
{
    class DragFeedback : Popup
    {
        const int GWL_EXSTYLE = -20;
        const int WS_EX_TRANSPARENT = 32;
        const int WS_EX_LAYERED = 0x80000;

        const int SWP_NOSIZE = 0x0001;
        const int SWP_NOMOVE = 0x0002;
        const int SWP_NOZORDER = 0x0004;
        const int SWP_NOACTIVATE = 0x0010;

        private Point    _StartOffset;

        [DllImport("USER32.DLL")]
        private static extern int GetWindowLong(IntPtr hwnd, int nIndex);

        [DllImport("USER32.DLL")]
        private static extern int SetWindowLong(IntPtr hwnd, int nIndex, int nFlags);

        [DllImport("user32")]
        private static extern int SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, int flags);

        public DragFeedback(DraggingEventArgs args)
        {
            // Popup animations such as Fade only run when AllowsTransparency is true.
            AllowsTransparency = true;
            PopupAnimation = PopupAnimation.Fade;
            Placement = System.Windows.Controls.Primitives.PlacementMode.Absolute;

            // Screen position of the drag start point; it stays the anchor if no visible placement
            // target is found.
            _StartOffset = args.UIElement.PointToScreen(args.StartPoint);

            if (args.DragFeedbackPlacementTarget != null)
            {
                PlacementTarget = args.DragFeedbackPlacementTarget;
            }
            else
            {
                PlacementTarget = args.OriginalSource as UIElement;   
            }
            
            if (PlacementTarget != null && PlacementTarget.IsVisible)
            {
                // Subtracting the start point's position inside the target gives the target's
                // top-left on screen: a start at screen (300,200) lying at (20,10) inside the
                // target gives an anchor of (280,190).
                Point pp = PlacementTarget.PointFromScreen(_StartOffset);
                _StartOffset.Offset(-pp.X, -pp.Y);
            }

            if (args.DragFeedback != null)
            {
                args.DragFeedback.Opacity = args.DragFeedbackOpacity;
                Child = args.DragFeedback;
            }
        }

        public void Attach()
        {
            IsOpen = true;
        }

        public void Detach()
        {
            IsOpen = false;
        }

        public Point TopLeft
        {
            set
            {
                // The value is an offset from the anchor: with anchor (280,190), TopLeft (5,5)
                // puts the window at (285,195).
                SetPosition(new Point(value.X + _StartOffset.X, value.Y + _StartOffset.Y));
            }
        }

        public void SetPosition(Point pos)
        {
            IntPtr hwnd = IntPtr.Zero;
            HwndSource source = PresentationSource.FromVisual(Child) as HwndSource;
            if (source != null)
            {
                hwnd = source.Handle;
            }
            // Before the popup is open the child has no HwndSource, so the move is skipped.
            if (hwnd != IntPtr.Zero)
            {
                // The size is kept and the window is not activated, so keyboard focus stays where
                // it was.
                SetWindowPos(hwnd, IntPtr.Zero, (int)pos.X, (int)pos.Y, 0, 0, SWP_NOACTIVATE | SWP_NOSIZE);
            }
        }


        protected override void OnOpened(EventArgs e)
        {
            HwndSource source = Child != null ? PresentationSource.FromVisual(Child) as HwndSource : null;
            if (source == null)
            {
                return;
            }
            IntPtr hwnd = source.Handle;
            int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            // WS_EX_TRANSPARENT together with WS_EX_LAYERED lets mouse hit tests pass through the
            // popup to the windows beneath it.
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT | WS_EX_LAYERED);
        }
    }
}
