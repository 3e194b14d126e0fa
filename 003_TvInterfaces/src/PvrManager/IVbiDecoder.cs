/*
 * A device object that returns a teletext cache for a given channel, typed only as object.
 */
using WELTETIX.TV.Channels;

namespace WELTETIX.TV.PvrManager
{
  public interface IVbiDecoder : IPvrMgrObj, System.IDisposable
  {
    object GetTeletextCache(IDeviceChannel channel);
  }
}
