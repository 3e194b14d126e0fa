/*
 * Maps file system paths to shell display names and back, for use as a WPF binding converter. The
 * instance Convert and ConvertBack cast the bound value to string and hand it to the static
 * methods. Those test each cached mapping in turn and rewrite only a matching leading prefix. The
 * mapping list is built lazily on first use by asking the desktop shell folder for both the
 * parsing path and the normal display name of six known folders, then kept in a static field for
 * the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Data;
using System.Globalization;

using WELTETIX.WPFCore.Shell;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// A converter that converts physical file paths into user-visible special paths, e.g.
    /// the path of "My Documents" into its display name.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class FilePathDisplayNameConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws for any bound value that is not a string or null; null passes
            // through to the static overload unchanged.
            string path = (string)value;

            return Convert(path);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string displayName = (string)value;

            return ConvertBack(displayName);
        }
        #endregion

        #region String conversions
        /// <summary>
        /// Replaces the start of the path matching a special folder such as "My Documents" or "My Videos" with its displayname.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string Convert(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            
            List<Mapping> mappings = Mappings;
            foreach (Mapping mapping in mappings)
            {
                // A match only counts at index 0, so a folder path appearing in the middle of the
                // string is ignored. Because the loop stops at the first match, the order of the
                // list decides which of two overlapping folders wins.
                int n = path.IndexOf(mapping.Path);
                if (n == 0)
                {
                    path = path.Replace(mapping.Path, mapping.DisplayName);
                    break;
                }
            }
            return path;
        }
        /// <summary>
        /// Convert back.
        /// </summary>
        /// <param name="displayName"></param>
        /// <returns></returns>
        public static string ConvertBack(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                return displayName;
            }

            List<Mapping> mappings = Mappings;
            foreach (Mapping mapping in mappings)
            {
                int n = displayName.IndexOf(mapping.DisplayName);
                if (n == 0)
                {
                    // Swaps the leading display name for the physical path and keeps the rest,
                    // e.g. a display name of length 9 followed by "\a.txt" yields Path + "\a.txt".
                    displayName = mapping.Path + displayName.Substring(mapping.DisplayName.Length);
                    break;
                }
            }
            return displayName;
        }
        private static List<Mapping> Mappings
        {
            get
            {
                // Built once and cached; later calls reuse the same list even if a folder location
                // changes while running.
                if (s_Mappings == null)
                {
                    s_Mappings = new List<Mapping>(10);
                    ShellApi.CSIDL[] clsids = new ShellApi.CSIDL[]
                    {
                        ShellApi.CSIDL.CSIDL_MYMUSIC,
                        ShellApi.CSIDL.CSIDL_MYPICTURES,
                        ShellApi.CSIDL.CSIDL_MYVIDEO,
                        ShellApi.CSIDL.CSIDL_PERSONAL,
                        ShellApi.CSIDL.CSIDL_PROGRAM_FILES,
                        ShellApi.CSIDL.CSIDL_WINDOWS,
                    };
                    IMalloc iMalloc = ShellFunctions.GetMalloc();
                    IShellFolder iShellFolder = ShellFunctions.GetDesktopFolder();
                    foreach (ShellApi.CSIDL clsid in clsids)
                    {
                        s_Mappings.Add(GetMapping(clsid, iMalloc, iShellFolder));
                    }
                    // The shell interfaces are needed only while building the list, so they are
                    // released right after.
                    Marshal.ReleaseComObject(iShellFolder);
                    Marshal.ReleaseComObject(iMalloc);
                }
                return s_Mappings;
            }
        }
        static List<Mapping> s_Mappings;

        private class Mapping
        {
            public Mapping(string path, string displayName)
            {
                Path = path;
                DisplayName = displayName;
            }

            public string Path;
            public string DisplayName;
        }

        private static Mapping GetMapping(ShellApi.CSIDL clsIdl, IMalloc iMalloc, IShellFolder iShellFolder)
        {
            // The item ID list for the folder is the key that both display-name queries below use.
            IntPtr pidl;
            ShellApi.SHGetFolderLocation(IntPtr.Zero, 
                                        (short)clsIdl,
                                        IntPtr.Zero, 0, out pidl);
            string completePath, folderPath;
            ShellApi.STRRET pName;

            // Get desired path
            iShellFolder.GetDisplayNameOf(pidl, ShellApi.SHGDN.SHGDN_FORPARSING, out pName);
            // SHGDN_FORPARSING gives the file system path; SHGDN_NORMAL below gives the name users
            // see.
            ShellApi.StrRetToBSTR(ref pName, (IntPtr)0, out completePath);

            // Get displayable path
            iShellFolder.GetDisplayNameOf(pidl, ShellApi.SHGDN.SHGDN_NORMAL, out pName);
            ShellApi.StrRetToBSTR(ref pName, (IntPtr)0, out folderPath);

            return new Mapping(completePath, folderPath);
        }


        #endregion
    }

}
