/*
 * Serializable device-channel record that is copied across remoting. Its members are all settable,
 * and ToString shows the display name.
 */
using System;

namespace WELTETIX.TV.Remoting
{
    [Serializable]
    public class RemoteDeviceChannel:IRemoteDeviceChannel
    {
        #region IRemoteDeviceChannel Members

        public int Id
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }


        public int ServiceId
        {
            get;
            set;
        }

        public int OriginalNetworkId
        {
            get;
            set;
        }

        public int TransportStreamId
        {
            get;
            set;
        }

        #endregion
        /// <summary>
        /// This returns null when DisplayName has not been assigned, as the override shows nothing
        /// else.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
