/*
 * A COM collection of ISource objects that supports foreach, lookup by a VARIANT index and a
 * count.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, TypeLibType((short) 4288), Guid("2AD26F81-9D9D-43CC-ABAC-B65629B42DE1")]
  public interface ISources : IEnumerable
  {
    /// <summary>
    /// The custom marshaler wraps the object's IEnumVARIANT as an IEnumerator; DispId -4 is the
    /// standard id COM clients use to fetch that enumerator.
    /// </summary>
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(-4)]
    new IEnumerator GetEnumerator();

    [DispId(0)]
    ISource this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0)]
      get;
    }

    [DispId(1)]
    int Count
    {
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(1)]
      get;
    }
  }
}
