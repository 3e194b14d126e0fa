/*
 * Maps WPF points, rectangles, visuals and window handles to the monitor that contains or is
 * nearest to them, and describes that monitor's bounds and working area in both physical pixels
 * and WPF units. The static constructor checks once whether the system reports monitors and reads
 * the screen DPI once; the factories convert coordinates with that DPI where needed, ask user32
 * for a monitor handle and pass it to the constructor, which fills the fields through
 * GetMonitorInfo. Without monitor support, a fixed sentinel handle stands for the primary monitor
 * and its size comes from GetSystemMetrics. Two instances are equal when they refer to the same
 * monitor handle.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Screen 相当クラス
    /// </summary>
    public class Screen
    {
        #region Import

        /// <summary>
        /// With MONITOR_DEFAULTTONEAREST, input lying off every monitor still yields the closest
        /// monitor's handle.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, int dwFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromRect([In] ref RECT rect, int dwFlags);

        /// <summary>
        /// Fills the MONITORINFOEX in place; its cbSize must be set before the call.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(HandleRef hmonitor,
            [In, Out] MONITORINFOEX monitorInfo);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// GetDC and ReleaseDC bracket the GetDeviceCaps calls that read the screen DPI.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern IntPtr GetDC(HandleRef hWnd);
        [DllImport("User32.dll")]
        private static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);
        [DllImport("GDI32.dll")]
        private static extern int GetDeviceCaps(HandleRef hDC, int nIndex);

        #endregion

        #region Dll 用の構造体

        // モニターのハンドルが指すモニターは、プライマリ？
        private const int PRIMARY_MONITOR = unchecked((int)0xbaadf00d);
        // モニターと交差していない場合は、
        // プライマリモニターの情報を返す。
        private const int MONITOR_DEFAULTTOPRIMARY = 0x00000001;
        // 最も近いモニターを返す。モニターと交差していない場合は、
        // 隣接するモニターの情報を返す。
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        // GetSystemMetrics 用
        private const int SM_CXSCREEN = 0;
        private const int SM_CYSCREEN = 1;
        private const int SM_CMONITORS = 80;

        // MONITORINFOEX.dwFlags 用
        private const int MONITORINFOF_PRIMARY = 0x00000001;

        // GetDeviceCaps 用
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        /// <summary>
        /// Passed by value to MonitorFromPoint, so its fields must stay in x, y order.
        /// </summary>
        public struct POINT
        {
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
            public int x;
            public int y;
        }

        /// <summary>
        /// Declared as a class so it is passed by reference, with In and Out letting user32 write
        /// the filled fields back; field order must match the Win32 layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
            /// <summary>
            /// Fixed 32-element buffer for the device name; unused slots come back as null
            /// characters, trimmed in the constructor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szDevice;
        }

        // 構造体 RECT
        public struct RECT
        {
            /// <summary>
            /// Edges, not width and height: Right and Bottom are coordinates.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #endregion

        #region コンストラクタ

        static Screen()
        {
            // SM_CMONITORS counts display monitors; a zero result sends every factory to the
            // primary-monitor fallback.
            s_MultiMonitorSupport = GetSystemMetrics(SM_CMONITORS) != 0;
            // The DPI read here is shared by every instance and not read again.
            InitDpi();
        }

        /// <summary>
        /// 座標から Screen オブジェクトを作りだす
        /// </summary>
        /// <param name="point">座標</param>
        /// <returns></returns>
        public static Screen FromPoint(Point point)
        {
            // MonitorFromPoint works in physical pixels, so the WPF point is scaled first; at 144
            // DPI, (100, 50) becomes (150, 75).
            return FromPixelPoint(ConvertToDevicePixels(point));
        }

        /// <summary>
        /// 座標から Screen オブジェクトを作りだす。
        /// point は WPF などの DPI 変換の必要がない、
        /// 物理ピクセル座標を指定する。
        /// </summary>
        /// <param name="point">座標</param>
        /// <returns></returns>
        public static Screen FromPixelPoint(Point point)
        {
            if (s_MultiMonitorSupport)
            {
                // The casts truncate toward zero, so (150.9, 75.5) is looked up as (150, 75).
                POINT pt = new POINT((int)point.X, (int)point.Y);
                return new Screen(MonitorFromPoint(pt, MONITOR_DEFAULTTONEAREST));
            }
            // The sentinel handle makes the constructor describe the primary screen.
            return new Screen(new IntPtr(PRIMARY_MONITOR));
        }

        /// <summary>
        /// 矩形から Screen オブジェクトを作りだす
        /// </summary>
        /// <param name="rect">座標と大きさを表す Rect</param>
        /// <returns></returns>
        public static Screen FromRect(Rect rect)
        {
            return FromPixelRect(ConvertToDevicePixels(rect));
        }

        /// <summary>
        /// 矩形から Screen オブジェクトを作りだす。
        /// rect は WPF などの DPI 変換の必要がない、
        /// 物理ピクセル座標を指定する。
        /// </summary>
        /// <param name="rect">座標と大きさを表す Rect</param>
        /// <returns></returns>
        public static Screen FromPixelRect(Rect rect)
        {
            if (s_MultiMonitorSupport)
            {
                // RECT takes edges, so Right and Bottom come from the Rect's far edges rather than
                // its size.
                RECT r = new RECT();
                r.Left = (int)rect.Left;
                r.Top = (int)rect.Top;
                r.Right = (int)rect.Right;
                r.Bottom = (int)rect.Bottom;
                return new Screen(MonitorFromRect(ref r, MONITOR_DEFAULTTONEAREST));
            }
            return new Screen(new IntPtr(PRIMARY_MONITOR));
        }

        /// <summary>
        /// Visual オブジェクトから Screen オブジェクトを作りだす
        /// </summary>
        /// <param name="visual">被写体の Visual オブジェクト</param>
        /// <returns></returns>
        public static Screen FromVisual(Visual visual)
        {
            // PresentationSource.FromVisual gives null for a visual not connected to a
            // presentation source, and the method then returns null instead of a Screen.
            HwndSource source = (HwndSource)PresentationSource.FromVisual(visual);
            if (source != null && source.Handle != null) return FromHandleInternal(source.Handle);
            return null;
        }

        /// <summary>
        /// ウィンドウハンドルから Screen オブジェクトを作りだす
        /// </summary>
        /// <param name="hwnd">ウィンドウハンドル</param>
        /// <returns></returns>
        public static Screen FromHandle(IntPtr hwnd)
        {
            return FromHandleInternal(hwnd);
        }

        /// <summary>
        /// Shared by FromVisual and FromHandle; a window lying on no monitor still yields the
        /// nearest one.
        /// </summary>
        internal static Screen FromHandleInternal(IntPtr hwnd)
        {
            if (s_MultiMonitorSupport)
            {
                return new Screen(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST));
            }
            return new Screen(new IntPtr(PRIMARY_MONITOR));
        }
        
        internal Screen(IntPtr monitor)
        {
            this.m_hMonitor = monitor;

            // This check keeps the sentinel handle from ever reaching GetMonitorInfo.
            if (!s_MultiMonitorSupport || m_hMonitor == (IntPtr)PRIMARY_MONITOR)
            {
                // デバイス名
                this.m_DeviceName = "DISPLAY";

                // プライマリかどうか
                this.m_IsPrimary = true;

                // 物理ピクセル
                this.m_PixelBounds = new Rect(0, 0,
                    GetSystemMetrics(SM_CXSCREEN), GetSystemMetrics(SM_CYSCREEN));

                // In this branch no reserved area is subtracted, so the working area is the whole
                // screen.
                m_PixelWorkingArea = m_PixelBounds;
            }
            else
            {
                MONITORINFOEX info = new MONITORINFOEX();
                // cbSize tells GetMonitorInfo how much of the structure it may fill.
                info.cbSize = Marshal.SizeOf(info);
                // HandleRef keeps this instance reachable for the duration of the native call.
                GetMonitorInfo(new HandleRef(this, m_hMonitor), info);

                // デバイス名
                this.m_DeviceName = new string(info.szDevice);
                // The name arrives padded with null characters to 32 slots; TrimEnd leaves only
                // the name.
                this.m_DeviceName = this.m_DeviceName.TrimEnd('\0');

                // プライマリかどうか
                this.m_IsPrimary = (info.dwFlags & MONITORINFOF_PRIMARY) != 0;

                // 物理ピクセル区画
                RECT r = info.rcMonitor;
                // Win32 gives edges; rcMonitor (1920, 0, 3840, 1080) yields Rect(1920, 0, 1920,
                // 1080).
                this.m_PixelBounds = new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);

                // 物理ピクセルの作業区画
                r = info.rcWork;
                m_PixelWorkingArea = new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
            }

            // System.Windows 座標に変換するのは同じ
            m_Bounds = ConvertFromDevicePixels(m_PixelBounds);
            // Both branches share this conversion: at 144 DPI a 1920 by 1080 pixel area becomes
            // 1280 by 720 WPF units.
            m_WorkingArea = ConvertFromDevicePixels(m_PixelWorkingArea);
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// デバイス名
        /// </summary>
        public string DeviceName
        {
            get { return m_DeviceName; }
        }

        /// <summary>
        /// プライマリかどうか
        /// </summary>
        public bool IsPrimary
        {
            get { return m_IsPrimary; }
        }

        /// <summary>
        /// WPF 単位に変換された矩形
        /// </summary>
        public Rect Bounds
        {
            get { return m_Bounds; }
        }

        /// <summary>
        /// 物理ピクセルの矩形
        /// </summary>
        public Rect PixelBounds
        {
            get { return m_PixelBounds; }
        }

        /// <summary>
        /// WPF 単位に変換された作業矩形
        /// </summary>
        public Rect WorkingArea
        {
            get { return m_WorkingArea; }
        }

        /// <summary>
        /// 物理ピクセルの作業領域
        /// </summary>
        public Rect PixelWorkingArea
        {
            get { return m_PixelWorkingArea; }
        }

        /// <summary>
        /// X 方向の DPI
        /// </summary>
        public int DpiX
        {
            get { return s_DpiX; }
        }

        /// <summary>
        /// Y 方向の DPI
        /// </summary>
        public int DpiY
        {
            get { return s_DpiY; }
        }

        #endregion

        #region Event Method

        public override bool Equals(object obj)
        {
            // Identity is the monitor handle only, so all fallback instances, which share the
            // sentinel, equal one another.
            if (obj is Screen)
            {
                Screen comp = (Screen)obj;
                if (m_hMonitor == comp.m_hMonitor)
                {
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same handle Equals compares, so equal screens share a hash code.
            return m_hMonitor.GetHashCode();
        }

		#endregion // Event Method

        #region private Method 実装

		#region DPI 関連

        /// <summary>
        /// DPI 値の初期化
        /// </summary>
        private static void InitDpi()
        {
            // A null window handle makes GetDC return the device context of the entire screen.
            HandleRef screenDC = new HandleRef(null, IntPtr.Zero);
            HandleRef s_screenHdc = new HandleRef(null, GetDC(screenDC));

            s_DpiX = GetDeviceCaps(s_screenHdc, LOGPIXELSX);
            s_DpiY = GetDeviceCaps(s_screenHdc, LOGPIXELSY);
            // Released with the same window handle passed to GetDC.
            ReleaseDC(screenDC, s_screenHdc);
        }

		/// <summary>
		/// 物理ピクセル単位の Rect を、System.Windows 単位に変換する
		/// </summary>
		/// <param name="rect">Rect</param>
		/// <returns>変換後の Rect</returns>
		private static Rect ConvertFromDevicePixels(Rect rect)
		{
			// 解像度依存を廃する
			Point leftTop = ConvertFromDevicePixels(rect.TopLeft);
			// Converting both corners scales position and size together; new Rect(Point, Point)
			// spans the two corners.
			Point rightBottom = ConvertFromDevicePixels(rect.BottomRight);
			return new Rect(leftTop, rightBottom);
		}

		/// <summary>
		/// System.Windows 単位の Rect を、物理ピクセル単位に変換する
		/// </summary>
		/// <param name="rect">Rect</param>
		/// <returns>変換後の Rect</returns>
		private static Rect ConvertToDevicePixels(Rect rect)
		{
			Point leftTop = ConvertToDevicePixels(rect.TopLeft);
			Point rightBottom = ConvertToDevicePixels(rect.BottomRight);
			return new Rect(leftTop, rightBottom);
		}

		/// <summary>
		/// 物理ピクセル位置の情報の座標を、System.Windows 単位に変換する
		/// </summary>
		/// <param name="point">物理ピクセル位置の情報の座標</param>
		/// <returns>System.Windows 位置に合わせた座標</returns>
		private static Point ConvertFromDevicePixels(Point point)
		{
            // 物理ピクセルから論理単位に変換
            point.X = point.X * 96.0 / s_DpiX;
			// Pixels to units: at 144 DPI, x = 1920 gives 1920 * 96 / 144 = 1280; at 96 DPI values
			// pass through unchanged.
			point.Y = point.Y * 96.0 / s_DpiY;
			return point;
		}

		/// <summary>
		/// System.Windows 位置情報の座標を物理ピクセル単位に変換する
		/// </summary>
		/// <param name="point">System.Windows 位置の情報の座標</param>
		/// <returns>物理ピクセル位置に合わせた座標</returns>
		private static Point ConvertToDevicePixels(Point point)
		{
            // 論理単位から物理ピクセルに変換
            point.X = point.X * s_DpiX / 96.0;
            // Inverse of the conversion above: at 144 DPI, 1280 units give 1920 pixels.
            point.Y = point.Y * s_DpiY / 96.0;
			return point;
		}
		#endregion // DPI 関連
        #endregion // private Method 実装

        /// <summary>
        /// Set by the static constructor before any instance exists and not changed afterwards.
        /// </summary>
        private static bool s_MultiMonitorSupport;
        private static int s_DpiX, s_DpiY;

        /// <summary>
        /// The only value Equals and GetHashCode use.
        /// </summary>
        private IntPtr m_hMonitor;
        private string m_DeviceName;
        private bool m_IsPrimary;
        /// <summary>
        /// Rect.Empty is only a starting value; both constructor branches overwrite all four
        /// rectangles.
        /// </summary>
        private Rect m_WorkingArea = Rect.Empty;
        private Rect m_PixelWorkingArea = Rect.Empty;
        private Rect m_Bounds = Rect.Empty;
        private Rect m_PixelBounds = Rect.Empty;
    }
}
