/*
 * Describes a COM object reached through a dual interface, with read-only properties for its
 * parameters, availability, name, extensions and property pages. No getter has a managed body. The
 * runtime forwards each call to the COM object, and a failing HRESULT surfaces as an exception.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  /// <summary>
  /// Keep members in this declaration order, because the interface's vtable slots follow it;
  /// DispIds only steer late-bound calls.
  /// </summary>
  [ComImport, TypeLibType((short) 4288), Guid("9323BCC5-E9B0-46D6-B2DA-E381F1242862")]
  public interface ISource : IController
  {
    [DispId(100)]
    IParameters Parameters
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(100)]
      get;
    }

    [DispId(0x65)]
    bool IsAvailable
    {
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0x65)]
      get;
    }

    [DispId(0x66)]
    string Name
    {
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0x66)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [DispId(0x67)]
    IExtensions Extensions
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0x67)]
      get;
    }

    [DispId(0x68)]
    IPropertyPages PropertyPages
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0x68)]
      get;
    }
  }
}
