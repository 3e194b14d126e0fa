/*
 * Serializable channel record that travels by value across remoting. ToString returns DisplayName,
 * so it yields null when no name has been set.
 */
using System;

namespace WELTETIX.TV.Remoting
{
    [Serializable]
    public class RemoteChannel:IRemoteChannel
    {
        #region IRemoteChannel Members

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

        public int MajorChannelNo
        {
            get;
            set;
        }

        public int MinorChannelNo
        {
            get;
            set;
        }

        #endregion
        /// <summary>
        /// This returns null when DisplayName has not been assigned.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
