/*
 * A stream list that can be enumerated and also names the selected stream through a settable
 * CurrentStream.
 */
using System.Collections.Generic;

namespace WELTETIX.TV.PvrManager
{
  public interface IStreams<T> : IEnumerable<T>
  {
    T   CurrentStream { get; set; }
  }
}
