/*
 * Serializable, settable value implementation of the IRemoteChannelList interface.
 */
using System;

namespace WELTETIX.TV.Remoting
{
    [Serializable]
    public class RemoteChannelList:IRemoteChannelList
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
    }
}
