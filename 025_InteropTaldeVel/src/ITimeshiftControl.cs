/*
 * Forwards a seek position, a current-position read and three argument-less commands to a COM
 * object.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, TypeLibType((short) 4288), Guid("D9F631AD-277D-4187-8209-DDF9E3E37EF1")]
  public interface ITimeshiftControl
  {
    /// <summary>
    /// NewPos is an int passed by value; its unit and valid range are defined by the COM object.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0x514)]
    void Seek([In] int NewPos);

    /// <summary>
    /// Read-only here; ITimeshiftControl3 has a separate, writable CurrentPos with another DispId.
    /// </summary>
    [DispId(0x515)]
    int CurrentPos
    {
      [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x515)]
      get;
    }

    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x516), SecurityCritical]
    void Run();
    [DispId(0x517), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void Pause();
    [DispId(0x518), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    void Stop();
  }
}
