/*
 * Starts and stops a scan over an int range with a tuning strategy, and sets or reads the current
 * channel as an IDispatch object.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, Guid("89AE3BB9-BA55-48D8-B0D9-292A8509501E"), TypeLibType((short) 4288)]
  public interface ITuner3
  {
    /// <summary>
    /// start and end are plain ints and channellist is passed in as an interface pointer; any rule
    /// on their order or range is checked, if at all, by the COM object.
    /// </summary>
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(250)]
    void StartScan3([In] int start, [In] int end, [In] tagTuningStrategy Strategy, [MarshalAs(UnmanagedType.Interface), In] IChannelList3 channellist);
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xfb)]
    void StopScan3();
    [SecurityCritical, DispId(0xfd), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void SetChannel3([In, MarshalAs(UnmanagedType.IDispatch)] object Channel);
    [DispId(0xfe), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object GetChannel3();
  }
}
