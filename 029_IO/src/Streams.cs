using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace WELTETIX.Misc.IO
{
    /// <summary>BinaryReader that leaves its stream open when disposed ("no close").</summary>
    public class BinaryReaderNC : BinaryReader
    {
        /// <summary>
        /// Passing true for leaveOpen lets the reader be disposed while the caller keeps using the
        /// stream. Strings are read as UTF-8.
        /// </summary>
        public BinaryReaderNC(Stream stream) : base(stream, Encoding.UTF8, true) { }
    }

    /// <summary>BinaryWriter that leaves its stream open when disposed ("no close").</summary>
    public class BinaryWriterNC : BinaryWriter
    {
        /// <summary>
        /// This follows the same rule as the reader: disposing the writer flushes it but leaves the
        /// stream open.
        /// </summary>
        public BinaryWriterNC(Stream stream) : base(stream, Encoding.UTF8, true) { }
    }

    public static class StreamHelper
    {
        /// <summary>Copies count bytes from the current position of source to destination.</summary>
        public static void Copy(Stream source, Stream destination, long count)
        {
            // 81920 bytes matches the default of Stream.CopyTo and stays below the 85000-byte
            // large object heap threshold.
            byte[] buffer = new byte[81920];
            // A count of zero or less copies nothing.
            while (count > 0)
            {
                int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                // If the source ends before count bytes, this throws, and bytes already written to
                // destination stay written.
                if (read <= 0) throw new EndOfStreamException();
                destination.Write(buffer, 0, read);
                count -= read;
            }
        }

        /// <summary>FOURCC of four characters, first character in the lowest byte.</summary>
        public static int MakeFCC(string fcc)
        {
            // "abcd" gives 0x64636261. The string needs at least four characters, and each should
            // fit in one byte, because a wider character spills into the neighbouring byte.
            return fcc[0] | (fcc[1] << 8) | (fcc[2] << 16) | (fcc[3] << 24);
        }
    }

    /// <summary>
    /// Field order and sizes must match the Win32 SHFILEINFO. 260 and 80 are its fixed character
    /// buffers, and CharSet.Auto selects the Unicode layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
    }

    /// <summary>
    /// This mirrors the Win32 SHFILEOPSTRUCT. pFrom and pTo must each end with an extra '\0' inside
    /// the string, so the native side sees a double null terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class SHFILEOPSTRUCT
    {
        public IntPtr hwnd;
        public uint wFunc;
        public string pFrom;
        public string pTo;
        /// <summary>
        /// ushort matches the native 16-bit flags field, and widening it would shift every later
        /// field.
        /// </summary>
        public ushort fFlags;
        public bool fAnyOperationsAborted;
        public IntPtr hNameMappings;
        public string lpszProgressTitle;
    }
}
