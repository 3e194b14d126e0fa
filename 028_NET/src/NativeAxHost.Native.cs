// The native half of NativeAxHost (an ATL window hosting an ActiveX control), declared in C#: the control is created
// from its ProgID and attached to a window with ATL's AtlAxAttachControl (Windows only).
using System;
using System.Runtime.InteropServices;
using WELTETIX.Misc.ActiveX.Internal;

namespace WELTETIX.Misc.ActiveX
{
    public partial class NativeAxHost
    {
        /// <summary>
        /// The struct lives in unmanaged memory so its address stays fixed for native code, and
        /// DisposeAxWindow frees it. Passing true makes GetTypeFromProgID throw for an unregistered
        /// ProgID. The IUnknown stored in Control carries its own reference, which is released on
        /// disposal.
        /// </summary>
        public unsafe NativeAxHost(string progId)
        {
            m_pAxWindow = (AxWindow*)Marshal.AllocHGlobal(sizeof(AxWindow));
            *m_pAxWindow = new AxWindow();
            Type t = Type.GetTypeFromProgID(progId, true);
            m_pAxWindow->Control = Marshal.GetIUnknownForObject(Activator.CreateInstance(t));
        }

        ~NativeAxHost()
        {
            Dispose(false);
        }

        // The hosted control object.
        public unsafe object Control
        {
            get { return m_pAxWindow == null || m_pAxWindow->Control == IntPtr.Zero ? null : Marshal.GetObjectForIUnknown(m_pAxWindow->Control); }
        }

        // The window the control is attached to (zero when detached).
        public unsafe IntPtr Handle
        {
            get { return m_pAxWindow == null ? IntPtr.Zero : m_pAxWindow->Window.m_hWnd; }
        }

        private unsafe void DisposeAxWindow()
        {
            // The field is cleared before anything is freed, so a second call returns early and
            // the getters see null rather than freed memory.
            AxWindow* p = m_pAxWindow;
            m_pAxWindow = null;
            if (p == null)
                return;
            NativeMethods.DetachControl(&p->Window);
            if (p->Control != IntPtr.Zero)
                Marshal.Release(p->Control);
            Marshal.FreeHGlobal((IntPtr)p);
        }
    }
}

namespace WELTETIX.Misc.ActiveX.Internal
{
    // Laid out as the native object: the window follows a 4-byte vtable slot (NativeAxHost reads it at offset 4).
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct AxWindow
    {
        public int Vtbl;
        public ATL.CWindow Window;
        public IntPtr Control;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HWND__
    {
        public int unused;
    }

    public static unsafe class NativeMethods
    {
        [DllImport("atl.dll")]
        private static extern int AtlAxAttachControl(IntPtr pControl, IntPtr hWnd, out IntPtr ppUnkContainer);

        public static void SubclassAndAttachControl(AxWindow* pAxWindow, HWND__* hWnd)
        {
            // Any previous container reference is released before it is overwritten, so
            // reattaching drops the old attachment.
            DetachControl(&pAxWindow->Window);
            IntPtr container;
            // A failing HRESULT throws before the fields are set, which leaves the window in the
            // detached state that DetachControl established.
            Marshal.ThrowExceptionForHR(AtlAxAttachControl(pAxWindow->Control, (IntPtr)hWnd, out container));
            pAxWindow->Window.m_hContainer = container;
            pAxWindow->Window.m_hWnd = (IntPtr)hWnd;
        }

        // Releases the ATL container that holds the control in the window; the window itself stays.
        public static void DetachControl(ATL.CWindow* pWindow)
        {
            if (pWindow->m_hContainer != IntPtr.Zero)
                Marshal.Release(pWindow->m_hContainer);
            pWindow->m_hContainer = IntPtr.Zero;
            pWindow->m_hWnd = IntPtr.Zero;
        }
    }
}

namespace ATL
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CWindow
    {
        public IntPtr m_hWnd;
        public IntPtr m_hContainer;
    }
}
