/*
 * Declares nine notification methods so that managed code can invoke them on a COM object through
 * its vtable. They carry channel, scan or tune data. Channels and tune info pass as IDispatch,
 * while scan info passes as the typed IScanInfo interface.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  /// <summary>
  /// DispIds run from 10 to 0x12 (18) in declaration order. Keep both the DispIds and the order:
  /// late-bound callers rely on the first, vtable callers on the second.
  /// </summary>
  [ComImport, Guid("9AD2FA41-6719-4C55-963C-379EDFAD575D"), TypeLibType((short) 4288)]
  public interface ITunerEvents3
  {
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)]
    void OnChannelChangeBegin3([In, MarshalAs(UnmanagedType.IDispatch)] object Channel);
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)]
    void OnChannelChangeEnd3([MarshalAs(UnmanagedType.IDispatch), In] object Channel);
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(12)]
    void OnChannelScanBegin3();
    [DispId(13), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnChannelScanEnd3();
    [SecurityCritical, DispId(14), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnChannelFound3([In, MarshalAs(UnmanagedType.IDispatch)] object Channel);
    /// <summary>
    /// This is the only member taking a typed interface rather than IDispatch, so the object passed
    /// must implement IScanInfo.
    /// </summary>
    [SecurityCritical, DispId(15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnScanInfoUpdate3([MarshalAs(UnmanagedType.Interface), In] IScanInfo scaninfo);
    [DispId(0x10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    void OnTuned3([In, MarshalAs(UnmanagedType.IDispatch)] object tuneinfo);
    [DispId(0x11), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    void OnChannelChangeFailed3([In, MarshalAs(UnmanagedType.IDispatch)] object Channel);
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12)]
    void OnTuneFailed3([MarshalAs(UnmanagedType.IDispatch), In] object Channel);
  }
}
