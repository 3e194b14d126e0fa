/*
 * Shares one serialized object through a named Win32 file mapping backed by the paging file. The
 * mapping holds a 4-byte length prefix followed by a data area of the requested size. Write
 * serializes with BinaryFormatter, stores the length, then copies the bytes. Read reads the
 * prefix, returns null for zero, and otherwise deserializes that many bytes. Dispose unmaps the
 * view and closes the mapping handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using WELTETIX.QUASL;
using WELTETIX.Misc.Windows;
using WELTETIX.Misc.IO;

namespace WELTETIX.TV.PvrManager
{
   internal class SharedMemBlock : IDisposable
   {
      [StructLayout(LayoutKind.Sequential)]
      public class SECURITY_ATTRIBUTES
      {
         uint nLength;
         IntPtr lpSecurityDescriptor;

         [MarshalAs(UnmanagedType.Bool)]
         bool bInheritHandle;
      }

      const uint PAGE_READWRITE = 0x04;
      const uint FILE_MAP_WRITE = 0x02;
      const uint FILE_MAP_READ = 0x04;

      [DllImport("Kernel32.dll", SetLastError = true)]
      static extern uint CreateFileMapping(
         uint hFile, // handle to file
         SECURITY_ATTRIBUTES lpAttributes, // security
         uint flProtect, // protection
         uint dwMaximumSizeHigh, // high-order 32 bits of object size
         uint dwMaximumSizeLow, // low-order 32 bits of object size
         string lpName // object name
         );

      [DllImport("Kernel32.dll")]
      static extern IntPtr MapViewOfFile(
          uint hFileMappingObject,
          uint dwDesiredAccess,
          uint dwFileOffsetHigh,
          uint dwFileOffsetLow,
          uint dwNumberOfBytesToMap);

      [DllImport("Kernel32.dll")]
      internal static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

      uint m_Length;
      uint m_hFileMapping;
      IntPtr m_pDataLength = IntPtr.Zero;
      IntPtr m_pData = IntPtr.Zero;

      public SharedMemBlock(string name, uint length)
      {
         m_Length = length;
         // A file handle of uint.MaxValue is INVALID_HANDLE_VALUE, which backs the mapping with
         // the paging file. The size adds 4 bytes for the prefix, so a length of 1024 maps 1028
         // bytes.
         m_hFileMapping = CreateFileMapping(
             uint.MaxValue, null, PAGE_READWRITE,
             0, m_Length + 4,
             name
             );
         if (m_hFileMapping == 0)
            throw new Exception(string.Format("Could not create file mapping, Win32Error = {0}", Marshal.GetLastWin32Error()));
         m_pDataLength = MapViewOfFile(m_hFileMapping, FILE_MAP_READ | FILE_MAP_WRITE, 0, 0, m_Length + 4);
         // The data area starts right after the 4-byte length prefix.
         m_pData = IntPtr.Add(m_pDataLength, 4);
      }

      public void Dispose()
      {
         UnmapViewOfFile(m_pDataLength);
         Kernel32.CloseHandle(m_hFileMapping);
      }

      public void Write(Object obj)
      {
         MemoryStream mem = new MemoryStream();
         var bf = new BinaryFormatter();
         bf.Serialize(mem, obj);
         uint length = (uint)mem.Length;
         // The limit excludes the prefix: a block created with 1024 accepts serialized forms of up
         // to 1024 bytes.
         if (length > m_Length) // if it's more than the preallocated length
            throw new Exception("SharedMemBlock: Object does not fit into allocated shared memory.");
         // The length is written before the bytes are copied.
         Marshal.WriteInt32(m_pDataLength, (int)length);
         Marshal.Copy(mem.GetBuffer(), 0, m_pData, (int)length);
      }

      public object Read()
      {
         int length = Marshal.ReadInt32(m_pDataLength);
         // A new paging-file mapping is zero-filled, so reading before any write returns null.
         if (length == 0)
            return null;
         Byte[] bytes = new Byte[length];
         Marshal.Copy(m_pData, bytes, 0, length);
         var bf = new BinaryFormatter();
         return bf.Deserialize(new MemoryStream(bytes));
      }
   }
}
