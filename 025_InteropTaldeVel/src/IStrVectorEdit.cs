/*
 * Adds Add and RemoveAll to the string list. The base members are repeated first, with new, so
 * that the two edit methods land after them in the vtable as the COM layout requires. Dropping or
 * reordering any of them would misroute calls.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, TypeLibType((short) 4288), Guid("92AE0FFE-C505-43CA-A833-DF6A75336BED")]
  public interface IStrVectorEdit : IStrVector
  {
    [DispId(1)]
    new int Count
    {
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1), SecurityCritical]
      get;
    }

    [DispId(0)]
    new string this[[In] int idx]
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      [DispId(0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
      get;
    }

    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(-4)]
    new IEnumerator GetEnumerator();

    /// <summary>
    /// Appends one string marshaled as a BSTR; late-bound callers match DispIds 4 and 6 exactly, so
    /// the gap at 5 stays as is.
    /// </summary>
    [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    void Add([In, MarshalAs(UnmanagedType.BStr)] string val);
    [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    void RemoveAll();
  }
}
