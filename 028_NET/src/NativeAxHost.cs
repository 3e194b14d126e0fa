/*
 * Holds a pointer to a native AxWindow and hooks a hosted control to or off a window through
 * NativeMethods; Attach with a zero handle detaches just as Detach does, and both Dispose paths
 * end up calling DisposeAxWindow.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WELTETIX.Misc.ActiveX.Internal;

namespace WELTETIX.Misc.ActiveX {
	public partial class NativeAxHost : IDisposable {

		private unsafe Internal.AxWindow* m_pAxWindow;

		private void ReleaseHost() {
			DisposeAxWindow();
		}

		public unsafe void Attach(IntPtr hWnd) {
			// While no native window is held, Attach and Detach do nothing.
			if (this.m_pAxWindow != null) {
				HWND__* h = (HWND__*)hWnd;
				if (h != null) {
					NativeMethods.SubclassAndAttachControl(this.m_pAxWindow, h);
				} else {
					// Both detach paths pass the same address, four bytes past the AxWindow
					// pointer.
					ATL.CWindow* pWindow = (ATL.CWindow*)((IntPtr)this.m_pAxWindow + 4);
					NativeMethods.DetachControl(pWindow);
				}
			}
		}

		public unsafe void Detach() {
			if (this.m_pAxWindow != null) {
				ATL.CWindow* pWindow = (ATL.CWindow*)((IntPtr)this.m_pAxWindow + 4);
				NativeMethods.DetachControl(pWindow);
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				ReleaseHost();
			} else {
				DisposeAxWindow();
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	}

}
