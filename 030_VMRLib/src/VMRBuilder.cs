/*
 * Holds renderer build settings in plain fields exposed as properties, and owns a pointer to a
 * native proxy object. Backout tears that proxy down and clears it, and SetAspectRatioMode
 * forwards a mode to it only while the pointer is set.
 */
using System.Runtime.InteropServices;

namespace VMRLib
{
    public class CVmrBuilder
    {
        #region Variables
        /// <summary>
        /// Native proxy pointer; null means there is nothing to release or configure, which both
        /// public methods check before calling native code.
        /// </summary>
        unsafe private Vmr.CVmrProxy* m_Proxy;
        #endregion

        #region Public Properties
        public bool Deinterlacing
        {
            // The bool properties carry MarshalAs U1 so that they cross to native callers as a
            // one-byte value.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_UseDeinterlacer; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_UseDeinterlacer = value; }
        }

        public int VmrVersion
        {
            get { return m_VmrVersion; }
            set { m_VmrVersion = value; }
        }

        public bool AudioResampling
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_UseResampler; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_UseResampler = value; }
        }

        public int NumberOfStreams
        {
            get { return m_StreamCount; }
            set { m_StreamCount = value; }
        }

        public bool WindowLess
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_WindowLess; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_WindowLess = value; }
        }

        public int RenderPrefs
        {
            get { return m_RenderPrefs; }
            set { m_RenderPrefs = value; }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Returns true only when a proxy was held and has been released.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool Backout()
        {
            if (m_Proxy != null)
            {
                // Release steps run on the same pointer in this order: VmrDelete, then _uninit,
                // then delete.
                VmrExtern.VmrDelete(m_Proxy);
                Vmr.CVmrProxy* p = m_Proxy;
                if (p != null)
                {
                    VmrExtern._uninit(p);
                    VmrExtern.delete(p);
                }
                // Clearing the field makes a second Backout return false instead of releasing the
                // pointer again.
                m_Proxy = null;
                return true;
            }
            else
                return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool SetAspectRatioMode(int Mode)
        {
            // Returns the native call's result, and false when no proxy is held.
            if (m_Proxy != null)
                return VmrExtern.aspect_ratio_mode(m_Proxy, Mode);
            return false;
        }
        #endregion

        #region Variables
        private bool m_UseDeinterlacer;
        private bool m_UseResampler;
        private string m_DeinterlacerName;
        private string m_ResamplerName;
        private int m_VmrVersion;
        private int m_StreamCount;
        private bool m_WindowLess;
        private int m_RenderPrefs;
        private string m_VmrName;
        #endregion
    }
}
