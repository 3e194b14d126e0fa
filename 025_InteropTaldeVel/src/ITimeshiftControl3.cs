/*
 * Exposes a COM object's current, minimum and live positions as ints, plus an on/off flag; only
 * CurrentPos and Enabled can be written.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, Guid("90B6C84F-4C58-4462-983A-763E87B63953"), TypeLibType((short) 4288)]
  public interface ITimeshiftControl3
  {
    [DispId(0x6a4)]
    int CurrentPos
    {
      // Unlike the other properties, the setter comes before the getter here, and the vtable slots
      // follow that order, so swapping them would misroute calls.
      [param: In]
      [DispId(0x6a4)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
      set;
      [DispId(0x6a4), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      get;
    }

    [DispId(0x6a5)]
    int MinPos
    {
      [DispId(0x6a5), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      get;
    }

    [DispId(0x6a6)]
    int LivePos
    {
      [DispId(0x6a6), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      get;
    }

    /// <summary>
    /// bool in a COM interface signature marshals as VARIANT_BOOL by default.
    /// </summary>
    [DispId(0x6a7)]
    bool Enabled
    {
      [DispId(0x6a7), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      get;
      [param: In]
      [DispId(0x6a7)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
      set;
    }
  }
}
