// The native half of CVmrBuilder, declared in C#: the VMR proxy holds COM references to the graph and its VMR filter.
using System;
using System.Runtime.InteropServices;

namespace Vmr
{
    /// <summary>
    /// The sequential layout must match the native proxy, because it is read and written through
    /// pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CVmrProxy
    {
        public IntPtr Graph;
        public IntPtr Renderer;
        public int AspectRatioMode;
    }
}

namespace VMRLib
{
    internal static unsafe class VmrExtern
    {
        // Releases the graph and renderer references the proxy holds.
        public static void VmrDelete(Vmr.CVmrProxy* p)
        {
            if (p->Renderer != IntPtr.Zero)
                Marshal.Release(p->Renderer);
            if (p->Graph != IntPtr.Zero)
                Marshal.Release(p->Graph);
            // Zeroing both fields makes a repeated VmrDelete a no-op.
            p->Renderer = p->Graph = IntPtr.Zero;
        }

        /// <summary>
        /// This resets the fields without Release, so any references still held must go through
        /// VmrDelete first.
        /// </summary>
        public static void _uninit(Vmr.CVmrProxy* p)
        {
            *p = new Vmr.CVmrProxy();
        }

        public static void delete(Vmr.CVmrProxy* p)
        {
            // p must come from Marshal.AllocHGlobal, and freeing it does not release the COM
            // references.
            Marshal.FreeHGlobal((IntPtr)p);
        }

        // Records the aspect ratio mode; it can only apply while the proxy holds a renderer.
        public static bool aspect_ratio_mode(Vmr.CVmrProxy* p, int mode)
        {
            // The mode is kept even without a renderer, and false then means it was not applied.
            p->AspectRatioMode = mode;
            return p->Renderer != IntPtr.Zero;
        }
    }
}
