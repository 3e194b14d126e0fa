/*
 * A tuner input on a COM object that extends IInput. It selects audio sources, scans bands, sets
 * channels and gives read access to bands, the channel list and the current channel. Scan and set
 * methods return a bool from the COM object and throw on a failing HRESULT. Scan progress is read
 * through GetScanStatus.
 */
namespace Interop.TaldeVel
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Security;



  [ComImport, TypeLibType((short) 4288), Guid("7EECCBE5-D8F7-4A50-80E1-2ECD6B6F7D53")]
  public interface ITunerInput : IInput
  {
    [DispId(100)]
    string Name
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(100)]
      get;
    }

    [DispId(0x65)]
    IAudioSources AudioSources
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      get;
    }

    /// <summary>
    /// CurrentAudioSource (0x67) is declared before SetAudioSource (0x66); vtable calls follow
    /// declaration order, not DispId order, so these two must not be swapped.
    /// </summary>
    [DispId(0x67)]
    IAudioSource CurrentAudioSource
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x67)]
      get;
    }

    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    [DispId(0x66)]
    bool SetAudioSource([In, MarshalAs(UnmanagedType.Interface)] IAudioSource pAudioSource);
    /// <summary>
    /// StartBand and pEndBand travel as VARIANTs, so the COM object decides which band values it
    /// accepts; contrast ITuner3.StartScan3, which takes int bounds.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(200)]
    bool StartScan([In, MarshalAs(UnmanagedType.Struct)] object StartBand, [In, MarshalAs(UnmanagedType.Struct)] object pEndBand, [In] tagTuningStrategy Strategy);
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0xc9)]
    bool StopScan();
    /// <summary>
    /// pScanInfo is passed by reference in both directions and may be replaced by the COM object;
    /// read it after the call returns.
    /// </summary>
    [DispId(0xca), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    bool GetScanStatus([In, Out, MarshalAs(UnmanagedType.Interface)] ref IScanInfo pScanInfo);
    [DispId(0xcb), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical]
    bool SetChannel([In, MarshalAs(UnmanagedType.Interface)] IChannel pChannel);

    [DispId(0xcc)]
    IBands Bands
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [DispId(0xcc), SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
      get;
    }

    [DispId(0xcd)]
    IChannelList Channels
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xcd)]
      get;
    }

    [DispId(0xce)]
    IChannel CurrentChannel
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SecurityCritical, DispId(0xce)]
      get;
    }
  }
}
