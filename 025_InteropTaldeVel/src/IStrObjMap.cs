/*
 * A read-only COM collection of IDispatch objects looked up by a VARIANT key, counted, and
 * enumerable with foreach.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, TypeLibType((short) 4288), Guid("9D3019F2-7E89-4446-A4D7-B6E0B9EA7AA5")]
  public interface IStrObjMap : IEnumerable
  {
    [DispId(1)]
    int Count
    {
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(1)]
      get;
    }

    [DispId(0)]
    object this[[In, MarshalAs(UnmanagedType.Struct)] object Id]
    {
      [return: MarshalAs(UnmanagedType.IDispatch)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0)]
      get;
    }

    /// <summary>
    /// Same enumerator marshaling as the other collections here, turning the COM IEnumVARIANT into
    /// a managed IEnumerator.
    /// </summary>
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(-4)]
    new IEnumerator GetEnumerator();
  }
}
