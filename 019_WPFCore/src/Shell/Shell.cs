/*
 * Declares the COM interfaces, enums, structs and P/Invoke entry points for picking folders
 * through the Windows shell and for turning shell item identifiers into names. With these
 * declarations a caller can create the shell's FileOpenDialog with new NativeFileOpenDialog(),
 * restrict it to folders with FOS flags, and read the chosen IShellItem's path. ShellFunctions
 * wraps shell32 factories so that a failing HRESULT becomes an exception, while ShellApi returns
 * raw HRESULTs that the caller must check. ShellBrowseForFolderDialog runs SHBrowseForFolderW
 * synchronously. It raises OnInitialized from its callback so a caller can preselect a folder with
 * SetSelection, then converts the returned PIDL to a file system path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

// Windows shell interop for the folder dialogs and FilePathDisplayNameConverter (shell32, shlwapi).
namespace WELTETIX.WPFCore.Shell
{
    /// <summary>
    /// Bit flags combined with |; for example FOS_PICKFOLDERS | FOS_FORCEFILESYSTEM = 0x60 asks for
    /// folders that have a file system path. SetOptions replaces the whole set, so OR these into
    /// the value from GetOptions to keep the dialog's defaults.
    /// </summary>
    [Flags]
    public enum FOS : uint
    {
        FOS_PICKFOLDERS = 0x00000020,
        FOS_FORCEFILESYSTEM = 0x00000040,
        FOS_FILEMUSTEXIST = 0x00001000,
    }

    /// <summary>
    /// Passed to IShellItem.GetDisplayName to get the item's file system path; for an item without
    /// one, such as a virtual folder, that call fails and throws.
    /// </summary>
    public enum SIGDN : uint { SIGDN_FILESYSPATH = 0x80058000 }

    /// <summary>
    /// COM calls go through vtable slots in declaration order after IUnknown, so these three
    /// methods must stay first and in this order.
    /// </summary>
    [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItem
    {
        void BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);
        void GetParent(out IShellItem ppsi);
        /// <summary>
        /// The shell allocates the returned string; LPWStr out marshaling copies it into a managed
        /// string and frees the native buffer.
        /// </summary>
        void GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
    }

    /// <summary>IFileDialog (with IModalWindow.Show first), slots up to GetResult.</summary>
    [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileDialog
    {
        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing, so a cancelled dialog comes back as
        /// a nonzero code the caller must test; 0 means a choice was made.
        /// </summary>
        [PreserveSig] int Show(IntPtr parent);
        void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);
        void SetFileTypeIndex(uint iFileType);
        void GetFileTypeIndex(out uint piFileType);
        void Advise(IntPtr pfde, out uint pdwCookie);
        void Unadvise(uint dwCookie);
        void SetOptions(FOS fos);
        void GetOptions(out FOS pfos);
        void SetDefaultFolder(IShellItem psi);
        void SetFolder(IShellItem psi);
        void GetFolder(out IShellItem ppsi);
        void GetCurrentSelection(out IShellItem ppsi);
        void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
        void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
        void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
        void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
        /// <summary>
        /// Only meaningful after Show returned 0; like every method here without PreserveSig, a
        /// failing HRESULT turns into an exception.
        /// </summary>
        void GetResult(out IShellItem ppsi);
    }

    /// <summary>
    /// Carries the FileOpenDialog CLSID; the CoClass attribute on NativeFileOpenDialog points here,
    /// so that new creates this COM object and casts it to the interface.
    /// </summary>
    [ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7"), ClassInterface(ClassInterfaceType.None)]
    public class FileOpenDialogRCW
    {
    }

    /// <summary>The shell's FileOpenDialog coclass, created with new.</summary>
    [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"), CoClass(typeof(FileOpenDialogRCW))]
    public interface NativeFileOpenDialog : IFileDialog
    {
    }

    /// <summary>
    /// Only the first three IMalloc slots are declared, which is enough to free shell-allocated
    /// memory such as PIDLs; any added member must keep the native slot order.
    /// </summary>
    [ComImport, Guid("00000002-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMalloc
    {
        [PreserveSig] IntPtr Alloc(int cb);
        [PreserveSig] IntPtr Realloc(IntPtr pv, int cb);
        [PreserveSig] void Free(IntPtr pv);
    }

    /// <summary>
    /// Every slot before GetDisplayNameOf must be present, even if never called, because a method's
    /// slot is fixed by its position here.
    /// </summary>
    [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellFolder
    {
        void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, IntPtr pchEaten, out IntPtr ppidl, IntPtr pdwAttributes);
        void EnumObjects(IntPtr hwnd, int grfFlags, out IntPtr ppenumIDList);
        void BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        void BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
        void CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
        void GetAttributesOf(uint cidl, IntPtr apidl, ref uint rgfInOut);
        void GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
        /// <summary>
        /// Fills a STRRET whose string may live in shell-allocated memory; ShellApi.StrRetToBSTR
        /// converts it and frees that memory.
        /// </summary>
        void GetDisplayNameOf(IntPtr pidl, ShellApi.SHGDN uFlags, out ShellApi.STRRET pName);
    }

    public static class ShellApi
    {
        public enum CSIDL
        {
            CSIDL_PERSONAL = 0x0005,
            CSIDL_MYMUSIC = 0x000d,
            CSIDL_MYVIDEO = 0x000e,
            CSIDL_WINDOWS = 0x0024,
            CSIDL_PROGRAM_FILES = 0x0026,
            CSIDL_MYPICTURES = 0x0027,
        }

        /// <summary>
        /// SHGDN_FORPARSING asks for the parsing name, which for file system items is the full
        /// path; SHGDN_NORMAL gives the name shown to the user.
        /// </summary>
        [Flags]
        public enum SHGDN : uint { SHGDN_NORMAL = 0, SHGDN_FORPARSING = 0x8000 }

        /// <summary>STRRET: a type and a union of a string pointer, an offset or a MAX_PATH char buffer.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct STRRET
        {
            public uint uType;
            public IntPtr pOleStr;
            /// <summary>
            /// Together with pOleStr this covers the native 260-byte cStr union member. On 32-bit
            /// that is 4 + 256 = 260 bytes; on 64-bit it is 8 + 256 = 264 with the union at offset
            /// 8, 272 bytes in all, as in the native struct.
            /// </summary>
            private fixed byte m_Rest[256];
        }

        /// <summary>
        /// Returns an HRESULT instead of throwing; on success ppidl is a PIDL the caller owns and
        /// must free, for example with Marshal.FreeCoTaskMem.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetFolderLocation(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);

        /// <summary>
        /// Returns an HRESULT; pidl is needed when the STRRET holds an offset into that PIDL rather
        /// than its own string.
        /// </summary>
        [DllImport("shlwapi.dll")]
        public static extern int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, [MarshalAs(UnmanagedType.BStr)] out string pbstr);
    }

    /// <summary>
    /// Each import here uses PreserveSig = false, so a failing HRESULT becomes an exception and a
    /// wrapper that returns has a valid out value.
    /// </summary>
    public static class ShellFunctions
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(string pszPath, IntPtr pbc, [In] ref Guid riid, out IShellItem ppv);

        [DllImport("shell32.dll", PreserveSig = false)]
        private static extern void SHGetMalloc(out IMalloc ppMalloc);

        [DllImport("shell32.dll", PreserveSig = false)]
        private static extern void SHGetDesktopFolder(out IShellFolder ppshf);

        public static IShellItem CreateItemFromParsingName(string path)
        {
            // The IID comes from the interface's Guid attribute, so the shell hands back exactly
            // the IShellItem interface declared above.
            Guid iid = typeof(IShellItem).GUID;
            IShellItem item;
            // Throws when the path cannot be parsed or does not exist; the caller never gets a
            // null item from a failed call.
            SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid, out item);
            return item;
        }

        public static IMalloc GetMalloc()
        {
            IMalloc malloc;
            SHGetMalloc(out malloc);
            return malloc;
        }

        public static IShellFolder GetDesktopFolder()
        {
            IShellFolder folder;
            SHGetDesktopFolder(out folder);
            return folder;
        }
    }

    /// <summary>The pre-Vista folder picker (SHBrowseForFolder).</summary>
    public class ShellBrowseForFolderDialog
    {
        /// <summary>
        /// BIF_RETURNONLYFSDIRS enables OK only for file system folders. BIF_NEWDIALOGSTYLE gives
        /// the resizable dialog and needs an STA thread, as a WPF UI thread is.
        /// </summary>
        [Flags]
        public enum BrowseInfoFlag : uint
        {
            BIF_RETURNONLYFSDIRS = 0x0001,
            BIF_VALIDATE = 0x0020,
            BIF_NEWDIALOGSTYLE = 0x0040,
        }

        public class InitializedEventArgs : EventArgs
        {
            /// <summary>
            /// hwnd is the browse dialog's own window, the handle SetSelection needs.
            /// </summary>
            public InitializedEventArgs(IntPtr hwnd) { this.hwnd = hwnd; }
            public readonly IntPtr hwnd;
        }

        public delegate void InitializedHandler(ShellBrowseForFolderDialog sender, InitializedEventArgs args);

        /// <summary>
        /// Signature of the native callback; the delegate placed in lpfn must stay reachable while
        /// the dialog runs.
        /// </summary>
        private delegate int BrowseCallbackProc(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

        /// <summary>
        /// Field order and types mirror the native BROWSEINFOW; CharSet.Unicode marshals lpszTitle
        /// as UTF-16, and the delegate becomes a native function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            /// <summary>
            /// Must point to a buffer of at least 260 characters that receives the selected item's
            /// display name.
            /// </summary>
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolderW(ref BROWSEINFO lpbi);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SHGetPathFromIDListW(IntPtr pidl, StringBuilder pszPath);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, string lParam);

        private const uint BFFM_INITIALIZED = 1;
        /// <summary>
        /// WM_USER (0x400) + 103 = 0x467, the Unicode set-selection message; wParam 1 says lParam
        /// is a path string rather than a PIDL.
        /// </summary>
        private const uint BFFM_SETSELECTIONW = 0x0400 + 103;

        /// <summary>
        /// Owner of the modal dialog; IntPtr.Zero leaves it unowned.
        /// </summary>
        public IntPtr hwndOwner;
        public string Title;
        public BrowseInfoFlag DetailsFlags;
        /// <summary>
        /// Set only after a PIDL comes back: the path on success, null when it has no file system
        /// path. A cancel leaves the previous value.
        /// </summary>
        public string FullName { get; private set; }
        public event InitializedHandler OnInitialized;

        public void SetSelection(IntPtr hwnd, string path)
        {
            // Acts on the running dialog's window, such as the hwnd passed to OnInitialized; null
            // or empty paths send nothing.
            if (!String.IsNullOrEmpty(path)) SendMessage(hwnd, BFFM_SETSELECTIONW, new IntPtr(1), path);
        }

        public bool? ShowDialog()
        {
            // 260 UTF-16 characters at 2 bytes each for pszDisplayName, freed in finally however
            // the method exits.
            IntPtr displayName = Marshal.AllocCoTaskMem(2 * 260);
            try
            {
                BROWSEINFO bi = new BROWSEINFO();
                bi.hwndOwner = hwndOwner;
                bi.pszDisplayName = displayName;
                bi.lpszTitle = Title;
                bi.ulFlags = (uint)DetailsFlags;
                bi.lpfn = Callback;
                // Blocks until the user closes the dialog; Callback runs on this thread in the
                // meantime.
                IntPtr pidl = SHBrowseForFolderW(ref bi);
                // Keeps the callback delegate from being collected before SHBrowseForFolderW
                // returns, since native code holds only a function pointer to it.
                GC.KeepAlive(bi.lpfn);
                // A null PIDL means the user cancelled; false is returned, never null.
                if (pidl == IntPtr.Zero) return false;
                StringBuilder path = new StringBuilder(260);
                // Fails for folders without a file system path, such as virtual shell folders.
                bool ok = SHGetPathFromIDListW(pidl, path);
                // The PIDL comes from the COM task allocator and belongs to the caller, so it is
                // freed here once converted.
                Marshal.FreeCoTaskMem(pidl);
                FullName = ok ? path.ToString() : null;
                return ok;
            }
            finally
            {
                Marshal.FreeCoTaskMem(displayName);
            }
        }

        private int Callback(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData)
        {
            // Only BFFM_INITIALIZED is acted on; 0 is returned for every message.
            if (uMsg == BFFM_INITIALIZED && OnInitialized != null) OnInitialized(this, new InitializedEventArgs(hwnd));
            return 0;
        }
    }
}
