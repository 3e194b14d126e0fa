/*
 * A COM collection of ISubStream objects that can be enumerated, indexed by int, counted, and
 * edited through Create, Add, Remove and RemoveAll. Each edit method returns a bool decided by the
 * COM object, while a failing HRESULT throws instead.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, Guid("568AE39F-E1FA-4B71-9733-CE964AB386EC"), TypeLibType((short) 4288)]
  public interface ISubStreams : IEnumerable
  {
    [DispId(-4), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();

    [DispId(0)]
    ISubStream this[[In] int Index]
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
      get;
    }

    [DispId(1)]
    int Count
    {
      [DispId(1), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      get;
    }

    /// <summary>
    /// ppSubStream is passed in and out by reference, so the COM side may replace the caller's
    /// reference; read it back after the call.
    /// </summary>
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
    bool Create([In, Out, MarshalAs(UnmanagedType.Interface)] ref ISubStream ppSubStream);
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
    bool Add([In, MarshalAs(UnmanagedType.Interface)] ISubStream pSubStream);
    /// <summary>
    /// Remove takes a VARIANT, unlike the int indexer, so the COM object decides which argument
    /// types it accepts here.
    /// </summary>
    [SecurityCritical, DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    bool Remove([In, MarshalAs(UnmanagedType.Struct)] object SubStream);
    [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    bool RemoveAll();
  }
}
