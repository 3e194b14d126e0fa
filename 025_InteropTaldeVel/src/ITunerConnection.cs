/*
 * Passes an IDispatch object to a COM object through Connect and later calls Disconnect with no
 * arguments; each returns a bool and throws on a failing HRESULT.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, Guid("C6F313D8-8DEE-4284-832A-B40283C3CC9C"), TypeLibType((short) 4288)]
  public interface ITunerConnection
  {
    [DispId(1)]
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    bool Connect([In, MarshalAs(UnmanagedType.IDispatch)] object pEventSource);
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
    bool Disconnect();
  }
}
