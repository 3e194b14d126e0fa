/*
 * Extends the read-only collection with Add, Remove and RemoveAll. COM interop does not place base
 * interface members in a derived interface's vtable, so Count, the indexer and GetEnumerator are
 * redeclared with new, in the same order and with the same DispIds as IStrObjMap.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, TypeLibType((short) 4288), Guid("10E541AA-34E1-4E71-BDAC-B8270808C7D1")]
  public interface IStrObjMapEdit : IStrObjMap
  {
    /// <summary>
    /// Removing or reordering these redeclared members would shift Add, Remove and RemoveAll into
    /// the wrong vtable slots.
    /// </summary>
    [DispId(1)]
    new int Count
    {
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(1)]
      get;
    }

    [DispId(0)]
    new object this[[In, MarshalAs(UnmanagedType.Struct)] object Id]
    {
      [return: MarshalAs(UnmanagedType.IDispatch)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0)]
      get;
    }

    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(-4)]
    new IEnumerator GetEnumerator();

    /// <summary>
    /// Id is sent as a BSTR while the indexer takes a VARIANT key; pVal must be an object the
    /// marshaler can pass as IDispatch.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(4)]
    void Add([In, MarshalAs(UnmanagedType.BStr)] string Id, [In, MarshalAs(UnmanagedType.IDispatch)] object pVal);
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(5)]
    void Remove([In, MarshalAs(UnmanagedType.BStr)] string Id);
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(6)]
    void RemoveAll();
  }
}
