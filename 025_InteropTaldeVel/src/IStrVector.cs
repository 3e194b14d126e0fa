/*
 * A read-only COM list of strings, read by integer index, through Count or with foreach.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, Guid("07315822-1556-415B-83A4-F7B43C53F6C4"), TypeLibType((short) 4288)]
  public interface IStrVector : IEnumerable
  {
    [DispId(1)]
    int Count
    {
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1), SecurityCritical]
      get;
    }

    [DispId(0)]
    string this[[In] int idx]
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
      get;
    }

    /// <summary>
    /// Enumeration goes through the object's IEnumVARIANT, wrapped by the custom marshaler.
    /// </summary>
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(-4)]
    new IEnumerator GetEnumerator();
  }
}
