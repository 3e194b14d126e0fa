/*
 * Hosts a plain Win32 child window inside WPF for a video renderer to draw into. BuildWindowCore
 * creates a visible "Static" child of the parent handle, with clipping styles, and
 * DestroyWindowCore destroys it and clears the handle. WndProc delegates painting to the renderer
 * and suppresses background erasing, so the system fill does not draw over the video.
 * SetVideoRenderer can be called at any time, and until it is, paint messages are only validated.
 */
using System;
using System.Windows.Interop;
using WELTETIX.Misc.Media;
using WELTETIX.Misc.Windows;
using WELTETIX.QUASL;

namespace WELTETIX.WPFCoreMedia
{
    public class WPFVideoHost : HwndHost
    {
        public void SetVideoRenderer(IVideoRenderer videoRenderer)
        {
            m_VideoRenderer = videoRenderer;
        }

        protected override System.Runtime.InteropServices.HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            // It is created with zero size because HwndHost positions and sizes the child from WPF
            // layout.
            m_hWnd = User32.CreateWindowEx(0, "Static", null, (uint)(User32.WindowStyles.WS_CHILD | User32.WindowStyles.WS_VISIBLE | User32.WindowStyles.WS_CLIPCHILDREN | User32.WindowStyles.WS_CLIPSIBLINGS), 0, 0, 0, 0, hwndParent.Handle, 0, new IntPtr(0), null);

            return new System.Runtime.InteropServices.HandleRef(this, m_hWnd);
        }

        protected override void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            if (m_hWnd != IntPtr.Zero)
            {
                User32.DestroyWindow(m_hWnd);
		        m_hWnd = IntPtr.Zero;	
            }
        }

        protected override IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch(msg)
            {
                // BeginPaint and EndPaint are always paired, so the update region is validated
                // even without a renderer and the paint message does not repeat.
                case 0x000f: // WM_PAINT
		            {
		                User32.PAINTSTRUCT ps = new User32.PAINTSTRUCT();
		                User32.BeginPaint(m_hWnd, ref ps);
		                if(m_VideoRenderer != null)
		                    m_VideoRenderer.RepaintVideo(m_hWnd, ps.hdc);
                        User32.EndPaint(m_hWnd, ref ps);
                        return new System.IntPtr(1);
		            }
                // Returning nonzero reports the background as erased, so nothing paints over the
                // renderer's output.
                case 0x0014: // WM_ERASEBKGND
                    return new System.IntPtr(1);
            }
            return base.WndProc(hWnd, msg, wParam, lParam, ref handled);
        }   
        
        private IVideoRenderer m_VideoRenderer = null;
        private IntPtr m_hWnd = System.IntPtr.Zero;
 
    }
}
