/*
 * A COM object with a settable MPEG-2 stream type and PID and a read-only descriptor collection.
 * Values cross this boundary as plain 32-bit ints, and any range check is done inside the COM
 * object.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, TypeLibType((short) 4288), Guid("36415D74-7EFE-4AE0-9690-954BB496FFB0")]
  public interface ISubStream
  {
    [DispId(100)]
    int Mpeg2StreamType
    {
      [DispId(100), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
      get;
      // [param: In] marks the setter's value as passed in only; the setter sits after the getter,
      // matching the order of the COM property slots.
      [param: In]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(100), SecurityCritical]
      set;
    }

    [DispId(0x65)]
    int Pid
    {
      [SecurityCritical, DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      get;
      [param: In]
      [DispId(0x65)]
      [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      set;
    }

    [DispId(0x66)]
    IDescriptors Descriptors
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x66)]
      get;
    }
  }
}
