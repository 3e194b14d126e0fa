/*
 * Fields common to every elementary stream: its type from the interop library, whether it is
 * scrambled, its PID and its teletext type.
 */
using System;
using Interop.TaldeVel;
using WELTETIX.Misc.Media;

namespace WELTETIX.TV.PvrManager
{
  public interface IMediaStream
  {
    _MediaStreamType Type  { get; }
    Boolean  IsScrambled  { get; }
    Int32    Pid  { get; }
    TeletextType TeletextType { get;  }
  }
}
