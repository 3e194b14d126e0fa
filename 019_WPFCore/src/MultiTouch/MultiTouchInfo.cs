using System.Runtime.InteropServices;

namespace WELTETIX.WPFCore.MultiTouch
{
    /// <summary>
    /// Nothing here is cached; every property reflects the system state at the time of the call.
    /// </summary>
    static public class MultiTouchInfo
    {
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int GetSystemMetrics(int nIndex);
        private const int SM_TABLETPC = 86;
        private const int SM_DIGITIZER = 94;
        private const int SM_MAXIMUMTOUCHES = 95;

        /// <summary>
        /// True if the app is running on a PC operating 
        /// in Tablet mode, otherwise returns false. 
        /// </summary>
        static public bool IsTabletPC
        {
            get
            {
                int result = GetSystemMetrics(SM_TABLETPC); // 0 if not IsTablet PC
                // Any nonzero result counts as a tablet.
                return 0 != result;
            }
        }

        static public class DigitizerCapabilities
        {
            // true if the touch input hardware is part of the tablet 
            // hardware, otherwise false
            static public bool IsIntegratedTouch
            {
                get
                {
                    return (0 != (Status & DigitizerStatus.StackReady));
                }
            }

            // true if the hardware support external touch input 
            // hardware, otherwise false
            static public bool IsExternalTouch
            {
                get
                {
                    return (0 != (Status & DigitizerStatus.TipSwitch));
                }
            }

            // returns true if the hardware supports an integrated pen, 
            // otherwise returns false
            static public bool IsIntegratedPen
            {
                get
                {
                    return (0 != (Status & DigitizerStatus.InRange));
                }
            }

            // returns true if the hardware supports an external pen, 
            // otherwise returns false
            static public bool IsExternalPen
            {
                get
                {
                    return (0 != (Status & DigitizerStatus.DataValid));
                }
            }

            // returns true if the current Windows version and 
            // hardware support some form of multi-touch API
            static public bool IsMultiTouchReady
            {
                get
                {
                    // True when either flag is set; both are not required.
                    return (0 != (Status & (DigitizerStatus.
                             MultiTouch | DigitizerStatus.Ready)));
                }
            }

            // returns maximum number of points supported by the hardware
            static public int MaximumTouches
            {
                get
                {
                    // Returned as reported by the system, with no mapping or caching.
                    return GetSystemMetrics(SM_MAXIMUMTOUCHES);
                }
            }

            // returns true if the hardware supports multiple simultaneous inputs,
            // otherwise returns false
            static public bool IsMultiInput
            {
                get
                {
                    return (0 != (Status & DigitizerStatus.MultiInput));
                }
            }

            // returns the digitizer setup status code
            static public DigitizerStatus Status
            {
                get
                {
                    int status = GetSystemMetrics(SM_DIGITIZER);
                    // GetSystemMetrics returns an int, and only its low 8 bits are kept before the
                    // cast to DigitizerStatus. Each read makes a fresh system call, so every flag
                    // property below queries the system again.
                    return (DigitizerStatus)((byte)status);
                }
            }
            // returns true if the digitizer is ready for use, 
            // otherwise returns false
            static public bool IsReady
            {
                get
                {
                    return (0 != (Status & DigitizerStatus.Ready));
                }
            }
        }

    }
}
