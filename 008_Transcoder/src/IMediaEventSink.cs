/*
 * COM event-sink interface, bound by its fixed GUID, that receives integer event notifications.
 */
using System;
using System.Runtime.InteropServices;

namespace WELTETIX.Transcode
{
  [
  ComImport,
  InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
  Guid("56a868a2-0ad4-11ce-b03a-0020af0ba770"),
  ComVisible(true)
]
  public interface IMediaEventSink
  {
    /// <summary>
    /// PreserveSig hands back the int HRESULT directly instead of turning failures into exceptions.
    /// </summary>
    [PreserveSig]
    int Notify(
      [In] int eventCode,
      [In] int param1,
      [In] int param2
      );
  }
}
